/*
 * Wires the shell's document, marketplace control and screen types into the application when the
 * module is initialised. Initialize registers two container singletons and maps screen factory
 * keys to constructors that cast the opaque subject to the type each screen needs. It subscribes
 * to file open and close events so that the diagram view models and open diagram screens follow
 * the loaded case. It also relays the shared document's grid-line setting to the current diagrams.
 */
using System.Windows;
using BelneLia.ZALRONIX.Interfaces;
using BelneLia.ZALRONIX.Modules.MarketplaceModule;
using BelneLia.ZALRONIX.Resources;
using Assembler;
using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Regions;
using Microsoft.Practices.Composite.Regions;
using Unity; using Unity.Lifetime;
using BelneLia.Visualisation.CommonShell;
using BelneLia.ZALRONIX.Infrastructure.Events;
using BelneLia.ZALRONIX.Infrastructure.Helpers;
using BelneLia.ZALRONIX.Modules.Navigation.Screens;

namespace BelneLia.ZALRONIX.Modules.ShellComponents
{
    public class ShellComponentsModule : IModule
    {
        #region Ctor

        public ShellComponentsModule(IUnityContainer container, IScreenFactoryCatalog screenFactoryCatalog)
        {
            _container = container;
            _screenFactoryCatalog = screenFactoryCatalog;
        }

        #endregion

        private readonly IUnityContainer _container;
        private IScreenFactoryCatalog _screenFactoryCatalog;

        public void Initialize()
        {
            // ContainerControlledLifetimeManager makes every resolve return one shared instance,
            // so the document handled at the end of this method is the same one other code
            // receives.
            _container.RegisterType<IAFRDocument, ZALRONIXDocument>(new ContainerControlledLifetimeManager());
            _container.RegisterType<IMarketPlaceControl, MarketPlaceControl>(new ContainerControlledLifetimeManager());

            // The flow screen ignores its subject and takes whichever flow diagram AddFlowHelper
            // holds at creation time. The factories below throw InvalidCastException when given a
            // subject of another type.
            _screenFactoryCatalog.RegisterFactory(ZALRONIXFlowScreen.FactoryKey, subject => new ZALRONIXFlowScreen(AddFlowHelper.FlowDiagram));
            _screenFactoryCatalog.RegisterFactory(ZALRONIXUnitScreen.FactoryKey, subject => new ZALRONIXUnitScreen(((UnitDiagramInfo)subject).UnitDiagramObject));
            _screenFactoryCatalog.RegisterFactory(ZALRONIXMessageScreen.FactoryKey, subject => new ZALRONIXMessageScreen());
            _screenFactoryCatalog.RegisterFactory(ZALRONIXWindowScreen.FactoryKey, subject => new ZALRONIXWindowScreen((ZALRONIXWindowScreenSubject)subject));
            _screenFactoryCatalog.RegisterFactory(ShellHelper.MarketplaceScreenFactoryKey, subject => new MarketplaceScreen((ZALRONIXInfoCommunicator)subject, (MarketPlaceControl)_container.Resolve<IMarketPlaceControl>()));

            // the diagrams follow the open case
            var eventAggregator = _container.Resolve<IEventAggregator>();
            eventAggregator.GetEvent<FileOpenedEvent>().Subscribe(args =>
            {
                AddFlowHelper.InitializeAddFlowVMs(AddFlowHelper.AddFlowVMType.FlowDiagram);
                AddFlowHelper.InitializeAddFlowVMs(AddFlowHelper.AddFlowVMType.UnitDiagram);
            });
            eventAggregator.GetEvent<FileClosedEvent>().Subscribe(args =>
            {
                var window = _container.Resolve<IShellMainWindow>();
                // Every diagram and window screen is closed so that none keeps showing a case that
                // is no longer open.
                foreach (var screen in window.SelectScreens(x => x is ZALRONIXDiagramScreen || x is ZALRONIXWindowScreen))
                {
                    window.CloseScreen(screen);
                }
                AddFlowHelper.NotInReviewMode = true;
                AddFlowHelper.ClearDiagrams();
            });
            var document = (ZALRONIXDocument)_container.Resolve<IAFRDocument>();
            document.PropertyChanged += (s, e) =>
            {
                // The property is matched by its name as a string. Only diagrams present when the
                // setting changes are updated.
                if (e.PropertyName == "ShowGridLines")
                {
                    foreach (var diagram in AddFlowHelper.Diagrams)
                    {
                        diagram.AddFlow.ShowGrid = document.ShowGridLines;
                    }
                }
            };
        }
    }
}
