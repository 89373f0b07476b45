/*
 * Starts a WPF application that hosts the ShellComponents module inside a common shell window and
 * runs it like the product's shell. The event aggregator, shell window and shell application are
 * registered in the Unity container before the module is initialised, so they are already there
 * when the module receives that container. The document resolved from the container is then the
 * data context of four ribbon tabs and the menu. It is also the source of a Commands menu built
 * from its ICommand properties. Only after the shell is shown does it open the start pages and any
 * case file named on the command line; then the message loop runs.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using BelneLia.HtmlHelp.HelpIntegration;
using BelneLia.Visualisation.CommonShell;
using BelneLia.ZALRONIX.Infrastructure.Helpers;
using BelneLia.ZALRONIX.Interfaces;
using BelneLia.ZALRONIX.Modules.ShellComponents;
using BelneLia.ZALRONIX.Modules.ShellComponents.Ribbons;
using Infragistics.Windows.Ribbon;
using Microsoft.Practices.Composite.Events;
using Unity;

namespace BelneLia.ZALRONIX.ShellHost
{
    /// <summary>
    /// Hosts the ShellComponents module as the product's shell does: container, event aggregator and shell window,
    /// the module initialised, its document behind the ribbon tabs and a menu of all its commands.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            // OnMainWindowClose ends the application when the shell closes, and the Closing
            // handler below can veto that close.
            var application = new Application { ShutdownMode = ShutdownMode.OnMainWindowClose };
            var container = new UnityContainer();
            var eventAggregator = new EventAggregator();
            var screenFactoryCatalog = new ScreenFactoryCatalog();
            container.RegisterInstance<IEventAggregator>(eventAggregator);
            // The same catalog instance is passed to the module below, so the shell and the module
            // share it.
            var shell = new CommonShellWindow(container, eventAggregator, screenFactoryCatalog) { Width = 1200, Height = 800 };
            application.MainWindow = shell;
            container.RegisterInstance<IShellMainWindow>(shell);
            container.RegisterInstance<IShellApplication>(new ShellApplication());
            shell.NavigatorBar.Items.Add(new NavigatorGroup("RAMDataGroup", "RAM Data"));
            shell.NavigatorBar.Items.Add(new NavigatorGroup("SimulationGroup", "Simulation"));
            // Index 1 selects the second group added, Simulation.
            shell.NavigatorBar.SelectedIndex = 1;

            new ShellComponentsModule(container, screenFactoryCatalog).Initialize();
            // The cast requires the registered IAFRDocument to be a ZALRONIXDocument; any other
            // implementation throws InvalidCastException here.
            var document = (ZALRONIXDocument)container.Resolve<IAFRDocument>();
            document.UriHtmlHelpSite = ZALRONIXDocument.GetHtmlHelpPath();
            document.HTMLHelper = new HtmlHelpHelper();
            document.RefreshFileName(string.Empty);

            foreach (RibbonTabItem tab in new RibbonTabItem[] { new SimulationHomeRibbon { Header = "Home" }, new RAMDataHomeRibbon { Header = "RAM Data" }, new SimulationViewRibbon { Header = "View" }, new ResourcesRibbon { Header = "Resources" } })
            {
                // Each tab takes the document as its data context, so its bindings and commands
                // resolve against the document's properties.
                tab.DataContext = document;
                shell.Ribbon.Items.Add(tab);
            }
            shell.Menu.DataContext = document;
            var commands = new MenuItem { Header = "_Commands" };
            // Picks every public property whose type is exactly ICommand; the test is equality, so
            // a property declared as a derived command type is not listed.
            foreach (var property in typeof(ZALRONIXDocument).GetProperties().Where(p => p.PropertyType == typeof(ICommand)))
            {
                // The header removes every occurrence of "Command", so ShowGridLinesCommand
                // becomes ShowGridLines. The command object is read once here, so later changes to
                // the property's value are not seen.
                var item = new MenuItem { Header = property.Name.Replace("Command", string.Empty), Command = (ICommand)property.GetValue(document, null) };
                switch (property.Name)
                {
                    case "ReviewCommand":
                        // The binding path resolves against the document, which the item inherits
                        // as data context from shell.Menu once it is in the menu tree.
                        item.SetBinding(MenuItem.CommandParameterProperty, "IsReviewToggled");
                        break;
                    case "ChangeEventStatusCommand":
                        item.SetBinding(MenuItem.CommandParameterProperty, "IsChangeEventStatusToggled");
                        break;
                    case "ShowMessagePanelCommand":
                        // The parameter is the negation of IsMessagePanelToggled, e.g. false while
                        // that flag is true.
                        item.SetBinding(MenuItem.CommandParameterProperty, new Binding("IsMessagePanelToggled") { Converter = new NotConverter() });
                        break;
                    case "ShowGridLinesCommand":
                        item.IsCheckable = true;
                        // TwoWay lets ticking the item write ShowGridLines back to the document as
                        // well as run the command.
                        item.SetBinding(MenuItem.IsCheckedProperty, new Binding("ShowGridLines") { Mode = BindingMode.TwoWay });
                        break;
                }
                commands.Items.Add(item);
            }
            var recentFiles = new MenuItem { Header = "_Recent Files" };
            recentFiles.Click += (s, e) =>
            {
                // Any earlier recent-files screen is closed first, so repeated clicks leave one
                // tab with fresh content.
                shell.CloseScreens(x => x.ScreenFactoryKey == "RecentFiles");
                shell.ScreenManager.ShowScreen(new ScreenContentControl { Content = document.GetRecentModelsContent(), ScreenFactoryKey = "RecentFiles" }, ScreenLocation.Document, "Recent Files");
            };
            commands.Items.Add(recentFiles);
            var keyRoutines = new MenuItem { Header = "Open _Key Routines Project" };
            keyRoutines.Click += (s, e) => document.OpenVSTAIDE();
            // The enabled state is refreshed from BackStageHelper.IsFileOpen each time the submenu
            // opens.
            commands.SubmenuOpened += (s, e) => keyRoutines.IsEnabled = BackStageHelper.IsFileOpen;
            commands.Items.Add(keyRoutines);
            shell.Menu.Items.Add(commands);
            // When DoExit returns false the close is cancelled, and the application keeps running
            // because it only shuts down when the main window closes.
            shell.Closing += (s, e) => e.Cancel = !document.DoExit();

            shell.Show();
            document.ALAMarketCommand.Execute("homepage");
            shell.ScreenManager.ShowScreen(document.FrontPage.TheUI, ScreenLocation.Document, "aspenONE Exchange");
            document.CustomizeRibbonPostTabContent(shell.RibbonPostTabContent);
            // Skip(1) drops the executable path. The first argument with a .zalronix extension in
            // any letter case is opened, e.g. Case.ZALRONIX; all other arguments are ignored.
            var caseFile = Environment.GetCommandLineArgs().Skip(1).FirstOrDefault(a => string.Equals(Path.GetExtension(a), ".zalronix", StringComparison.OrdinalIgnoreCase));
            if (caseFile != null)
            {
                document.DoFileOpen(caseFile);
            }
            // Run blocks on the dispatcher loop until the application shuts down.
            application.Run();
        }

        /// <summary>
        /// Inverts a bool in both directions; a null or non-bool value throws on the cast.
        /// </summary>
        private class NotConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return !(bool)value;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return !(bool)value;
            }
        }
    }
}
