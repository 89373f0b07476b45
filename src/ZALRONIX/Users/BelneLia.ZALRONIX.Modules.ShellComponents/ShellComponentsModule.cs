using System.Windows;
using BelneLia.ZALRONIX.Interfaces;
using BelneLia.ZALRONIX.Modules.MarketplaceModule;
using BelneLia.ZALRONIX.Resources;
using Assembler;
using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Regions;
using Microsoft.Practices.Composite.Regions;
using Microsoft.Practices.Unity;
using BelneLia.Visualisation.CommonShell;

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
            _container.RegisterType<IAFRDocument, ZALRONIXDocument>(new ContainerControlledLifetimeManager());
        }
    }
}
