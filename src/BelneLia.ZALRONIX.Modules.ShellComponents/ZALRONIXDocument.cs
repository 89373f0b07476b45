/*
 * Acts as the shell's document object: it exposes the file, edit, diagram-placement, validation,
 * simulation-run, results and help commands as command objects created on first use. Their
 * can-execute checks read shared static state in BackStageHelper, AddFlowHelper and
 * DatabaseHelper, plus the navigator group of the active window. New and open hand their work to a
 * BackgroundWorker, which passes it straight back to the UI dispatcher under
 * LocalDBHelper.ZALRONIXMutex; they then publish aggregator events and refresh the title and
 * recent-file list. The run command checks the case, caps the processor count by license tier, and
 * StartSimulationRun splits the life-cycle range across runners that report to the simulation
 * monitor. The marketplace and start-page entry points share one communicator and one launcher,
 * built by whichever entry point runs first.
 */
using BelneLia.ZALRONIX.Infrastructure;
using BelneLia.ZALRONIX.Infrastructure.Controls;
using BelneLia.ZALRONIX.Infrastructure.Helpers;
using BelneLia.ZALRONIX.Infrastructure.Windows;
using BelneLia.ZALRONIX.Interfaces;
using BelneLia.ZALRONIX.Modules.MarketplaceModule;
using BelneLia.ZALRONIX.Modules.Navigation.Screens;
using BelneLia.ZALRONIX.Resources.Properties;
using BelneLia.Exchange.Launcher;
using BelneLia.HtmlHelp.HelpIntegration;
using BelneLia.Visualisation.CommonShell;
using Infragistics.Windows.Controls;
using Lassalle.WPF.Flow;
using Microsoft.Practices.Composite.Events;
using Unity;
using SimulationEngine;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.Objects.DataClasses;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Titan.Dal.Models;
using Titan.Domain.Extensions;
using Microsoft.Win32;

namespace BelneLia.ZALRONIX.Modules.ShellComponents
{
    /// <Name>ZALRONIXDocument</Name>
    /// <Summary>
    /// - Defines the IAFRDocument, properties, commands and various boolean toggles
    /// </Summary>
    public class ZALRONIXDocument : BelneLia.ZALRONIX.Interfaces.IAFRDocument, INotifyPropertyChanged
    {
        /// <summary>
        /// Upper bound for the recent-file list kept by WriteRecentFile. When the list already
        /// holds 10 paths, the entry at index 9 is dropped before a new path goes in at index 0.
        /// </summary>
        private const int _maxMRF = 10;
        IEventAggregator _eventAggregator;
        /// <summary>
        /// Container passed to the constructor and also copied into ModGeneral._unityContainer. The
        /// shell application, main window and event aggregator are resolved from it at call time
        /// rather than cached, so each command sees whichever window is active at that moment.
        /// </summary>
        IUnityContainer _unityContainer;

        /// <summary>
        /// Built by the first of ExecuteALAMarketCommand, ShowMarketplaceScreenWithContext or
        /// GetRecentModelsContent to run, then reused. Only that first builder sets the product
        /// fields, the help path and the context-changed handler; later calls only replace the
        /// context, the culture or the main window.
        /// </summary>
        private ZALRONIXInfoCommunicator _productCommunication = null;
        /// <summary>
        /// Created once, after _productCommunication exists, with DoFileOpen as its file-open
        /// callback. Its Container and EventAggregator are copied from the main window when it is
        /// created and are not refreshed afterwards.
        /// </summary>
        private MarketplaceLauncher _launcher = null;
        /// <summary>
        /// Monitor screen cached the first time ExecuteSimulationMonitorCommand finds it, and never
        /// set back to null in this class. Later calls therefore reuse the same screen;
        /// StartSimulationRun, ExecuteStopCommand and UpdateProgress read its Content as the
        /// monitor window.
        /// </summary>
        ScreenContentControl SimulationMonitorWindow = null;
        /// <summary>
        /// Geometry and state saved by SimulationMonitorWindow_Closing and put back when
        /// ExecuteSimulationMonitorCommand moves the cached screen back to a floating window.
        /// </summary>
        Rect SimulationMonitorRect;
        WindowState SimulationMonitorState;
        /// <summary>
        /// Set to the current time at the start of each StartSimulationRun.
        /// </summary>
        public DateTime RunTime { get; set; }
        /// <summary>
        /// Replaced with a new collection on every StartSimulationRun, bound to the monitor's
        /// runner list and handed to each RunnerInfo. UpdateProgress finds runners in it with
        /// IndexOf.
        /// </summary>
        public ObservableCollection<RunnerItem> RunnerItems;
        /// <summary>
        /// Hard cap applied in ExecuteRunCommand before the license-tier peak is worked out.
        /// </summary>
        public int MAX_NUMBER_OF_PROCCESORS_ALLOWED = 180;
        /// <summary>
        /// Recomputed on every run. The hardware count is capped at
        /// MAX_NUMBER_OF_PROCCESORS_ALLOWED, then at the case's LifeCycles value, then at the
        /// licensed peak; the result is the number of runners started.
        /// </summary>
        public int NumberOfProcessors = 1;
        /// <summary>
        /// StartDate, LCStart and LCEnd hold the values last passed to StartSimulationRun, filled
        /// from datSystem R1, R3 and R4 by ExecuteRunCommand. The initial 1 and 5 only show until
        /// the first run.
        /// </summary>
        public DateTime? StartDate = null;
        public int LCStart = 1;
        public int LCEnd = 5;

        private bool _isSimulationRunning = false;
        /// <summary>
        /// Set to true by StartSimulationRun once every runner has started. Most Can... methods
        /// below return false while it is true, which disables editing, validation and another run.
        /// The internal setter leaves resetting to other code in the assembly.
        /// </summary>
        public bool IsSimulationRunning
        {
            get { return _isSimulationRunning; }
            internal set { _isSimulationRunning = value; OnPropertyChanged("IsSimulationRunning"); }
        }
        private bool _isWritingResults = false;
        /// <summary>
        /// Checked next to IsSimulationRunning by most editing and run gates; nothing in this class
        /// sets it.
        /// </summary>
        public bool IsWritingResults
        {
            get { return _isWritingResults; }
            internal set { _isWritingResults = value; OnPropertyChanged("IsWritingResults"); }
        }
        /// <summary>
        /// Null until ShowStartUsingDialog runs, which stores the dialog and rewires its new, open
        /// and default-open actions.
        /// </summary>
        [DefaultValue(null)]
        public IStartUsing IStartUsingDialog { get; private set; }
        /// <summary>
        /// Set only in the "homepage" branch of ExecuteALAMarketCommand: either the front page from
        /// ShellHelper, or a NoExchangeOverlay when building it throws.
        /// </summary>
        public IExchangeFrontPage FrontPage { get; private set; }
        /// <summary>
        /// Base address used by DisplayHtmlHelpLink. It is copied into the communicator's
        /// HelpFilePath only when the communicator is created, so a later change does not reach an
        /// existing communicator.
        /// </summary>
        public string UriHtmlHelpSite { get; set; }
        public IHtmlHelpHelper HTMLHelper { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public ZALRONIXDocument(IUnityContainer container)
        {
            // Assigned before the event wiring below. ExecuteWriteKeyRoutinesCommand and
            // OpenVSTAIDE later replace this global with fresh instances.
            Globals.TitanCeApp = new TitanCEApp(); //we need this here for the event subscriber
             
            FrontPage = null;
           
            // _unityContainer must be set before the Resolve on the next lines. The static
            // ModGeneral copy gives static helpers the same container.
            _unityContainer = container;
            ModGeneral._unityContainer = container;
            _eventAggregator = _unityContainer.Resolve<IEventAggregator>();
            // The ExchangeHost wraps this document and is registered in the container handed to
            // the constructor. CustomizeRibbonPostTabContent later registers a second host in the
            // active window's own container.
            var host = new ExchangeHost(this);
            _unityContainer.RegisterInstance<IExchangeHost>(host);
            // Every MessagePanelEvent goes to ProcessMessage, including those this class publishes
            // after new, open, save and run start.
            _eventAggregator.GetEvent<BelneLia.ZALRONIX.Infrastructure.Events.MessagePanelEvent>().Subscribe(
               (args) =>
               {
                   ProcessMessage(args);
               });               
        }         
         
        /// <summary>
        /// Handles MessagePanel events
        /// </summary>
        /// <param name="args"></param>
        private void ProcessMessage(BelneLia.ZALRONIX.Infrastructure.Events.MessagePanelEventArgs args)
        {           
            // Null or empty messages are dropped. Any other text is wrapped in a MessagePanelInfo
            // and appended to the static ZALRONIXMessagePanel.Messages collection.
            if (string.IsNullOrEmpty(args.MessageToAdd)) return;                     
            ZALRONIXMessagePanel.Messages.Add(new MessagePanelInfo() { MsgText = args.MessageToAdd });
        }

        #region Boolean Toggles

        private bool _isResultScreenActive = false;
        /// <summary>
        /// Set by outside code when a results screen gains or loses focus;
        /// CanExecuteViewAsGridCommand reads it.
        /// </summary>
        public bool IsResultScreenActive
        {
            get { return _isResultScreenActive; }
            set
            {
                _isResultScreenActive = value;
                OnPropertyChanged("IsResultScreenActive");
            }
        }

        #endregion

        #region Properties

        private IAFRChart _currentChart = null;
        /// <summary>
        /// Plain notifying property for the chart currently in focus; this class only stores and
        /// announces it.
        /// </summary>
        public IAFRChart CurrentChart
        {
            get { return _currentChart; }
            set
            {
                _currentChart = value;
                OnPropertyChanged("CurrentChart");
            }
        }

        #endregion

        /// <summary>
        /// Field initializers run before the constructor body. The MiscSettings XML must therefore
        /// already be loaded and hold a ShowGridLines element whose text bool.Parse accepts ("True"
        /// or "False" in any case); otherwise constructing the document throws.
        /// </summary>
        private bool _showGridLines = bool.Parse(ModGeneral.MiscSettings.Root.Element("ShowGridLines").Value);
        protected void OnPropertyChanged(string name)
        {
            // Copying the delegate into a local means a subscriber that detaches between the null
            // check and the call cannot cause a null dereference.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        #region Home Commands

        private ZALRONIXCommand<object> _alaMarketCommand;
        public ICommand ALAMarketCommand
        {
            // Each command object is created on the first read of its property and then reused, so
            // every binding shares one instance. All command properties below follow this pattern;
            // those without a can-execute delegate are always enabled.
            get { return _alaMarketCommand ?? (_alaMarketCommand = new ZALRONIXCommand<object>(ExecuteALAMarketCommand)); }
        }
        /// <summary>
        /// A null argument opens the marketplace with a fresh, unfiltered context. Any other
        /// argument first makes sure the communicator and launcher exist and are tied to the
        /// current main window, then branches on the argument's lowercased text.
        /// </summary>
        private void ExecuteALAMarketCommand(object arg)
        {
            if (arg != null)
            {
                // The purpose names are empty. _ProductCommunication_OnContextChanged returns
                // early when the old context has an empty PurposeDisplayName, so moving away from
                // this context never triggers its reload.
                var startContext = new StartContext();
                startContext.PurposeCodeName = string.Empty;
                startContext.PurposeDisplayName = string.Empty;     
                var CurCulture = Thread.CurrentThread.CurrentUICulture;
                if (_productCommunication == null)
                {
                    _productCommunication = new ZALRONIXInfoCommunicator(startContext);
                    _productCommunication.ProductName = SystemEnvironment.ProductName;
                    _productCommunication.ProductDisplayVersion = SystemEnvironment.VisibleVersionName;
                    // Keeps only the text before the first dot of FileVersion; a FileVersion with
                    // no dot is used whole.
                    _productCommunication.ProductInternalVersion = SystemEnvironment.FileVersion.Split(new char[] { '.' })[0];
                    _productCommunication.HelpFilePath = UriHtmlHelpSite;
                    // The handler is attached only here, inside the creation branch, so one
                    // communicator gets it once.
                    _productCommunication.OnContextChanged += new ZALRONIXInfoCommunicator.ContextChangedEventHandler(_ProductCommunication_OnContextChanged);
                    _productCommunication.UICulture = CurCulture.Name;
                }
                // Replaced on every call, even when the communicator is reused, so the latest
                // call's context wins.
                _productCommunication.SearchStartingContext = startContext;

                var shellApp = _unityContainer.Resolve<IShellApplication>();
                // Refreshed from the active window on each call. The 'as' cast yields null for a
                // window that is not a CommonShellWindow, and the direct casts further down then
                // throw.
                _productCommunication.MainWindow = shellApp.ActiveWindow as CommonShellWindow;
                // The launcher is built once, after MainWindow is set, because its Container and
                // EventAggregator are read from that window.
                if (_launcher == null)
                {
                    _launcher = new MarketplaceLauncher(_productCommunication, DoFileOpen);
                    _launcher.Container = ((CommonShellWindow)_productCommunication.MainWindow).Container;
                    _launcher.EventAggregator = ((CommonShellWindow)_productCommunication.MainWindow).EventAggregator;
                }
                // The marketplace control, when the container resolves one, is re-initialized with
                // the launcher on every call.
                var marketplaceControl = _unityContainer.Resolve<IMarketPlaceControl>();
                if (marketplaceControl != null)
                {
                    marketplaceControl.Initialize(_launcher);
                }

                var searchControl = ShellHelper.GetExchangeSearchBoxUI(((CommonShellWindow)_productCommunication.MainWindow).Container, ((CommonShellWindow)_productCommunication.MainWindow).ScreenManager.ScreenFactoryCatalog, _launcher, _productCommunication);
                //do the standard type 'homepage' thing
                switch (arg.ToString().ToLower())
                {
                    case "homepage":
                        // The start dialog is shown only when no command-line argument has the
                        // .zalronix extension. ShowStartUsingDialog needs the MainWindow set
                        // above, so this branch must follow that setup.
                        if (!IsLaunchedByOpenFile())
                        {
                            ShowStartUsingDialog();
                        }
                        // Any exception while building the front page is logged and replaced by a
                        // NoExchangeOverlay, so FrontPage is assigned on both paths.
                        try
                        {
                            FrontPage = ShellHelper.GetExchangeFrontPageUI(((CommonShellWindow)_productCommunication.MainWindow).Container, ((CommonShellWindow)_productCommunication.MainWindow).ScreenManager.ScreenFactoryCatalog, _launcher, _productCommunication);

                        }
                        catch (Exception ex)
                        {
                            //kick out the NoExchangeOverlay...
                            ExceptionHelper.Log(ex, "Aspen Fidelis Reliability", "ZALRONIXDocument::ExecuteALAMarketCommand", false);
                            FrontPage = new NoExchangeOverlay();
                        }
                        break;

                    // This case matches when the argument's ToString, lowercased, equals this
                    // text. The cast then requires the argument to be a StartContext; otherwise
                    // the InvalidCastException is not caught in this method. Any other text ends
                    // the method after the setup above.
                    case "belnelia.exchange.launcher.startcontext":
                        ShowMarketplaceScreenWithContext((StartContext)arg);
                        break;
                }
            }
            else
            {
                // ShowMarketplaceScreenWithContextType builds a fresh empty StartContext, so this
                // path always starts from an unfiltered search.
                ShowMarketplaceScreenWithContextType(Contenttypes.All);
            }
        }

        // see if we are already reset ourselves,
        // and simply reload if we did
        private void _ProductCommunication_OnContextChanged(object sender, ZALRONIXInfoCommunicator.ContextChangedExtArgs e)
        {
            // Returns early when there is no previous context, or when its PurposeDisplayName is
            // empty. Every context built in this class has an empty name, so leaving one of them
            // never reaches the reload below.
            if (e.OldContext == null)
                return;

            if (string.IsNullOrEmpty(e.OldContext.PurposeDisplayName))
                return;

            // Only a ZALRONIXInfoCommunicator sender is handled; anything else is ignored.
            var communicator = sender as ZALRONIXInfoCommunicator;
            if (communicator == null)
                return;

            // The new context is installed and the loading and refresh flags are set, with a
            // property-change notice, before OnReload is called.
            communicator.SearchStartingContext = e.NewContext;
            communicator.IsLoadingDataCompleted = false;
            communicator.RaisePropertyChanged("IsLoadingDataCompleted");
            communicator.IsJustRefreshSearch = true;
            communicator.OnReload();
        }

        // check to see if we are launched by an AF file
        // do this by checking the command line arguments
        // and check to see if any are an AF file extension
        public bool IsLaunchedByOpenFile()
        {           
            // Compares each command-line argument's extension with .zalronix, ignoring case. For
            // example, "Plant.ZALRONIX" matches, while an argument with no extension yields an
            // empty string and fails.
            return Environment.GetCommandLineArgs().Select(p => Path.GetExtension(p)).Any(delegate (string extension)
            {
                // The null check covers Path.GetExtension returning null for a null argument;
                // ToLower makes the test case-insensitive.
                return extension != null && extension.ToLower() == ".zalronix";
            });
        }

        /// <summary>
        /// This sets up the startUsing dialog.
        /// </summary>
        public void ShowStartUsingDialog()
        {
            // Requires _productCommunication to exist with a CommonShellWindow as MainWindow, or
            // the casts throw. ExecuteALAMarketCommand sets both before calling. The dialog is
            // placed using that window's container, screen manager and navigator bar.
            IStartUsingDialog = ShellHelper.ShowStartUsingDialog(((CommonShellWindow)_productCommunication.MainWindow).Container, ((CommonShellWindow)_productCommunication.MainWindow).ScreenManager, ((CommonShellWindow)_productCommunication.MainWindow).ContentHost.NavigatorBar, _productCommunication);
            // The recent list is filled before the dialog's actions are replaced, so the first
            // render already shows the MRU entries.
            SetRecentModels(IStartUsingDialog);

            // Implement the altered actions on the product
            // Override open action here, which is used in the IStartUsingDialog
            IStartUsingDialog.NewFileAction = new Action(DoNewFileFromIStartUsing);
            // "Open other" runs the same FileOpenCommand as the ribbon, so it shows the normal
            // open dialog and closes the current file first.
            IStartUsingDialog.OpenOtherFileAction = new Action(DoOpenFileFromIStartUsing);
            IStartUsingDialog.DefaultOpenAction = new Action<RecentItem>(delegate (RecentItem file)
            {
                // DoFileOpen runs asynchronously by default. The worker marshals back to this same
                // UI thread, so the file loads only after this delegate returns, which means the
                // dialog is collapsed before the file has opened.
                DoFileOpen(file.FilePath);         // Implement solution to open the file.
                IStartUsingDialog.TheUI.Visibility = Visibility.Collapsed;  // IMPORTANT - collapse the Start Using Hyperlink dialog.
            });
        }

        /// <summary>
        /// Shows the marketplace screen for a given context. Unlike ExecuteALAMarketCommand, it
        /// seeds a newly created communicator with that context and sets MainWindow only at
        /// creation, keeping an existing communicator's window.
        /// </summary>
        private void ShowMarketplaceScreenWithContext(StartContext context, bool activeScreen = true)
        {
            if (_productCommunication == null)
            {
                _productCommunication = new ZALRONIXInfoCommunicator(context);
                _productCommunication.ProductName = SystemEnvironment.ProductName;
                _productCommunication.ProductDisplayVersion = SystemEnvironment.VisibleVersionName;
                _productCommunication.ProductInternalVersion = SystemEnvironment.FileVersion.Split(new char[] { '.' })[0];
                var shellApp = _unityContainer.Resolve<IShellApplication>();
                _productCommunication.MainWindow = shellApp.ActiveWindow as CommonShellWindow;
                _productCommunication.HelpFilePath = UriHtmlHelpSite;
                _productCommunication.OnContextChanged += new ZALRONIXInfoCommunicator.ContextChangedEventHandler(_ProductCommunication_OnContextChanged);
            }

            // Every call refreshes the UI culture, marks loading as incomplete and notifies
            // listeners, then installs the new context.
            var CurCulture = Thread.CurrentThread.CurrentUICulture;
            _productCommunication.UICulture = CurCulture.Name;
            _productCommunication.IsLoadingDataCompleted = false;
            _productCommunication.RaisePropertyChanged("IsLoadingDataCompleted");
            _productCommunication.RaisePropertyChanged("SearchStartingContext");
            _productCommunication.SearchStartingContext = context;

            if (_launcher == null)
            {
                _launcher = new MarketplaceLauncher(_productCommunication, DoFileOpen);
                _launcher.Container = ((CommonShellWindow)_productCommunication.MainWindow).Container;
                _launcher.EventAggregator = ((CommonShellWindow)_productCommunication.MainWindow).EventAggregator;
            }
            // An existing marketplace screen is reloaded and, when activeScreen is true, looked up
            // again and activated. With no such screen, ShellHelper.ShowMarketplaceControl creates
            // one.
            var marketplaceScreen = GetMarketPlaceDisplay();
            if (marketplaceScreen != null)
            {
                _productCommunication.OnReload();               
                if (activeScreen)
                    ((CommonShellWindow)_productCommunication.MainWindow).ActivateScreen(GetMarketPlaceDisplay());
            }
            else
            {
                // The main window's aggregator and container are passed, along with the launcher,
                // the communicator and the literal "Exchange"; targetInstance is null.
                ShellHelper.ShowMarketplaceControl(
                   ((CommonShellWindow)_productCommunication.MainWindow).EventAggregator,
                   ((CommonShellWindow)_productCommunication.MainWindow).Container,
                   _launcher,
                   _productCommunication,
                   "Exchange", targetInstance: null);
            }
        }

        /// <summary>
        /// Returns the first screen of the main window whose ScreenFactoryKey equals
        /// MarketplaceScreenFactoryKey, ignoring culture and case, or null when there is none. It
        /// needs _productCommunication.MainWindow to be set.
        /// </summary>
        private ScreenContentControl GetMarketPlaceDisplay()
        {
            // Activate existing Marketplace screen
            return ((CommonShellWindow)_productCommunication.MainWindow).FindScreen(x =>
               { return string.Equals(x.ScreenFactoryKey, ShellHelper.MarketplaceScreenFactoryKey, StringComparison.InvariantCultureIgnoreCase); });
        }

        /// <summary>
        /// Builds a fresh StartContext and forwards it, with activeScreen, to
        /// ShowMarketplaceScreenWithContext.
        /// </summary>
        private void ShowMarketplaceScreenWithContextType(Contenttypes contextType, bool activeScreen = true, ShowScreenReuseOptions? reuseExistingOption = null)
        {          
            var context = new StartContext();

            if (contextType != Contenttypes.All)
            {
            }
            ShowMarketplaceScreenWithContext(context, activeScreen);
        }

        private void DoNewFileFromIStartUsing()
        {
            // Goes through the command, so the start dialog's "new" follows the full ribbon flow:
            // language choice, folder check and closing the current file.
            FileNewCommand.Execute(null);
        }

        private void DoOpenFileFromIStartUsing()
        {
            FileOpenCommand.Execute(null);
        }

        /// <summary>
        /// Requires the active window to be a CommonShellWindow. It registers a new ExchangeHost in
        /// that window's container and builds the search box from whatever _launcher and
        /// _productCommunication hold at the time, which is null if no marketplace path has run.
        /// Insert(0) places the box first in the panel.
        /// </summary>
        public void CustomizeRibbonPostTabContent(StackPanel panel)
        {
            var host = new ExchangeHost(this);
            var shellApp = _unityContainer.Resolve<IShellApplication>();
            var commonMainWindow = shellApp.ActiveWindow as CommonShellWindow;
            commonMainWindow.Container.RegisterInstance<IExchangeHost>(host);
            var searchControl = ShellHelper.GetExchangeSearchBoxUI(commonMainWindow.Container, commonMainWindow.ScreenManager.ScreenFactoryCatalog, _launcher, _productCommunication);
            panel.Children.Insert(0, searchControl);
        }

        private ZALRONIXCommand<object> _FileNewCommand;
        public ICommand FileNewCommand
        {
            get { return _FileNewCommand ?? (_FileNewCommand = new ZALRONIXCommand<object>(ExecuteFileNewCommand)); }
        }
       
        private void ExecuteFileNewCommand(object arg)
        {
            DoFileNew();            
        }

        /// <summary>
        /// Passes three gates in order: language choice, a writable folder, then closing the
        /// current file. Only then is the file created. Cancelling a gate returns with the current
        /// file still open, but a language chosen in the first step is already stored in
        /// ModGeneral.languageSelection.
        /// </summary>
        public void DoFileNew(bool async = true)
        {
            var languageSelectionWindow = new ZALRONIXCodeSelectionWindow();
            languageSelectionWindow.Owner = Application.Current.MainWindow;
            languageSelectionWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // ShowDialog on a WPF window returns bool?. Only an explicit true continues; false or
            // null ends the method.
            var result = languageSelectionWindow.ShowDialog();                  
            
            if (result == true)
            {
                ModGeneral.languageSelection = languageSelectionWindow.LanguageSelection;

                var dialog = new System.Windows.Forms.FolderBrowserDialog()
                {
                    Description = Resources.Localization.Infrastructure.lbl_ChooseLocationNewFile
                };
                System.Windows.Forms.DialogResult dialogResult = System.Windows.Forms.DialogResult.OK;

                bool folderWithWriteOK = false;
                // Reuses one folder dialog until the user picks an existing folder with write
                // access or cancels. A missing folder shows its path in a warning, and a folder
                // without write access shows another warning before the dialog reappears.
                while (!folderWithWriteOK)
                {
                    dialogResult = dialog.ShowDialog();
                    if (dialogResult == System.Windows.Forms.DialogResult.Cancel)
                    {
                        break;
                    }
                    if (!System.IO.Directory.Exists(dialog.SelectedPath))
                    {
                        MessageBox.Show(string.Format(Resources.Localization.ShellComponents.msg_DirDNE, dialog.SelectedPath), "Aspen Fidelis Reliability", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        folderWithWriteOK = false;
                    }
                    else if (BackStageHelper.HasWriteAccessToFolder(dialog.SelectedPath))
                    {
                        folderWithWriteOK = true;
                    }
                    else
                    {
                        MessageBox.Show(Resources.Localization.ShellComponents.msg_NoWriteAccess, "Aspen Fidelis Reliability", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        folderWithWriteOK = false;
                    }
                }

                // Cancel is handled here, before the current file is touched.
                if (dialogResult == System.Windows.Forms.DialogResult.Cancel)
                {
                    return;
                }

                // An open file is closed first. When DoFileClose returns false, FileClose declined
                // and the new file is not created.
                if (BackStageHelper.IsFileOpen)
                {
                    if (!DoFileClose())
                    {
                        return;
                    }
                }

                // Async: a BackgroundWorker runs bw_FileNew, which hands its work straight to the
                // UI dispatcher, so this method returns before the file exists. Sync: bw_FileNew
                // runs on the caller's thread and has finished when this returns.
                if (async)
                {
                    BackgroundWorker bw = new BackgroundWorker();
                    bw.DoWork += new System.ComponentModel.DoWorkEventHandler(bw_FileNew);
                    bw.RunWorkerAsync(dialog.SelectedPath);
                }
                else
                {
                    bw_FileNew(null, new DoWorkEventArgs(dialog.SelectedPath));
                }
            }
        }

        private void bw_FileNew(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // Dispatcher.Invoke blocks the worker thread until the delegate finishes on the UI
            // thread. All the database and UI work below therefore runs on the UI thread, and
            // WaitOne and ReleaseMutex run on the same thread, as mutex ownership requires.
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
            new System.Action(() =>
                {
                    try
                    {
                        try
                        {
                            // When AbandonedMutexException is thrown, the calling thread has
                            // acquired the mutex anyway. That is why the code only logs it,
                            // carries on, and releases in the finally block.
                            LocalDBHelper.ZALRONIXMutex.WaitOne();
                        }
                        catch (AbandonedMutexException abEx)//only can be thrown of mutex was abandoned before releasing it
                        {
                            ExceptionHelper.Log(abEx, "Aspen Fidelis Reliability", "ZALRONIXDocument::bw_FileNew", false);
                        }
                        
                        //License Checkout for .zalronix file
                        var defaultPath = Path.Combine(e.Argument as string, String.Format("{0}{1}", "Temporary", ".zalronix"));
                        // The default name is the chosen folder plus Temporary.zalronix; for
                        // example, D:\Models gives D:\Models\Temporary.zalronix. MakeUnique's
                        // result is the path given to FileNew.
                        var NewPath = BackStageHelper.MakeUnique(defaultPath);
                        ModGeneral.StatusMessageType = ModGeneral.StatusMessageTypeInfo.Processing;
                        ModGeneral.UpdateStatusMessage(Resources.Localization.ShellComponents.status_CheckingLicense);
                        
                        // No valid license means a NoLicense status and no file is created.
                        if (LicenseHelper.ValidateLicense())
                        {
                            ModGeneral.StatusMessageType = ModGeneral.StatusMessageTypeInfo.Processing;
                            ModGeneral.UpdateStatusMessage(Resources.Localization.ShellComponents.status_CreatingFile);
                            // Success publishes the same FileOpenedEvent as opening a file, so
                            // subscribers treat a new file as an opened one. Unlike open and save,
                            // WriteRecentFile is not called here, so the new file first enters the
                            // recent list on save.
                            if (BackStageHelper.FileNew(NewPath))
                            {
                                _unityContainer.Resolve<IEventAggregator>().GetEvent<BelneLia.ZALRONIX.Infrastructure.Events.FileOpenedEvent>().Publish(new BelneLia.ZALRONIX.Infrastructure.Events.FileOpenedEventArgs());
                                ModGeneral.StatusMessageType = ModGeneral.StatusMessageTypeInfo.Processing;
                                ModGeneral.UpdateStatusMessage(Resources.Localization.ShellComponents.status_FileCreated);
                                // DateTime.Now.ToString("G") uses the current culture's short date
                                // plus long time pattern.
                                _unityContainer.Resolve<IEventAggregator>().GetEvent<BelneLia.ZALRONIX.Infrastructure.Events.MessagePanelEvent>().Publish(new BelneLia.ZALRONIX.Infrastructure.Events.MessagePanelEventArgs() { MessageToAdd = "New file created: " + DateTime.Now.ToString("G") });

                                // The title uses DatabaseHelper.FidPathShared, the path the
                                // database layer reports after FileNew, not NewPath.
                                RefreshFileName(Path.GetFileName(DatabaseHelper.FidPathShared));
                            }
                            else
                            {
                                // A false result from FileNew is reported as cancelled, with the
                                // Processing status type.
                                ModGeneral.StatusMessageType = ModGeneral.StatusMessageTypeInfo.Processing;
                                ModGeneral.UpdateStatusMessage(Resources.Localization.ShellComponents.status_FileCreatedCancel);
                            }
                        }
                        else
                        {
                            ModGeneral.StatusMessageType = ModGeneral.StatusMessageTypeInfo.NoLicense;
                            ModGeneral.UpdateStatusMessage(Resources.Localization.ShellComponents.status_LicenseError);
                        }
                    }
                    finally
                    {
                        //ReleaseMutex can throw ApplicationException if is locked by another thread
                        LocalDBHelper.ZALRONIXMutex.ReleaseMutex();
                    }
                })
            );
        }

        private ZALRONIXCommand<object> _FileOpenCommand;
        public ICommand FileOpenCommand
        {
            get { return _FileOpenCommand ?? (_FileOpenCommand = new ZALRONIXCommand<object>(ExecuteFileOpenCommand)); }
        }
        private void ExecuteFileOpenCommand(object arg)
        {
            DoFileOpen();           
        }

        /// <summary>
        /// An empty filePath shows the open dialog; callers such as the recent list, the launcher
        /// and the start dialog pass a path and skip it. initialDirectory only matters when the
        /// dialog is shown.
        /// </summary>
        public void DoFileOpen(string filePath = "", bool async = true, string initialDirectory = "")
        {
            if (String.IsNullOrEmpty(filePath))
            {
                System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog()
                {
                    Filter = Resources.Localization.Infrastructure.lbl_FileFilter,
                    DefaultExt = ".zalronix",
                    RestoreDirectory = true
                };

                if (!string.IsNullOrEmpty(initialDirectory))
                {
                    // Path.GetFullPath resolves a relative initialDirectory against the process's
                    // current directory.
                    dialog.InitialDirectory = Path.GetFullPath(initialDirectory);
                }
                System.Windows.Forms.DialogResult dialogResult = dialog.ShowDialog();
                // Cancel returns before the current file is closed.
                if (dialogResult == System.Windows.Forms.DialogResult.Cancel)
                {
                    return;
                }

                filePath = dialog.FileName;
            }

            if (BackStageHelper.IsFileOpen)
            {
                // The new file's path is passed to FileClose. If closing the current file is
                // declined, the open is abandoned.
                if (!DoFileClose(filePath))
                {
                    return;
                }
            }

            // A read-only file only raises a warning; the open still goes ahead.
            if (BackStageHelper.IsFileReadOnly(filePath))
            {
                MessageBox.Show(Resources.Localization.ShellComponents.msg_FileIsReadOnly, "Aspen Fidelis Reliability", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }

            // Same async and sync split as DoFileNew: async returns at once, sync returns after
            // bw_FileOpen has run.
            if (async)
            {
                BackgroundWorker bw = new BackgroundWorker();
                bw.DoWork += new System.ComponentModel.DoWorkEventHandler(bw_FileOpen);
                bw.RunWorkerAsync(filePath);
            }
            else
            {
                bw_FileOpen(null, new DoWorkEventArgs(filePath));
            }
        }

        private void bw_FileOpen(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
            new System.Action(() =>
            {
                try
                {
                    try
                    {
                        // Same mutex rule as bw_FileNew: acquired and released on the UI thread
                        // inside the Invoke delegate, and an abandoned mutex still counts as
                        // acquired.
                        LocalDBHelper.ZALRONIXMutex.WaitOne();
                    }
                    catch (AbandonedMutexException abEx)//only can be thrown of mutex was abandoned before releasing it
                    {
                        ExceptionHelper.Log(abEx, "Aspen Fidelis Reliability", "ZALRONIXDocument::bw_FileOpen", false);
                    }
                    //License Checkout for .zalronix file

                    ModGeneral.StatusMessageType = ModGeneral.StatusMessageTypeInfo.Processing;
                    ModGeneral.UpdateStatusMessage(Resources.Localization.ShellComponents.status_CheckingLicense);

                    // The license is checked before every open; failure leaves the current state
                    // with a NoLicense status.
                    if (LicenseHelper.ValidateLicense())
                    {                     
                        ModGeneral.StatusMessageType = ModGeneral.StatusMessageTypeInfo.Processing;
                        ModGeneral.UpdateStatusMessage(Resources.Localization.ShellComponents.status_OpeningFile);

                        if (BackStageHelper.FileOpen(e.Argument as string))
                        {
                            // An opened file resets the language choice to -1, whereas DoFileNew
                            // stores the language picked in its dialog.
                            ModGeneral.languageSelection = -1;
                            // FileOpenedEvent is published before the recent list, status and
                            // message panel are updated, so subscribers run first.
                            _unityContainer.Resolve<IEventAggregator>().GetEvent<BelneLia.ZALRONIX.Infrastructure.Events.FileOpenedEvent>().Publish(new BelneLia.ZALRONIX.Infrastructure.Events.FileOpenedEventArgs());
                            // The recent list records the path the database layer now reports, so
                            // the entry matches the file that was actually opened.
                            WriteRecentFile(DatabaseHelper.FidPathShared);
                            ModGeneral.StatusMessageType = ModGeneral.StatusMessageTypeInfo.Processing;
                            ModGeneral.UpdateStatusMessage(Resources.Localization.ShellComponents.status_FileOpened);
                            _unityContainer.Resolve<IEventAggregator>().GetEvent<BelneLia.ZALRONIX.Infrastructure.Events.MessagePanelEvent>().Publish(new BelneLia.ZALRONIX.Infrastructure.Events.MessagePanelEventArgs() { MessageToAdd = "File opened: " + Path.GetFileName(DatabaseHelper.FidPathShared) });

                            RefreshFileName(Path.GetFileName(DatabaseHelper.FidPathShared));
                        }
                        else
                        {
                            // A false result from FileOpen leaves a cancelled status and publishes
                            // nothing.
                            ModGeneral.StatusMessageType = ModGeneral.StatusMessageTypeInfo.Processing;
                            ModGeneral.UpdateStatusMessage(Resources.Localization.ShellComponents.status_FileOpenedCancel);
                        }
                    }
                    else
                    {
                        ModGeneral.StatusMessageType = ModGeneral.StatusMessageTypeInfo.NoLicense;
                        ModGeneral.UpdateStatusMessage(Resources.Localization.ShellComponents.status_LicenseError);
                    }
                }
                finally
                {
                    //ReleaseMutex can throw ApplicationException if is locked by another thread
                    LocalDBHelper.ZALRONIXMutex.ReleaseMutex();
                }
            })
            ); 
        }

        private ZALRONIXCommand<object> _FileClosedCommand;
        public ICommand FileClosedCommand
        {
            // Unlike FileNewCommand and FileOpenCommand, this command is disabled while no file is
            // open.
            get { return _FileClosedCommand ?? (_FileClosedCommand = new ZALRONIXCommand<object>(ExecuteFileClosedCommand, CanExecuteFileClosedCommand)); }
        }
        private bool CanExecuteFileClosedCommand(object arg)
        {
            return BackStageHelper.IsFileOpen;
        }
        private void ExecuteFileClosedCommand(object arg)
        {
            DoFileClose();           
        }

        /// <summary>
        /// filePath is forwarded to FileClose: empty for a plain close, or the next file's path
        /// when DoFileOpen closes first. Only a successful close releases the license, publishes
        /// FileClosedEvent and resets the title. A false return changes nothing, and every caller
        /// here stops on it.
        /// </summary>
        public bool DoFileClose(string filePath = "")
        {
            if (BackStageHelper.FileClose(filePath))
            {                
                LicenseHelper.ReleaseLicense();
                ModGeneral.StatusMessageType = ModGeneral.StatusMessageTypeInfo.Processing;
                ModGeneral.UpdateStatusMessage(Resources.Localization.ShellComponents.status_FileClosed);
                _unityContainer.Resolve<IEventAggregator>().GetEvent<BelneLia.ZALRONIX.Infrastructure.Events.FileClosedEvent>().Publish(new BelneLia.ZALRONIX.Infrastructure.Events.FileClosedEventArgs());
                // An empty name makes RefreshFileName show its "<No Document>" placeholder.
                RefreshFileName("");
                return true;
            }
            return false;
        }

        private ZALRONIXCommand<object> _SaveCommand;
        public ICommand SaveCommand
        {
            get { return _SaveCommand ?? (_SaveCommand = new ZALRONIXCommand<object>(ExecuteSaveCommand, CanExecuteSaveCommand)); }
        }
        private bool CanExecuteSaveCommand(object arg)
        {
            return BackStageHelper.IsFileOpen;
        }
        private void ExecuteSaveCommand(object arg)
        {
            DoFileSave();           
        }
        /// <summary>
        /// The status is set before FileSave runs. On success the recent list, the message panel
        /// and the title are updated from FidPathShared, read after the save.
        /// </summary>
        private void DoFileSave()
        {
            ModGeneral.StatusMessageType = ModGeneral.StatusMessageTypeInfo.Processing;
            ModGeneral.UpdateStatusMessage(Resources.Localization.ShellComponents.status_SavingFile);
            // A successful save is the point where a file made by DoFileNew first enters the
            // recent list.
            if (BackStageHelper.FileSave(true))
            {
                WriteRecentFile(DatabaseHelper.FidPathShared);
                ModGeneral.StatusMessageType = ModGeneral.StatusMessageTypeInfo.Processing;
                ModGeneral.UpdateStatusMessage(Resources.Localization.ShellComponents.status_FileSaved);
                _unityContainer.Resolve<IEventAggregator>().GetEvent<BelneLia.ZALRONIX.Infrastructure.Events.MessagePanelEvent>().Publish(new BelneLia.ZALRONIX.Infrastructure.Events.MessagePanelEventArgs() { MessageToAdd = "File saved: " + DateTime.Now.ToString("G") });

                RefreshFileName(Path.GetFileName(DatabaseHelper.FidPathShared));
            }
            else
            {
                ModGeneral.StatusMessageType = ModGeneral.StatusMessageTypeInfo.Processing;
                ModGeneral.UpdateStatusMessage(Resources.Localization.ShellComponents.status_FileSavedCancel);
            }
        }

        private ZALRONIXCommand<object> _SaveAsCommand;
        public ICommand SaveAsCommand
        {
            get { return _SaveAsCommand ?? (_SaveAsCommand = new ZALRONIXCommand<object>(ExecuteSaveAsCommand, CanExecuteSaveAsCommand)); }
        }
        private bool CanExecuteSaveAsCommand(object arg)
        {
            return BackStageHelper.IsFileOpen;
        }
        private void ExecuteSaveAsCommand(object arg)
        {
            DoFileSaveAs();           
        }
        /// <summary>
        /// Same flow as DoFileSave using FileSaveAs. FidPathShared is read after FileSaveAs
        /// returns, so the recent list and title get whatever path the database layer reports at
        /// that point.
        /// </summary>
        private void DoFileSaveAs()
        {
            ModGeneral.StatusMessageType = ModGeneral.StatusMessageTypeInfo.Processing;
            ModGeneral.UpdateStatusMessage(Resources.Localization.ShellComponents.status_SavingFile);
            if (BackStageHelper.FileSaveAs())
            {
                WriteRecentFile(DatabaseHelper.FidPathShared);
                ModGeneral.StatusMessageType = ModGeneral.StatusMessageTypeInfo.Processing;
                ModGeneral.UpdateStatusMessage(Resources.Localization.ShellComponents.status_FileSaved);
                _unityContainer.Resolve<IEventAggregator>().GetEvent<BelneLia.ZALRONIX.Infrastructure.Events.MessagePanelEvent>().Publish(new BelneLia.ZALRONIX.Infrastructure.Events.MessagePanelEventArgs() { MessageToAdd = "File saved: " + DateTime.Now.ToString("G") });

                RefreshFileName(Path.GetFileName(DatabaseHelper.FidPathShared));
            }
            else
            {
                ModGeneral.StatusMessageType = ModGeneral.StatusMessageTypeInfo.Processing;
                ModGeneral.UpdateStatusMessage(Resources.Localization.ShellComponents.status_FileSavedCancel);
            }
        }

        private string _disabledPrintTooltip;
        /// <summary>
        /// Written as a side effect each time CanExecutePrintCommand is queried. It is only
        /// non-null when a file is open and the active screen is neither a flow nor a unit screen.
        /// </summary>
        public string DisabledPrintTooltip
        {
            get { return _disabledPrintTooltip; }
            set
            {
                _disabledPrintTooltip = value;
                OnPropertyChanged("DisabledPrintTooltip");
            }
        }

        private ZALRONIXCommand<object> _PrintCommand;
        public ICommand PrintCommand
        {
            get { return _PrintCommand ?? (_PrintCommand = new ZALRONIXCommand<object>(ExecutePrintCommand, CanExecutePrintCommand)); }
        }
        private void ExecutePrintCommand(object arg)
        {
            AddFlowHelper.PrintDiagram();
        }
        /// <summary>
        /// Three outcomes: no file open, or no CommonShellWindow, means disabled with no tooltip; a
        /// flow or unit screen active means enabled; any other screen means disabled with the
        /// localized explanation tooltip.
        /// </summary>
        private bool CanExecutePrintCommand(object arg)
        {
            if (!BackStageHelper.IsFileOpen)
            {
                DisabledPrintTooltip = null;
                return false;
            }
            // Only enable Print for Flow Diagram and Unit screens. 
            //  All other printing within those screens also handled from those screens.
            var window = _unityContainer.Resolve<IShellApplication>().ActiveWindow as CommonShellWindow;
            if (window != null)
            {
                if (window.ActiveScreen is ZALRONIXFlowScreen || window.ActiveScreen is ZALRONIXUnitScreen)
                {
                    DisabledPrintTooltip = null;
                    return true;
                }
                else
                {
                    DisabledPrintTooltip = Resources.Localization.ShellComponents.tltp_PrintDisabled; 
                    return false;
                }
            }
            else
            {
                DisabledPrintTooltip = null;
                return false;
            }
        }

        private ZALRONIXCommand<object> _PageSetupCommand;
        public ICommand PageSetupCommand
        {
            get { return _PageSetupCommand ?? (_PageSetupCommand = new ZALRONIXCommand<object>(ExecutePageSetupCommand, CanExecutePageSetupCommand)); }
        }
        private void ExecutePageSetupCommand(object arg)
        {
            System.Windows.Forms.PageSetupDialog dialog = new System.Windows.Forms.PageSetupDialog();
            // The dialog starts from the shared PrintHelper.PageSettings, so changes are made on
            // that object.
            dialog.PageSettings = PrintHelper.PageSettings;
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // On OK the paper and source names, orientation and margins are copied into
                // SystemEnvironment. Margins keep the System.Drawing.Printing units (hundredths of
                // an inch), with no conversion.
                SystemEnvironment.PaperSize = dialog.PageSettings.PaperSize.PaperName;
                SystemEnvironment.PaperSource = dialog.PageSettings.PaperSource.SourceName;
                SystemEnvironment.IsLandscape = dialog.PageSettings.Landscape;
                SystemEnvironment.Margin = new Thickness() { Left = dialog.PageSettings.Margins.Left, Right = dialog.PageSettings.Margins.Right, Top = dialog.PageSettings.Margins.Top, Bottom = dialog.PageSettings.Margins.Bottom };
            }
        }
        private bool CanExecutePageSetupCommand(object arg)
        {
            return true;
        }

        private ZALRONIXCommand<object> _OptionsCommand;
        public ICommand OptionsCommand
        {
            get { return _OptionsCommand ?? (_OptionsCommand = new ZALRONIXCommand<object>(ExecuteOptionsCommand)); }
        }
        private void ExecuteOptionsCommand(object arg)
        {
        }

        private ZALRONIXCommand<object> _ExitCommand;
        public ICommand ExitCommand
        {
            get { return _ExitCommand ?? (_ExitCommand = new ZALRONIXCommand<object>(ExecuteExitCommand)); }
        }
        private void ExecuteExitCommand(object arg)
        {
            DoExit();            
        }

        /// <summary>
        /// With a file open, declining the close returns false and the application keeps running.
        /// Otherwise shutdown is queued at ApplicationIdle, so it runs after pending dispatcher
        /// work; true is returned before shutdown actually happens.
        /// </summary>
        public bool DoExit()
        {
            if (BackStageHelper.IsFileOpen)
            {
                if (!DoFileClose())
                {
                    return false;
                }
            }
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle,
                new System.Action(() =>
                {
                    Application.Current.Shutdown();
                }));           
            return true;
        }

        private ZALRONIXCommand<object> _helpAboutCommand;
        public ICommand HelpAboutCommand
        {
            get { return _helpAboutCommand ?? (_helpAboutCommand = new ZALRONIXCommand<object>(ExecuteHelpAboutCommand)); }
        }
        private void ExecuteHelpAboutCommand(object arg)
        {         
            AspenHelpAbout.ShowAboutDialog("\t\tAspen Fidelis Reliability", ZALRONIXVersionInfo.VisibleVersionName, ZALRONIXVersionInfo.FileVersion, ZALRONIXVersionInfo.CopyrightFrom.ToString(), ZALRONIXVersionInfo.CopyrightTo.ToString());
        }

        /// <summary>
        /// Makes sure the communicator and launcher exist, points MainWindow at the active window,
        /// then builds the recent-list UI and fills it. A newly built communicator gets an
        /// empty-name context, so the reload rule in _ProductCommunication_OnContextChanged never
        /// fires when leaving it.
        /// </summary>
        public IRecentList GetRecentModelsContent()
        {
            if (_productCommunication == null)
            {
                var startContext = new StartContext();
                startContext.PurposeCodeName = string.Empty;
                startContext.PurposeDisplayName = string.Empty;
                var CurCulture = Thread.CurrentThread.CurrentUICulture;
                _productCommunication = new ZALRONIXInfoCommunicator(startContext);
                _productCommunication.ProductName = SystemEnvironment.ProductName;
                _productCommunication.ProductDisplayVersion = SystemEnvironment.VisibleVersionName;
                _productCommunication.ProductInternalVersion = SystemEnvironment.FileVersion.Split(new char[] { '.' })[0];
                _productCommunication.HelpFilePath = UriHtmlHelpSite;
                _productCommunication.OnContextChanged += new ZALRONIXInfoCommunicator.ContextChangedEventHandler(_ProductCommunication_OnContextChanged);
                _productCommunication.UICulture = CurCulture.Name;
                _productCommunication.SearchStartingContext = startContext;
            }

            var shellApp = _unityContainer.Resolve<IShellApplication>();
            if (_launcher == null)
            {
                _productCommunication.MainWindow = shellApp.ActiveWindow as CommonShellWindow;
                _launcher = new MarketplaceLauncher(_productCommunication, DoFileOpen);
                _launcher.Container = ((CommonShellWindow)_productCommunication.MainWindow).Container;
                _launcher.EventAggregator = ((CommonShellWindow)_productCommunication.MainWindow).EventAggregator;
            }
            // MainWindow is refreshed on every call, even when the launcher already existed, so
            // the recent list binds to the current window.
            _productCommunication.MainWindow = shellApp.ActiveWindow as CommonShellWindow;
            var recentList = ShellHelper.GetRecentListUI(((CommonShellWindow)_productCommunication.MainWindow).Container, ((CommonShellWindow)_productCommunication.MainWindow).ScreenManager.ScreenFactoryCatalog, _launcher, _productCommunication);
            SetRecentModels(recentList);
            return recentList;
        }

        public void SetRecentModels(IRecentList recentList)
        {
            // A null list is ignored, so callers need not check what ShellHelper returned.
            if (recentList == null)
                return;

            //Start Using Menu recent list
            List<RecentItem> recentCases = GetRecentCases();
            recentList.SetRecentList(recentCases);         
        }

        /// <summary>
        /// Get Recent files list.
        /// </summary>
        /// <returns>RecentItem list</returns>
        private List<RecentItem> GetRecentCases()
        {
            // Order follows SystemEnvironment.MostRecentlyUsedFiles. A null or empty list gives an
            // empty result.
            var currentFiles = SystemEnvironment.MostRecentlyUsedFiles;
            List<RecentItem> items = new List<RecentItem>();
            if (currentFiles == null || currentFiles.Count <= 0)
            {
                return items;
            }
            foreach (var filepath in currentFiles)
            {
                // Paths whose file no longer exists are skipped, not removed: three stored paths
                // with one deleted give two items, and the stored list keeps all three.
                if (File.Exists(filepath))
                {
                    // Each item carries the file's last write time and the same application icon,
                    // converted to a BitmapImage.
                    FileInfo fi = new FileInfo(filepath);
                    var item = new RecentItem()
                    {
                        FilePath = filepath,
                        FileModifiedTime = fi.LastWriteTime,
                        // Set the file image here
                        FileImage = ConversionHelper.IconToBitmapSource(Resources.Properties.Resources.AspenZALRONIX) as BitmapImage
                    };
                    items.Add(item);
                }
                
            }
            return items;           
        }

        /// <summary>
        /// Save recent file 
        /// </summary>
        /// <param name="filePath"></param>
        private void WriteRecentFile(string filePath)
        {
            // Moves filePath to the front of the MRU list, matching existing entries with an
            // ordinal, case-insensitive comparison. For example, [A,B,C] with C gives [C,A,B];
            // with A nothing changes; with a new D and ten entries, the tenth is dropped and D is
            // inserted first.
            var mruFiles = SystemEnvironment.MostRecentlyUsedFiles;
            if (mruFiles == null)
            {
                mruFiles = new List<string>();
            }
            int existingIndex = -1;
            for (int i = 0; i < mruFiles.Count; i++)
            {
                if (string.Compare(filePath, mruFiles[i], StringComparison.OrdinalIgnoreCase) == 0)
                {
                    existingIndex = i;
                    break;
                }
            }
            // Index 0 means the path is already first, so it is neither removed nor inserted
            // again; -1 means it is new.
            if (existingIndex > 0)
            {
                mruFiles.RemoveAt(existingIndex);
            }

            //Put current case at the top  of list.
            if (existingIndex != 0)
            {
                // Trimming applies only to a new or moved path. A moved path was already removed
                // above, so a full list after that removal holds 9 and nothing more is dropped.
                if (mruFiles.Count >= _maxMRF)
                {
                    mruFiles.RemoveAt(_maxMRF - 1);
                }
                mruFiles.Insert(0, filePath);
            }
            // Assigning the list back hands it to SystemEnvironment's setter, which also covers
            // the case where a new list was built because the stored one was null.
            SystemEnvironment.MostRecentlyUsedFiles = mruFiles;
        }

        public static string GetHtmlHelpPath()
        {
            // Static, so it can be called before a document exists. It reads the "HtmlHelpRoot"
            // string under a LocalMachine key whose last segment is
            // SystemEnvironment.InternalVersionString.
            string strLocation = String.Format("SOFTWARE\\BelneLia\\Aspen Fidelis Reliability\\{0}", SystemEnvironment.InternalVersionString);
            return BelneLia.ZALRONIX.Infrastructure.Helpers.RegistryHelper.ReadRegistry(RegistryHive.LocalMachine, strLocation,
                "HtmlHelpRoot", false);
        }

        public static string GetHtmlHelpExtractor()
        {
            // Same key layout as GetHtmlHelpPath, reading the "HtmlHelpExtractor" value instead.
            string strLocation = String.Format("SOFTWARE\\BelneLia\\Aspen Fidelis Reliability\\{0}", SystemEnvironment.InternalVersionString);
            return BelneLia.ZALRONIX.Infrastructure.Helpers.RegistryHelper.ReadRegistry(RegistryHive.LocalMachine, strLocation,
                "HtmlHelpExtractor", false);
        }

        /// <summary>
        /// Needs both HTMLHelper and UriHtmlHelpSite; otherwise a message box is shown. A numeric
        /// id becomes a context anchor, any other non-empty text is appended unchanged, and empty
        /// opens the base address.
        /// </summary>
        public void DisplayHtmlHelpLink(string helpID = "")
        {
            if (HTMLHelper != null && !string.IsNullOrEmpty(UriHtmlHelpSite))
            {
                double id;
                // double.TryParse decides the branch: "2" gives UriHtmlHelpSite + "#cshid=2", and
                // "1.5" also counts as numeric. Parsing follows the current culture.
                if (double.TryParse(helpID, out id) && !string.IsNullOrEmpty(helpID))
                {
                    HTMLHelper.HtmlHelpDisplayF1Link(UriHtmlHelpSite + "#cshid=" + helpID);
                }
                else
                {
                    if (!string.IsNullOrEmpty(helpID))
                    {
                        // Non-numeric text is appended with no separator: "topic.htm" gives
                        // UriHtmlHelpSite + "topic.htm", so the caller supplies any slash.
                        HTMLHelper.HtmlHelpDisplayF1Link(UriHtmlHelpSite + helpID);
                    }
                    else
                    {
                        HTMLHelper.HtmlHelpDisplayF1Link(UriHtmlHelpSite);
                    }
                }
            }
            else
            {
                MessageBox.Show(Resources.Localization.ShellComponents.msg_HtmlHelpNotSetUp);
            }         
        }

        private ZALRONIXCommand<object> _CutCommand;
        public ICommand CutCommand
        {
            get { return _CutCommand ?? (_CutCommand = new ZALRONIXCommand<object>(ExecuteCutCommand)); }
        }
        private void ExecuteCutCommand(object arg)
        {
            try
            {
                // The diagram's own cut runs only with a flow screen active, a non-empty selection
                // and no review mode. The unit branch below has the same test for the unit screen.
                if (AddFlowHelper.IsFlowScreenActive && FlowDiagramHelper.AddFlow != null && FlowDiagramHelper.AddFlow.SelectedItems.Any() && AddFlowHelper.NotInReviewMode)
                {
                    // The 'as' casts give null if the active screen or its content is of another
                    // type; the resulting NullReferenceException is caught and logged below.
                    var window = ContainerHelper.s_unityContainer.Resolve<IShellApplication>().ActiveWindow;
                    ((window.ActiveScreen as ZALRONIXFlowScreen).Content as ZALRONIXFlowDiagram).CutCommand.Execute(null);
                }
                else if (AddFlowHelper.IsUnitScreenActive && UnitElementsHelper.AddFlow != null && UnitElementsHelper.AddFlow.SelectedItems.Any() && AddFlowHelper.NotInReviewMode)
                {
                    var window = ContainerHelper.s_unityContainer.Resolve<IShellApplication>().ActiveWindow;
                    ((window.ActiveScreen as ZALRONIXUnitScreen).Content as ZALRONIXUnitDiagram).CutCommand.Execute(null);
                }
                else
                {
                    // With no diagram selection, SendKeys.SendWait sends Ctrl+X to the focused
                    // control and waits until it is processed, so text boxes get normal clipboard
                    // behaviour.
                    System.Windows.Forms.SendKeys.SendWait("^x");
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.Log(ex, "Aspen Fidelis Reliability", "ZALRONIXDocument::ExecuteCutCommand", false);
            }
        }

        private ZALRONIXCommand<object> _CopyCommand;
        public ICommand CopyCommand
        {
            get { return _CopyCommand ?? (_CopyCommand = new ZALRONIXCommand<object>(ExecuteCopyCommand)); }
        }
        private void ExecuteCopyCommand(object arg)
        {
            try
            {
                // Copy follows the same routing as cut, with one more case for a selected results
                // chart.
                if (AddFlowHelper.IsFlowScreenActive && FlowDiagramHelper.AddFlow != null && FlowDiagramHelper.AddFlow.SelectedItems.Any() && AddFlowHelper.NotInReviewMode)
                {
                    var window = ContainerHelper.s_unityContainer.Resolve<IShellApplication>().ActiveWindow;
                    ((window.ActiveScreen as ZALRONIXFlowScreen).Content as ZALRONIXFlowDiagram).CopyCommand.Execute(null);
                }
                else if (AddFlowHelper.IsUnitScreenActive && UnitElementsHelper.AddFlow != null && UnitElementsHelper.AddFlow.SelectedItems.Any() && AddFlowHelper.NotInReviewMode)
                {
                    var window = ContainerHelper.s_unityContainer.Resolve<IShellApplication>().ActiveWindow;
                    ((window.ActiveScreen as ZALRONIXUnitScreen).Content as ZALRONIXUnitDiagram).CopyCommand.Execute(null);
                }
                else if (AddFlowHelper.IsResultScreenActive && AddFlowHelper.NotInReviewMode && ResultsHelper.SELECTION_IS_CHART)
                {
                    // Used only when a results screen is active, review mode is off and
                    // ResultsHelper reports a chart selection.
                    ResultsHelper.CopyGraph();
                }
                else
                {
                    // Falls back to Ctrl+X's counterpart, Ctrl+C, on the focused control.
                    System.Windows.Forms.SendKeys.SendWait("^c");
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.Log(ex, "Aspen Fidelis Reliability", "ZALRONIXDocument::ExecuteCopyCommand", false);
            }
        }

        private ZALRONIXCommand<object> _PasteCommand;
        public ICommand PasteCommand
        {
            get { return _PasteCommand ?? (_PasteCommand = new ZALRONIXCommand<object>(ExecutePasteCommand)); }
        }
        private void ExecutePasteCommand(object arg)
        {
            try
            {               
                // Paste also needs a non-empty selection in the diagram, and then runs only if the
                // diagram's PasteCommand allows it.
                if (AddFlowHelper.IsFlowScreenActive && FlowDiagramHelper.AddFlow != null && FlowDiagramHelper.AddFlow.SelectedItems.Any() && AddFlowHelper.NotInReviewMode)
                {
                    var window = ContainerHelper.s_unityContainer.Resolve<IShellApplication>().ActiveWindow;
                    var flowDiagram = (window.ActiveScreen as ZALRONIXFlowScreen).Content as ZALRONIXFlowDiagram;
                    if (flowDiagram.PasteCommand.CanExecute(null))
                        flowDiagram.PasteCommand.Execute(null);
                }
                else if (AddFlowHelper.IsUnitScreenActive && UnitElementsHelper.AddFlow != null && UnitElementsHelper.AddFlow.SelectedItems.Any() && AddFlowHelper.NotInReviewMode)
                {
                    var window = ContainerHelper.s_unityContainer.Resolve<IShellApplication>().ActiveWindow;
                    var flowDiagram = (window.ActiveScreen as ZALRONIXUnitScreen).Content as ZALRONIXUnitDiagram;
                    if (flowDiagram.PasteCommand.CanExecute(null))
                        flowDiagram.PasteCommand.Execute(null);
                }
                else
                {
                    // Without a qualifying diagram selection, Ctrl+V goes to the focused control.
                    System.Windows.Forms.SendKeys.SendWait("^v");
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.Log(ex, "Aspen Fidelis Reliability", "ZALRONIXDocument::ExecutePasteCommand", false);
            }
        }

        private ZALRONIXCommand<object> _UnitSetsCommand;
        public ICommand UnitSetsCommand
        {
            get { return _UnitSetsCommand ?? (_UnitSetsCommand = new ZALRONIXCommand<object>(ExecuteUnitSetsCommand)); }
        }
        private void ExecuteUnitSetsCommand(object arg)
        {
            try
            {
                System.Windows.MessageBox.Show("You clicked the Unit Sets button!!", "Aspen Fidelis Reliability");
            }
            catch (Exception ex)
            {
                ExceptionHelper.Log(ex, "Aspen Fidelis Reliability", "ZALRONIXDocument::ExecuteUnitSetsCommand", false);
            }
        }

        private ZALRONIXCommand<object> _CreateUnitCommand;
        public ICommand CreateUnitCommand
        {
            get { return _CreateUnitCommand ?? (_CreateUnitCommand = new ZALRONIXCommand<object>(CreateNewUnitCommand, CanCreateNewUnitCommand)); }
        }
        /// <summary>
        /// Only switches AddFlowHelper.ElementPlacementMode to Unit; placing the element is left to
        /// the code that reads that mode. The tank, manifold, event, rate-multiplier and link
        /// commands below work the same way.
        /// </summary>
        private void CreateNewUnitCommand(object arg)
        {
            try
            {
                AddFlowHelper.ElementPlacementMode = AddFlowHelper.ElementType.Unit;               
            }
            catch (Exception ex)
            {
                ExceptionHelper.Log(ex, "Aspen Fidelis Reliability", "ZALRONIXDocument::CreateNewUnitCommand", false);
            }
        }
        /// <summary>
        /// Placement on the flow diagram needs an open file, the flow screen active, review mode
        /// off, and no simulation running or results being written.
        /// </summary>
        private bool CanCreateNewUnitCommand(object arg)
        {
            return BackStageHelper.IsFileOpen && AddFlowHelper.IsFlowScreenActive && AddFlowHelper.NotInReviewMode && !IsSimulationRunning && !IsWritingResults;
        }

        private ZALRONIXCommand<object> _CreateTankCommand;
        public ICommand CreateTankCommand
        {
            get { return _CreateTankCommand ?? (_CreateTankCommand = new ZALRONIXCommand<object>(CreateNewTankCommand, CanCreateTankCommand)); }
        }
        private void CreateNewTankCommand(object arg)
        {
            try
            {
                AddFlowHelper.ElementPlacementMode = AddFlowHelper.ElementType.Tank;                
            }
            catch (Exception ex)
            {
                ExceptionHelper.Log(ex, "Aspen Fidelis Reliability", "ZALRONIXDocument::CreateNewTankCommand", false);
            }
        }
        private bool CanCreateTankCommand(object arg)
        {
            return BackStageHelper.IsFileOpen && AddFlowHelper.IsFlowScreenActive && AddFlowHelper.NotInReviewMode && !IsSimulationRunning && !IsWritingResults;
        }

        private ZALRONIXCommand<object> _CreateManifoldCommand;
        public ICommand CreateManifoldCommand
        {
            get { return _CreateManifoldCommand ?? (_CreateManifoldCommand = new ZALRONIXCommand<object>(CreateNewManifoldCommand, CanCreateManifoldCommand)); }
        }
        private void CreateNewManifoldCommand(object arg)
        {
            try
            {
                AddFlowHelper.ElementPlacementMode = AddFlowHelper.ElementType.Manifold;            
            }
            catch (Exception ex)
            {
                ExceptionHelper.Log(ex, "Aspen Fidelis Reliability", "ZALRONIXDocument::CreateNewManifoldCommand", false);
            }
        }
        private bool CanCreateManifoldCommand(object arg)
        {
            return BackStageHelper.IsFileOpen && AddFlowHelper.IsFlowScreenActive && AddFlowHelper.NotInReviewMode && !IsSimulationRunning && !IsWritingResults;
        }

        private ZALRONIXCommand<object> _CreatePipeCommand;
        public ICommand CreatePipeCommand
        {
            get { return _CreatePipeCommand ?? (_CreatePipeCommand = new ZALRONIXCommand<object>(CreateNewPipeCommand, CanCreateNewPipeCommand)); }
        }
        private void CreateNewPipeCommand(object arg)
        {
            try
            {
                // Entering pipe mode also resets any half-made quick connection on the flow
                // diagram.
                AddFlowHelper.ElementPlacementMode = AddFlowHelper.ElementType.Pipe;
                FlowDiagramHelper.ResetPipeQuickConnection();
            }
            catch (Exception ex)
            {
                ExceptionHelper.Log(ex, "Aspen Fidelis Reliability", "ZALRONIXDocument::CreateNewPipeCommand", false);
            }
        }
        /// <summary>
        /// Needs the same gates as the other flow tools plus at least one unit or tank to connect.
        /// A database exception during the check returns false instead of propagating out of a
        /// can-execute query.
        /// </summary>
        private bool CanCreateNewPipeCommand(object arg)
        {
            if (BackStageHelper.IsFileOpen && AddFlowHelper.IsFlowScreenActive && AddFlowHelper.NotInReviewMode && !IsSimulationRunning && !IsWritingResults)
            {
                try
                {
                    if (DatabaseHelper.GetUnits().Any() || DatabaseHelper.GetTanks().Any())
                    {
                        return true;
                    }
                }
                catch
                {
                    return false;
                }
            }
            return false;
           
        }

        private ZALRONIXCommand<object> _CreateEventCommand;
        public ICommand CreateEventCommand
        {
            get { return _CreateEventCommand ?? (_CreateEventCommand = new ZALRONIXCommand<object>(CreateNewEventCommand, CanCreateEventCommand)); }
        }
        private void CreateNewEventCommand(object arg)
        {
            try
            {
                AddFlowHelper.ElementPlacementMode = AddFlowHelper.ElementType.Event;
            }
            catch (Exception ex)
            {
                ExceptionHelper.Log(ex, "Aspen Fidelis Reliability", "ZALRONIXDocument::CreateNewEventCommand", false);
            }
        }
        /// <summary>
        /// Raises IsEventDropdownEnabled on every query so the bound dropdown re-reads the same
        /// condition as this command.
        /// </summary>
        private bool CanCreateEventCommand(object arg)
        {
            OnPropertyChanged("IsEventDropdownEnabled");
            return IsEventDropdownEnabled;
        }
        public bool IsEventDropdownEnabled
        {
            get
            {
                // Event placement belongs to the unit screen, not the flow screen.
                return BackStageHelper.IsFileOpen && AddFlowHelper.IsUnitScreenActive && AddFlowHelper.NotInReviewMode && !IsSimulationRunning && !IsWritingResults;
            }
        }
        public ObservableCollection<string> GetEvents()
        {
            // Lists components of case 0 as "ComponentID - Tag", the format UpdateCurrentEvent
            // parses back.
            return new ObservableCollection<string>(DatabaseHelper.CurrentCaseObject.datComponents.Where(c => c.CaseNumber == 0).Select(x => string.Format("{0} - {1}", x.ComponentID, x.Tag)));
        }
        public void UpdateCurrentEvent(string CurrentEvent = "")
        {
            // An empty string clears the current event.
            if (CurrentEvent == "")
            {
                UnitElementsHelper.CurrentEvent = null;
                return;
            }
            // Takes the text before the first '-' and trims it: "12 - Feed pump" gives 12, and a
            // tag containing '-' does no harm. Text that is not numeric makes long.Parse throw.
            string strID = CurrentEvent.Split('-').GetValue(0).ToString().Trim();
            long id = long.Parse(strID);
            var eventSelected = DatabaseHelper.GetComponentByID(id);
            UnitElementsHelper.CurrentEvent = eventSelected;
        }

        private ZALRONIXCommand<object> _RateMultiplierNodeCommand;
        public ICommand RateMultiplierNodeCommand
        {
            get { return _RateMultiplierNodeCommand ?? (_RateMultiplierNodeCommand = new ZALRONIXCommand<object>(ExecuteRateMultiplierNodeCommand, CanExecuteRateMultiplierNodeCommand)); }
        }
        private void ExecuteRateMultiplierNodeCommand(object arg)
        {
            try
            {
                AddFlowHelper.ElementPlacementMode = AddFlowHelper.ElementType.RateMultiplier;
            }
            catch (Exception ex)
            {
                ExceptionHelper.Log(ex, "Aspen Fidelis Reliability", "ZALRONIXDocument::ExecuteRateMultiplierNodeCommand", false);
            }
        }
        private bool CanExecuteRateMultiplierNodeCommand(object arg)
        {
            // Like the event tool, rate-multiplier placement is allowed only on the unit screen.
            return BackStageHelper.IsFileOpen && AddFlowHelper.IsUnitScreenActive && AddFlowHelper.NotInReviewMode && !IsSimulationRunning && !IsWritingResults;
        }

        private ZALRONIXCommand<object> _CreateLinkCommand;
        public ICommand CreateLinkCommand
        {
            get { return _CreateLinkCommand ?? (_CreateLinkCommand = new ZALRONIXCommand<object>(CreateNewLinkCommand, CanCreateNewLinkCommand)); }
        }
        private void CreateNewLinkCommand(object arg)
        {
            try
            {
                // Entering link mode resets any half-made quick connection on the unit diagram.
                AddFlowHelper.ElementPlacementMode = AddFlowHelper.ElementType.Link;
                UnitElementsHelper.ResetLinkQuickConnection();
            }
            catch (Exception ex)
            {
                ExceptionHelper.Log(ex, "Aspen Fidelis Reliability", "ZALRONIXDocument::CreateNewLinkCommand", false);
            }
        }
        private bool CanCreateNewLinkCommand(object arg)
        {
            return BackStageHelper.IsFileOpen && AddFlowHelper.IsUnitScreenActive && AddFlowHelper.NotInReviewMode && !IsSimulationRunning && !IsWritingResults;
        }

        private ZALRONIXCommand<object> _SetSimulationObjectivesCommand;
        public ICommand SetSimulationObjectivesCommand
        {
            get { return _SetSimulationObjectivesCommand ?? (_SetSimulationObjectivesCommand = new ZALRONIXCommand<object>(ExecuteSetSimulationObjectivesCommand, CanExecuteSetSimulationObjectivesCommand)); }
        }
        private void ExecuteSetSimulationObjectivesCommand(object arg)
        {
            try
            {
                // Opens, or brings forward, the single floating window of type SimulationControl.
                _unityContainer.Resolve<IEventAggregator>().GetEvent<ShowScreenEvent>().Publish(new ShowScreenEventArgs() { ReuseExisting = ShowScreenReuseOptions.ReuseExisting, InitialLocation = ScreenLocation.Floating, ScreenFactoryKey = ZALRONIXScreenFactoryKeys.ZALRONIXWindowScreenFactory, ScreenSubject = new ZALRONIXWindowScreenSubject() { WindowType = ZALRONIXWindowType.SimulationControl } });             
            }
            catch (Exception ex)
            {
                ExceptionHelper.Log(ex, "Aspen Fidelis Reliability", "ZALRONIXDocument::ExecuteSetSimulationObjectivesCommand", false);
            }
        }
        private bool CanExecuteSetSimulationObjectivesCommand(object arg)
        {
            // Shared gate for most simulation-tab tools: open file, Simulation navigator group, no
            // run or results writing, and review mode off.
            return BackStageHelper.IsFileOpen && InSimulationEnvironment() && !IsSimulationRunning && !IsWritingResults && AddFlowHelper.NotInReviewMode;
        }

        private ZALRONIXCommand<object> _WriteKeyRoutinesCommand;
        public ICommand WriteKeyRoutinesCommand
        {
            get { return _WriteKeyRoutinesCommand ?? (_WriteKeyRoutinesCommand = new ZALRONIXCommand<object>(ExecuteWriteKeyRoutinesCommand, CanExecuteWriteKeyRoutinesCommand)); }
        }

        private void ExecuteWriteKeyRoutinesCommand(object arg)
        {
            try
            {
                // A null argument defaults the event name to "SimEvent"; any other argument must
                // be a string, or the cast throws and is logged.
                string eventName = string.Empty;

                if (arg == null)
                {
                    eventName = "SimEvent";
                }
                else
                {
                    eventName = (string)arg;
                }

                // Pending database changes are saved before the runner is replaced and the project
                // is loaded.
                DatabaseHelper.SaveChanges(false);

                // A fresh TitanCEApp replaces the global one set in the constructor, so later
                // users of Globals.TitanCeApp see this instance.
                TitanCEApp titanCeApp = new TitanCEApp();
                Globals.TitanCeApp = titanCeApp;

                // Order matters: the project is created if needed, any open project is closed, the
                // IDE is shown, and only then is the project loaded with the event name.
                CreateProject(titanCeApp);
                titanCeApp.NewRunner.CloseProject();
                titanCeApp.NewRunner.ShowIde();
                LoadProject(titanCeApp, true, eventName);
            }
            catch (Exception ex)
            {
                ExceptionHelper.Log(ex, "Aspen Fidelis Reliability", "ZALRONIXDocument::ExecuteWriteKeyRoutinesCommand", false);
            }
        }

        private void CreateProject(TitanCEApp titanCeApp)
        {
            // The project type decides both the path and how CreateProject builds the project.
            bool isVSTA = DatabaseHelper.GetVSTAProjectType();
            string projectPath = DatabaseHelper.GetVstaPath(isVSTA);

            string targetEntryPoint = Path.Combine(Path.GetDirectoryName(projectPath), "TitanEvents");
            // The project is created only when no TitanEvents folder exists next to the project
            // path; an existing one is reused.
            if (!Directory.Exists(targetEntryPoint))
            {
                titanCeApp.NewRunner.CreateProject(projectPath, isVSTA);
            }
        }

        private void LoadProject(TitanCEApp titanCeApp, bool doLoad, string eventName)
        {
            bool isVSTA = DatabaseHelper.GetVSTAProjectType();
            // The user-constants path for the current case, chosen by project type, is what gets
            // loaded along with the event name.
            string constantsPath = DatabaseHelper.CurrentCaseObject.GetUserConstants(isVSTA);
            titanCeApp.NewRunner.LoadProject(constantsPath, eventName, isVSTA);
        }

        /// <summary>
        /// Same sequence as ExecuteWriteKeyRoutinesCommand with a fixed "SimEvent" event name, but
        /// CreateProject is not called.
        /// </summary>
        public void OpenVSTAIDE()
        {
            try
            {
                bool isVSTA = DatabaseHelper.GetVSTAProjectType();
                DatabaseHelper.SaveChanges(false);

                TitanCEApp titanCeApp = new TitanCEApp();
                Globals.TitanCeApp = titanCeApp;

                titanCeApp.NewRunner.CloseProject();
                titanCeApp.NewRunner.ShowIde();
                LoadProject(titanCeApp, isVSTA, "SimEvent");
            }
            catch (Exception ex)
            {
                ExceptionHelper.Log(ex, "Aspen Fidelis Reliability", "ZALRONIXDocument::OpenVSTAIDE", false);
            }
        }

        private bool CanExecuteWriteKeyRoutinesCommand(object arg)
        {
            return BackStageHelper.IsFileOpen && InSimulationEnvironment() && !IsSimulationRunning && !IsWritingResults && AddFlowHelper.NotInReviewMode;
        }

        private ZALRONIXCommand<object> _OverrideCapacitiesCommand;
        public ICommand OverrideCapacitiesCommand
        {
            get { return _OverrideCapacitiesCommand ?? (_OverrideCapacitiesCommand = new ZALRONIXCommand<object>(ExecuteOverrideCapacitiesCommand, CanExecuteOverrideCapacitiesCommand)); }
        }
        private void ExecuteOverrideCapacitiesCommand(object arg)
        {
            try
            {
                // Opens, or reuses, the floating UnitCapacity window.
                _unityContainer.Resolve<IEventAggregator>().GetEvent<ShowScreenEvent>().Publish(new ShowScreenEventArgs() { ReuseExisting = ShowScreenReuseOptions.ReuseExisting, InitialLocation = ScreenLocation.Floating, ScreenFactoryKey = ZALRONIXScreenFactoryKeys.ZALRONIXWindowScreenFactory, ScreenSubject = new ZALRONIXWindowScreenSubject() { WindowType = ZALRONIXWindowType.UnitCapacity } });
            }
            catch (Exception ex)
            {
                ExceptionHelper.Log(ex, "Aspen Fidelis Reliability", "ZALRONIXDocument::ExecuteOverrideCapacitiesCommand", false);
            }
        }
        private bool CanExecuteOverrideCapacitiesCommand(object arg)
        {
            return BackStageHelper.IsFileOpen && InSimulationEnvironment() && !IsSimulationRunning && !IsWritingResults && AddFlowHelper.NotInReviewMode;
        }

        private ZALRONIXCommand<object> _ValidateCommand;
        public ICommand ValidateCommand
        {
            get { return _ValidateCommand ?? (_ValidateCommand = new ZALRONIXCommand<object>(ExecuteValidateCommand, CanExecuteValidateCommand)); }
        }
        private void ExecuteValidateCommand(object arg)
        {
            try
            {
                // VALIDATION_FLAG stays true while validation runs and is cleared on the normal
                // path at the end.
                AddFlowHelper.VALIDATION_FLAG = true;
                // DoesEntityExist fills DatabaseHelper.MissingEntities, which is read after the
                // save.
                DatabaseHelper.DoesEntityExist();
                DatabaseHelper.SaveChanges(false);
                //Highlight Quick Connected Nodes before Cancelling validation..
                FlowDiagramHelper.HighlightNode(FlowDiagramHelper.QuickSource, true);
                // Any pending quick-connection source on both diagrams is highlighted, then
                // cleared.
                FlowDiagramHelper.QuickSource = null;

                UnitElementsHelper.HighlightNode(UnitElementsHelper.QuickSource, true);
                UnitElementsHelper.QuickSource = null;

                if (DatabaseHelper.MissingEntities.Count != 0)
                {
                    // Joins the names with " , " and pads with spaces: ["P1","T2"] gives " P1 , T2
                    // ".
                    string MissingEntityString = DatabaseHelper.MissingEntities.Aggregate((i, j) => i + " , " + j);
                    MissingEntityString = " " + MissingEntityString + " ";
                    MessageBox.Show("Following entities are present in the objective stack but not in simulation environment :" + MissingEntityString + "\nObjective functions containing this entity will be disabled for the run!", "Missing Entities", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    // Rows for missing entities are disabled in the open SimulationControl screen.
                    // With no such screen, DisableRows is called on a new window instance that is
                    // neither shown nor kept here.
                    var SimWindow = _unityContainer.Resolve<IShellMainWindow>().FindScreen(x => x.ScreenSubject is ZALRONIXWindowScreenSubject && ((ZALRONIXWindowScreenSubject)x.ScreenSubject).WindowType == ZALRONIXWindowType.SimulationControl);
                    if (SimWindow == null)
                    {
                        ZALRONIXSimulationControlWindow dialog = new ZALRONIXSimulationControlWindow();
                        dialog.DisableRows(DatabaseHelper.MissingEntities);
                    }
                    else
                    {
                        (SimWindow.Content as ZALRONIXSimulationControlWindow).DisableRows(DatabaseHelper.MissingEntities);
                    }
                }
                
                // Validation leaves any placement tool and returns to Arrow mode.
                if (AddFlowHelper.ElementPlacementMode != AddFlowHelper.ElementType.Arrow)
                {
                    AddFlowHelper.ElementPlacementMode = AddFlowHelper.ElementType.Arrow;
                }
                // UpdateValidation is called with null after the save and clean-up above.
                AddFlowValidationHelper.UpdateValidation(null);
                AddFlowHelper.VALIDATION_FLAG = false;
            }
            catch (Exception ex)
            {
                ExceptionHelper.Log(ex, "Aspen Fidelis Reliability", "ZALRONIXDocument::ExecuteValidateCommand", false);
            }
        }
        private bool CanExecuteValidateCommand(object arg)
        {
            return BackStageHelper.IsFileOpen && InSimulationEnvironment() && !IsSimulationRunning && !IsWritingResults && AddFlowHelper.NotInReviewMode;
        }

        private ZALRONIXCommand<object> _ClearValidationCommand;
        public ICommand ClearValidationCommand
        {
            get { return _ClearValidationCommand ?? (_ClearValidationCommand = new ZALRONIXCommand<object>(ExecuteClearValidationCommand, CanExecuteClearValidationCommand)); }
        }
        private void ExecuteClearValidationCommand(object arg)
        {
            try
            {
                AddFlowValidationHelper.ClearValidation();
            }
            catch (Exception ex)
            {
                ExceptionHelper.Log(ex, "Aspen Fidelis Reliability", "ZALRONIXDocument::ExecuteClearValidationCommand", false);
            }
        }
        private bool CanExecuteClearValidationCommand(object arg)
        {
            return BackStageHelper.IsFileOpen && InSimulationEnvironment() && !IsSimulationRunning && !IsWritingResults && AddFlowHelper.NotInReviewMode;
        }

        private ZALRONIXCommand<object> _ChangeEventStatusCommand;
        public ICommand ChangeEventStatusCommand
        {
            get { return _ChangeEventStatusCommand ?? (_ChangeEventStatusCommand = new ZALRONIXCommand<object>(ExecuteChangeEventStatusCommand, CanExecuteChangeEventStatusCommand)); }
        }
        private bool _isChangeEventStatusToggled = false;
        /// <summary>
        /// A false argument enters ChangeEventStatus mode and true returns to Arrow. An argument
        /// that is not a bool throws InvalidCastException, which is logged.
        /// </summary>
        private void ExecuteChangeEventStatusCommand(object arg)
        {
            try
            {
                var toggleResult = (bool)arg;
                if (!toggleResult)
                {
                    AddFlowHelper.ElementPlacementMode = AddFlowHelper.ElementType.ChangeEventStatus;
                }
                else
                {
                    AddFlowHelper.ElementPlacementMode = AddFlowHelper.ElementType.Arrow;
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.Log(ex, "Aspen Fidelis Reliability", "ZALRONIXDocument::ExecuteChangeEventStatusCommand", false);
            }
        }
        private bool CanExecuteChangeEventStatusCommand(object arg)
        {
            // Raising IsChangeEventStatusToggled on each query keeps the toggle in step with
            // ElementPlacementMode. The gate also needs a unit screen that has at least one event.
            OnPropertyChanged("IsChangeEventStatusToggled");
            return BackStageHelper.IsFileOpen && InSimulationEnvironment() && !IsSimulationRunning && !IsWritingResults && AddFlowHelper.NotInReviewMode && AddFlowHelper.IsUnitScreenActiveAndHasAnyEvent;
        }
        public bool IsChangeEventStatusToggled
        {
            get
            {
                // The getter recomputes from ElementPlacementMode, so a value written through the
                // setter only lasts until the next read.
                _isChangeEventStatusToggled = AddFlowHelper.ElementPlacementMode == AddFlowHelper.ElementType.ChangeEventStatus;
                return _isChangeEventStatusToggled;
            }
            set
            {
                _isChangeEventStatusToggled = value;
                OnPropertyChanged("IsChangeEventStatusToggled");
            }
        }

        private ZALRONIXCommand<object> _ViewActiveStatusCommand;
        public ICommand ViewActiveStatusCommand
        {
            get { return _ViewActiveStatusCommand ?? (_ViewActiveStatusCommand = new ZALRONIXCommand<object>(ExecuteViewActiveStatusCommand, CanExecuteViewActiveStatusCommand)); }
        }
        private void ExecuteViewActiveStatusCommand(object arg)
        {
            try
            {
                // BeginInvoke defers the screen opening until after this handler returns, so
                // exceptions inside the deferred action are not caught by this try block.
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                new Action(() =>
                {
                    _unityContainer.Resolve<IEventAggregator>().GetEvent<ShowScreenEvent>().Publish(new ShowScreenEventArgs() { ReuseExisting = ShowScreenReuseOptions.ReuseExisting, InitialLocation = ScreenLocation.Floating, ScreenFactoryKey = ZALRONIXScreenFactoryKeys.ZALRONIXWindowScreenFactory, ScreenSubject = new ZALRONIXWindowScreenSubject() { WindowType = ZALRONIXWindowType.UnitActive } });
                })); 
            }
            catch (Exception ex)
            {
                ExceptionHelper.Log(ex, "Aspen Fidelis Reliability", "ZALRONIXDocument::ExecuteViewActiveStatusCommand", false);
            }
        }
        private bool CanExecuteViewActiveStatusCommand(object arg)
        {
            return BackStageHelper.IsFileOpen && InSimulationEnvironment() && !IsSimulationRunning && !IsWritingResults && AddFlowHelper.NotInReviewMode;
        }

        private ZALRONIXCommand<object> _SetRunParametersCommand;
        public ICommand SetRunParametersCommand
        {
            get { return _SetRunParametersCommand ?? (_SetRunParametersCommand = new ZALRONIXCommand<object>(ExecuteSetRunParametersCommand, CanExecuteSetRunParametersCommand)); }
        }
        private void ExecuteSetRunParametersCommand(object arg)
        {
            try
            {
                // The run-parameters window is fixed-size. Its gate below leaves out the running
                // checks, so it stays available during a run.
                _unityContainer.Resolve<IEventAggregator>().GetEvent<ShowScreenEvent>().Publish(new ShowScreenEventArgs() { ScreenFactoryKey = ZALRONIXWindowScreen.FactoryKey, ScreenSubject = new ZALRONIXWindowScreenSubject { WindowType = ZALRONIXWindowType.RunParameters, ResizeMode = ResizeMode.NoResize }, InitialLocation = ScreenLocation.Floating, ReuseExisting = ShowScreenReuseOptions.ReuseExisting });
            }
            catch (Exception ex)
            {
                ExceptionHelper.Log(ex, "Aspen Fidelis Reliability", "ZALRONIXDocument::ExecuteSetRunParametersCommand", false);
            }
        }
        private bool CanExecuteSetRunParametersCommand(object arg)
        {
            return BackStageHelper.IsFileOpen && InSimulationEnvironment() && AddFlowHelper.NotInReviewMode;
        }

        private ZALRONIXCommand<object> _RunCommand;
        public ICommand RunCommand
        {
            get { return _RunCommand ?? (_RunCommand = new ZALRONIXCommand<object>(ExecuteRunCommand, CanExecuteRunCommand)); }
        }

        /// <summary>
        /// Checks the case, counts usable processors, clips them to the licensed tier, and starts
        /// the run only if every check passed. A failed required value or license is not reported
        /// here; the method just returns.
        /// </summary>
        private void ExecuteRunCommand(object arg)
        {
            try
            {
                // The reset flag is cleared at the start of each run; ExecuteResetCommand sets it
                // while a run is active.
                DatabaseHelper.RESET_SIMULATION = false;
                DatabaseHelper.DoesEntityExist();
                // Missing entities only warn and disable rows, as in validation; the run still
                // goes ahead.
                if (DatabaseHelper.MissingEntities.Count != 0)
                {
                    string MissingEntityString = DatabaseHelper.MissingEntities.Aggregate((i, j) => i + " , " + j);
                    MissingEntityString = " " + MissingEntityString + " ";
                    MessageBox.Show("Following entities are present in the objective stack but not in simulation environment :" + MissingEntityString + "\nObjective functions containing this entity will be disabled for the run!", "Missing Entities", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    var SimWindow = _unityContainer.Resolve<IShellMainWindow>().FindScreen(x => x.ScreenSubject is ZALRONIXWindowScreenSubject && ((ZALRONIXWindowScreenSubject)x.ScreenSubject).WindowType == ZALRONIXWindowType.SimulationControl);
                    if (SimWindow == null)
                    {
                        ZALRONIXSimulationControlWindow dialog = new ZALRONIXSimulationControlWindow();
                        dialog.DisableRows(DatabaseHelper.MissingEntities);
                    }
                    else
                    {
                        (SimWindow.Content as ZALRONIXSimulationControlWindow).DisableRows(DatabaseHelper.MissingEntities);
                    }
                }
                // A case with no units shows a message and stops before any license is checked.
                if (!DatabaseHelper.CurrentCaseObject.datUnits.Any())
                {
                    MessageBox.Show("At least one unit must exist in order to run.", "Unable to Run", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
                decimal numberOfLifeCycles = 1;
                bool gonogo = true;
                bool ProcesorTierInUse = false;
                int ProcessorPeak = 0;

                // gonogo turns false if R1, MissionTime, Timeslices or LifeCycles has no value.
                // The license checks below still run, but the run is not started.
                if (!DatabaseHelper.CurrentCaseObject.datSystem.R1.HasValue)
                {
                    gonogo = false;
                }
                if (!DatabaseHelper.CurrentCaseObject.datSystem.MissionTime.HasValue)
                {
                    gonogo = false;
                }
                if (!DatabaseHelper.CurrentCaseObject.datSystem.Timeslices.HasValue)
                {
                    gonogo = false;
                }
                if (!DatabaseHelper.CurrentCaseObject.datSystem.LifeCycles.HasValue)
                {
                    gonogo = false;
                }
                else
                {
                    numberOfLifeCycles = DatabaseHelper.CurrentCaseObject.datSystem.LifeCycles ?? 1;
                }

                NumberOfProcessors = ModGeneral.GetNumberOfProcessors(true);
                
                if (NumberOfProcessors > MAX_NUMBER_OF_PROCCESORS_ALLOWED)
                {
                    NumberOfProcessors = MAX_NUMBER_OF_PROCCESORS_ALLOWED;
                }

                // The runner count never exceeds the life-cycle count; for example, 16 processors
                // and 6 life cycles give 6. The decimal is converted through its text form, so it
                // must be a whole number.
                if (NumberOfProcessors > numberOfLifeCycles)
                {
                    NumberOfProcessors = int.Parse(numberOfLifeCycles.ToString());
                }

                // Peak by tier: up to 4 processors needs the base license for a peak of 4; 5–8
                // needs tier 1 for 8; 9–24 needs tiers 1 and 2 for 24; above 24 needs tiers 1–3
                // for 108. A missing tier stops the peak at the previous value.
                if (NumberOfProcessors <= 4)
                {                   
                    if (LicenseHelper.ValidateLicense())
                    {
                        ProcesorTierInUse = true;
                        ProcessorPeak = 4;
                    }
                    else
                    {
                        ProcessorPeak = 0;
                        gonogo = false;
                    }
                }
                else if (NumberOfProcessors > 4 && NumberOfProcessors <= 8)
                {                   
                    if (LicenseHelper.ValidateLicense())
                    {                        
                        ProcessorPeak = 4;
                        ProcesorTierInUse = LicenseHelper.ValidateTierLicense(1);
                        if (ProcesorTierInUse)
                        {                            
                            ProcessorPeak = 8;
                        }
                        else
                        {
                            ProcessorPeak = 4;
                        }
                    }
                    else
                    {
                        // Without the base license, the tier checks in this branch still run, but
                        // the peak stays 0 and gonogo is false, so no run starts.
                        ProcesorTierInUse = LicenseHelper.ValidateTierLicense(1);
                        ProcessorPeak = 0;
                        gonogo = false;
                    }
                }
                else if (NumberOfProcessors > 8 && NumberOfProcessors <= 24)
                {                   
                    if (LicenseHelper.ValidateLicense())

                    {
                        ProcessorPeak = 4;
                        ProcesorTierInUse = LicenseHelper.ValidateTierLicense(1);
                        if (ProcesorTierInUse)
                        {
                            ProcessorPeak = 8;
                            ProcesorTierInUse = LicenseHelper.ValidateTierLicense(2);
                            if (ProcesorTierInUse)
                            {
                                ProcessorPeak = 24;
                            }
                            else
                            {
                                ProcessorPeak = 8;
                            }
                        }
                        else
                        {
                            // Base license without tier 1: the peak stays 4, and tier 2's result
                            // is not used for the peak.
                            ProcesorTierInUse = LicenseHelper.ValidateTierLicense(2);
                            ProcessorPeak = 4;
                          
                        }
                    }
                    else
                    {
                        ProcesorTierInUse = LicenseHelper.ValidateTierLicense(2);
                        ProcesorTierInUse = LicenseHelper.ValidateTierLicense(1);
                        ProcessorPeak = 0;
                        gonogo = false;
                    }
                }
                else if (NumberOfProcessors > 24)
                {
                    if (NumberOfProcessors > MAX_NUMBER_OF_PROCCESORS_ALLOWED)
                    {
                        NumberOfProcessors = MAX_NUMBER_OF_PROCCESORS_ALLOWED;
                    }
                    
                    if (LicenseHelper.ValidateLicense())
                    {
                        ProcessorPeak = 4;
                        ProcesorTierInUse = LicenseHelper.ValidateTierLicense(1);
                        if (ProcesorTierInUse)
                        {
                            ProcessorPeak = 8;
                            ProcesorTierInUse = LicenseHelper.ValidateTierLicense(2);
                            if (ProcesorTierInUse)
                            {
                                ProcessorPeak = 24;
                                ProcesorTierInUse = LicenseHelper.ValidateTierLicense(3);
                                if (ProcesorTierInUse)
                                {
                                    ProcessorPeak = 108;
                                }
                                else
                                {
                                    ProcessorPeak = 24;
                                }
                            }
                            else
                            {
                                ProcesorTierInUse = LicenseHelper.ValidateTierLicense(3);
                                ProcessorPeak = 8;
                            }
                        }
                        else
                        {
                            ProcesorTierInUse = LicenseHelper.ValidateTierLicense(2);
                            ProcesorTierInUse = LicenseHelper.ValidateTierLicense(3);
                            ProcessorPeak = 4;
                        }
                    }
                    else
                    {
                        // Without the base license, all three tier checks run, the peak stays 0
                        // and the run is cancelled.
                        ProcesorTierInUse = LicenseHelper.ValidateTierLicense(3);
                        ProcesorTierInUse = LicenseHelper.ValidateTierLicense(2);
                        ProcesorTierInUse = LicenseHelper.ValidateTierLicense(1);
                        ProcessorPeak = 0;
                        gonogo = false;
                    }
                }

                if (gonogo)
                {
                    if (NumberOfProcessors > ProcessorPeak)
                    {
                        // Clips to the licensed peak: 12 processors with base and tier 1 but no
                        // tier 2 give a peak of 8, so 8 runners; 150 processors with every tier
                        // give 108.
                        NumberOfProcessors = ProcessorPeak;
                    }
                    // The life-cycle range comes from R3 and R4, each defaulting to 1. R1 has
                    // already been checked above, so the DateTime.Now fallback is not used when
                    // gonogo is true.
                    LCStart = DatabaseHelper.CurrentCaseObject.datSystem.R3 ?? 1;
                    LCEnd = DatabaseHelper.CurrentCaseObject.datSystem.R4 ?? 1;
                    StartDate = DatabaseHelper.CurrentCaseObject.datSystem.R1 ?? DateTime.Now;
                    StartSimulationRun(StartDate, LCStart, LCEnd, NumberOfProcessors);                
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.Log(ex, "Aspen Fidelis Reliability", "ZALRONIXDocument::ExecuteRunCommand", false);
            }
        }
        private bool CanExecuteRunCommand(object arg)
        {
            // No run while a file is closed, a run is active or results are being written.
            if (!BackStageHelper.IsFileOpen || IsSimulationRunning || IsWritingResults)
                return false;

            if (DatabaseHelper.CurrentCaseObject != null)
            {
                // As a side effect of the query, a case with no units sets the "Not Ready to Run"
                // hazard status.
                if (!DatabaseHelper.CurrentCaseObject.datUnits.Any())
                {
                    ModGeneral.StatusMessageType = ModGeneral.StatusMessageTypeInfo.Hazard;
                    ModGeneral.UpdateStatusMessage("  Not Ready to Run  ");
                }

                //Check if units exist in sim environment.
                return InSimulationEnvironment() && AddFlowHelper.NotInReviewMode && DatabaseHelper.CurrentCaseObject.datUnits.Any() && AddFlowHelper.RUN_PARAMETERS_VALID;
            }
            return false;
        }

        /// <summary>
        /// Prepares the monitor and clears the temporary Results and Animation folders, then starts
        /// NumberOfProcessors runners over the inclusive range StartLC..EndLC. Earlier runners take
        /// Quotient life cycles, or one more while the Remainder lasts. For example, 1..10 over 3
        /// runners gives 1–4, 5–7 and 8–10.
        /// </summary>
        public void StartSimulationRun(DateTime? StartDate, int StartLC = 1, int EndLC = 1, int NumberOfProcessors = 1)
        {
            // The shared assembler is cleared before any runner starts, so nothing from the
            // previous run remains.
            Assembler.My_Assembler.Clear();
            // first Total up the number of Life Cycles,
            // this value will be used for per file STARTLC and ENDLC
            int TotalLifeCycles = EndLC - StartLC + 1;
            // how many life cycles for each runner
            int Quotient = TotalLifeCycles / NumberOfProcessors;
            // OverallInfo.Total gets the size of the range: 1..10 gives 10.
            OverallInfo.Total = TotalLifeCycles;
            // remainder will be spread out to the Runners late
            int Remainder = TotalLifeCycles % NumberOfProcessors;
            RunTime = DateTime.Now;
            string dbfilename = DatabaseHelper.FidPathShared;
            // res tracks the previous runner's EndPoint; res2 is the final end, which the last
            // runner always takes.
            int res = StartLC;
            int res2 = EndLC;
            RunnerItems = new ObservableCollection<RunnerItem>();

            // The monitor is opened or brought forward when allowed. The Content cast below needs
            // SimulationMonitorWindow, which only ExecuteSimulationMonitorCommand sets.
            if (CanExecuteSimulationMonitorCommand(null))
            {
                ExecuteSimulationMonitorCommand(null);
            }
            ZALRONIXSimulationMonitorWindow monitorWindow = SimulationMonitorWindow.Content as ZALRONIXSimulationMonitorWindow;
            // The monitor is reset for the new run: fresh runner list, stop and reset flags
            // cleared, progress bars at 0, first-data flag set, processor dock shown, chart
            // cleared.
            monitorWindow.xamlRunnerProgressList.ItemsSource = RunnerItems;
            monitorWindow.STOP_SIMULATION = false; // reset the stop simulation flag, in case the Monitor window is shown it can be reset
            monitorWindow.RESET_SIMULATION = false;
            monitorWindow.xamlOverallProgress.Value = 0.0;
            monitorWindow.xamlResultsProgress.Value = 0.0;
            monitorWindow.FIRST_DATA = true;
            monitorWindow.ProcessorDock.Visibility = Visibility.Visible;
            monitorWindow.ClearChart();

            // The folder names are appended without a separator, so DBLocalTempDir must already
            // end with one. An existing Results folder is deleted recursively, so earlier files
            // there are lost.
            if (!Directory.Exists(DatabaseHelper.DBLocalTempDir + @"Results"))
            {
                Directory.CreateDirectory(DatabaseHelper.DBLocalTempDir + @"Results");
            }
            else
            {
                Directory.Delete(DatabaseHelper.DBLocalTempDir + @"Results", true);
                Directory.CreateDirectory(DatabaseHelper.DBLocalTempDir + @"Results");
            }           

            // The Animation folder is recreated empty the same way.
            if (!Directory.Exists(DatabaseHelper.DBLocalTempDir + @"Animation"))
            {
                Directory.CreateDirectory(DatabaseHelper.DBLocalTempDir + @"Animation");
            }
            else
            {
                Directory.Delete(DatabaseHelper.DBLocalTempDir + @"Animation", true);
                Directory.CreateDirectory(DatabaseHelper.DBLocalTempDir + @"Animation");
            }

            bool isVSTA = DatabaseHelper.GetVSTAProjectType();
            // The constants path is computed once and shared by every runner.
            String vstaConstantsPath = DatabaseHelper.CurrentCaseObject.GetUserConstants(isVSTA);

            for (int iCountLoop = 1; iCountLoop <= NumberOfProcessors; iCountLoop++)
            {
                int StartPoint;
                int EndPoint;
                // The first runner starts at StartLC; each later one starts one past the previous
                // EndPoint, so the slices neither overlap nor leave gaps.
                if (iCountLoop == 1)
                {
                    StartPoint = res;
                }
                else
                {
                    StartPoint = res + 1;
                }

                // The last runner ends at EndLC and absorbs whatever is left.
                if (iCountLoop == NumberOfProcessors)
                {
                    EndPoint = res2;
                }
                else
                {
                    // Once Remainder is used up, a slice is exactly Quotient long; before that it
                    // is Quotient + 1, and Remainder drops by one each time. For 10 over 3: Q=3,
                    // R=1, so runner 1 gets 4 and runner 2 gets 3.
                    if (Remainder <= 0)
                    {
                        EndPoint = StartPoint + (Quotient - 1);
                    }
                    else
                    {
                        EndPoint = StartPoint + Quotient;
                        Remainder--;
                    }
                }
                res = EndPoint;
                // Each RunnerItem is labelled with its 1-based runner number at 0 percent, and
                // each RunnerInfo is started before the next one is built.
                RunnerItems.Add(new RunnerItem(iCountLoop.ToString(), 0));
                RunnerInfo runner = new RunnerInfo(iCountLoop, dbfilename, vstaConstantsPath, StartPoint, EndPoint, RunnerItems, ref monitorWindow);
                runner.StartRunner();
            }
            // The running flag is set only after all runners have started, so the gated commands
            // turn off from this point.
            IsSimulationRunning = true;
            // Any active placement tool is cancelled for the run.
            AddFlowHelper.ElementPlacementMode = AddFlowHelper.ElementType.Arrow;
            ModGeneral.StatusMessageType = ModGeneral.StatusMessageTypeInfo.SimulationRunning;
            ModGeneral.UpdateStatusMessage("  Simulation Running...  ");
            _unityContainer.Resolve<IEventAggregator>().GetEvent<BelneLia.ZALRONIX.Infrastructure.Events.MessagePanelEvent>().Publish(new BelneLia.ZALRONIX.Infrastructure.Events.MessagePanelEventArgs() { MessageToAdd = "Simulation Run Started: " + DateTime.Now.ToString("G") });
        }

        private ZALRONIXCommand<object> _StopCommand;
        public ICommand StopCommand
        {
            get { return _StopCommand ?? (_StopCommand = new ZALRONIXCommand<object>(ExecuteStopCommand, CanExecuteStopCommand)); }
        }
        private void ExecuteStopCommand(object arg)
        {
            try
            {
                // Yes sets STOP_SIMULATION on the monitor window and No clears it. Stopping
                // depends on the code that reads that flag.
                MessageBoxResult result = MessageBox.Show("Are you sure you would like to stop the simulation?" + Environment.NewLine + "All results will be preserved.", "Simulation", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result == MessageBoxResult.Yes)
                {
                    if (SimulationMonitorWindow != null)
                    {
                        (SimulationMonitorWindow.Content as ZALRONIXSimulationMonitorWindow).STOP_SIMULATION = true;
                    }
                }
                else
                {
                    if (SimulationMonitorWindow != null)
                    {
                        (SimulationMonitorWindow.Content as ZALRONIXSimulationMonitorWindow).STOP_SIMULATION = false;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.Log(ex, "Aspen Fidelis Reliability", "ZALRONIXDocument::ExecuteStopCommand", false);
            }
        }
        private bool CanExecuteStopCommand(object arg)
        {
            return BackStageHelper.IsFileOpen && InSimulationEnvironment() && IsSimulationRunning;
        }

        private ZALRONIXCommand<object> _ResetCommand;
        public ICommand ResetCommand
        {
            get { return _ResetCommand ?? (_ResetCommand = new ZALRONIXCommand<object>(ExecuteResetCommand, CanExecuteResetCommand)); }
        }
        private void ExecuteResetCommand(object arg)
        {
            try
            {
                MessageBoxResult result = MessageBox.Show("Are you sure you would like to reset the simulation?" + Environment.NewLine + "All results will be deleted.", "Simulation", MessageBoxButton.YesNo, MessageBoxImage.Question);
                // Yes sets DatabaseHelper.RESET_SIMULATION and No clears it. Nothing else is done
                // here; ExecuteRunCommand clears the flag again at the next start.
                if (result == MessageBoxResult.Yes)
                {
                    DatabaseHelper.RESET_SIMULATION = true;
                }
                else
                {
                    DatabaseHelper.RESET_SIMULATION = false;
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.Log(ex, "Aspen Fidelis Reliability", "ZALRONIXDocument::ExecuteResetCommand", false);
            }
        }
        private bool CanExecuteResetCommand(object arg)
        {
            return BackStageHelper.IsFileOpen && InSimulationEnvironment() && IsSimulationRunning;
        }

        public void UpdateProgress(RunnerItem Runner, int Progress)
        {
            if (SimulationMonitorWindow != null)
            {
                // IndexOf finds the runner in RunnerItems; an item not in the list gives -1, and
                // the indexer then throws. Items.Refresh makes the list redraw the new percentage.
                RunnerItems[RunnerItems.IndexOf(Runner)].RunnerPercent = Progress;
                (SimulationMonitorWindow.Content as ZALRONIXSimulationMonitorWindow).xamlRunnerProgressList.Items.Refresh();
            }

        }

        private ZALRONIXCommand<object> _ReviewCommand;
        public ICommand ReviewCommand
        {
            get { return _ReviewCommand ?? (_ReviewCommand = new ZALRONIXCommand<object>(ExecuteReviewCommand, CanExecuteReviewCommand)); }
        }
        private bool _isReviewToggled = false;
        private void ExecuteReviewCommand(object arg)
        {
            try
            {
                // The argument must be a bool. It is stored as NotInReviewMode, and
                // IsReviewToggled is its negation, so false enters review mode and true leaves it.
                var toggleResult = (bool)arg;
                AddFlowHelper.NotInReviewMode = toggleResult;

                if (IsReviewToggled)
                {
                    //Check if results exist and aren't null. If no results then don't bother.
                    if (DatabaseHelper.GetTracerByCaseID().Any())
                    {
                        // Entering review first brings the flow diagram forward, then closes the
                        // other tool windows.
                        if (CanExecuteFlowDiagramCommand(null))
                        {
                            ExecuteFlowDiagramCommand(null);
                        }
                        //Close Screens
                        var model = _unityContainer.Resolve<IShellApplication>();
                        var window = model.ActiveWindow as IShellMainWindow;

                        if (window != null)
                        {
                            // Every ZALRONIXWindowScreenSubject screen is closed except Review and
                            // MessagePanel; screens of other subject types, such as the flow
                            // diagram, stay open.
                            var screens = window.SelectScreens(x => x.ScreenSubject is ZALRONIXWindowScreenSubject && ((ZALRONIXWindowScreenSubject)x.ScreenSubject).WindowType != ZALRONIXWindowType.Review && ((ZALRONIXWindowScreenSubject)x.ScreenSubject).WindowType != ZALRONIXWindowType.MessagePanel);
                            foreach (var item in screens)
                            {
                                window.CloseScreen(item);
                            }
                        }
                        // Lock images are shown on the flow diagram and on every unit diagram to
                        // mark the read-only state.
                        AddFlowHelper.FlowDiagram.LockImage.Visibility = Visibility.Visible;
                        foreach (UnitDiagramInfo unitDiagram in AddFlowHelper.UnitDiagram)
                        {
                            unitDiagram.UnitDiagramObject.LockImage.Visibility = Visibility.Visible;
                        }                      

                        // The Review window opens floating in the pane named "ReviewPane", reusing
                        // an existing one.
                        _unityContainer.Resolve<IEventAggregator>().GetEvent<ShowScreenEvent>().Publish(new ShowScreenEventArgs() { ReuseExisting = ShowScreenReuseOptions.ReuseExisting, InitialLocation = ScreenLocation.Floating, ScreenFactoryKey = ZALRONIXScreenFactoryKeys.ZALRONIXWindowScreenFactory, ScreenSubject = new ZALRONIXWindowScreenSubject() { WindowType = ZALRONIXWindowType.Review }, PaneName = "ReviewPane" });                                             
                    }                    
                }
                else
                {
                    //Close Screens.
                    var model = _unityContainer.Resolve<IShellApplication>();
                    // Leaving review closes only the Review screen; the lock images are not hidden
                    // here.
                    var window = model.ActiveWindow;

                    if (window != null)
                    {                       
                        var reviewScreen = window.FindScreen(x => { return x.ScreenSubject is ZALRONIXWindowScreenSubject && ((ZALRONIXWindowScreenSubject)x.ScreenSubject).WindowType == ZALRONIXWindowType.Review; });
                        if (reviewScreen != null)
                        {
                            window.CloseScreen(reviewScreen);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.Log(ex, "Aspen Fidelis Reliability", "ZALRONIXDocument::ExecuteReviewCommand", false);
            }
        }
        private bool CanExecuteReviewCommand(object arg)
        {
            // Raises IsReviewToggled on each query so the toggle follows NotInReviewMode. Review
            // needs stored tracer data for the case.
            OnPropertyChanged("IsReviewToggled");       
            return BackStageHelper.IsFileOpen && InSimulationEnvironment() && !IsSimulationRunning && !IsWritingResults && DatabaseHelper.GetTracerByCaseID().Any();
        } 
        public bool IsReviewToggled
        {
            get
            {
                _isReviewToggled = !AddFlowHelper.NotInReviewMode;
                return _isReviewToggled;
            }
            set
            {
                _isReviewToggled = value;
                OnPropertyChanged("IsReviewToggled");
            }
        }

        private ZALRONIXCommand<object> _UnitReportCommand;
        public ICommand UnitReportCommand
        {
            get { return _UnitReportCommand ?? (_UnitReportCommand = new ZALRONIXCommand<object>(ExecuteUnitReportCommand, CanExecuteUnitReportCommand)); }
        }
        private void ExecuteUnitReportCommand(object arg)
        {
            try
            {
                _unityContainer.Resolve<IEventAggregator>().GetEvent<ShowScreenEvent>().Publish(new ShowScreenEventArgs() { ReuseExisting = ShowScreenReuseOptions.ReuseExisting, InitialLocation = ScreenLocation.Floating, ScreenFactoryKey = ZALRONIXScreenFactoryKeys.ZALRONIXWindowScreenFactory, ScreenSubject = new ZALRONIXWindowScreenSubject() { WindowType = ZALRONIXWindowType.UnitReport } });		        
            }
            catch (Exception ex)
            {
                ExceptionHelper.Log(ex, "Aspen Fidelis Reliability", "ZALRONIXDocument::ExecuteUnitReportCommand", false);
            }
        }
        private bool CanExecuteUnitReportCommand(object arg)
        {
            // Unlike most commands, this gate does not check IsSimulationRunning, so the unit
            // report stays available during a run.
            if (!BackStageHelper.IsFileOpen || IsWritingResults || !InSimulationEnvironment())
            {
                return false;
            }
            return ((DatabaseHelper.CurrentCaseObject != null) && (DatabaseHelper.CurrentCaseObject.datUnits != null) && (DatabaseHelper.CurrentCaseObject.datUnits.Any()));
        }

        private ZALRONIXCommand<object> _UnitShutdownsSlowdownsCommand;
        public ICommand UnitShutdownsSlowdownsCommand
        {
            get { return _UnitShutdownsSlowdownsCommand ?? (_UnitShutdownsSlowdownsCommand = new ZALRONIXCommand<object>(ExecuteUnitShutdownsSlowdownsCommand, CanExecuteUnitShutdownsSlowdownsCommand)); }
        }
        private void ExecuteUnitShutdownsSlowdownsCommand(object arg)
        {
            try
            {
                _unityContainer.Resolve<IEventAggregator>().GetEvent<ShowScreenEvent>().Publish(new ShowScreenEventArgs() { ReuseExisting = ShowScreenReuseOptions.ReuseExisting, InitialLocation = ScreenLocation.Floating, ScreenFactoryKey = ZALRONIXScreenFactoryKeys.ZALRONIXWindowScreenFactory, ScreenSubject = new ZALRONIXWindowScreenSubject() { WindowType = ZALRONIXWindowType.UnitShutdownsSlowdowns } });
            }
            catch (Exception ex)
            {
                ExceptionHelper.Log(ex, "Aspen Fidelis Reliability", "ZALRONIXDocument::ExecuteUnitShutdownsSlowdownsCommand", false);
            }
        }
        private bool CanExecuteUnitShutdownsSlowdownsCommand(object arg)
        {
            // Needs a finished result set: at least one unit with output data (see
            // AreUnitResultsAvailable).
            return BackStageHelper.IsFileOpen && InSimulationEnvironment() && !IsSimulationRunning && !IsWritingResults && AreUnitResultsAvailable;
        }

        private ZALRONIXCommand<object> _FlowDiagramCommand;
        public ICommand FlowDiagramCommand
        {
            get { return _FlowDiagramCommand ?? (_FlowDiagramCommand = new ZALRONIXCommand<object>(ExecuteFlowDiagramCommand, CanExecuteFlowDiagramCommand)); }
        }
        private void ExecuteFlowDiagramCommand(object arg)
        {
            try
            {
                 // The flow diagram opens in the document area rather than floating, and an
                 // existing one is reused.
                 _unityContainer.Resolve<IEventAggregator>().GetEvent<ShowScreenEvent>().Publish(new ShowScreenEventArgs() { ScreenFactoryKey = ZALRONIXFlowScreen.FactoryKey, InitialLocation = ScreenLocation.Document, ReuseExisting = ShowScreenReuseOptions.ReuseExisting});
            }
            catch (Exception ex)
            {
                ExceptionHelper.Log(ex, "Aspen Fidelis Reliability", "ZALRONIXDocument::ExecuteFlowDiagramCommand", false);
            }
        }
        private bool CanExecuteFlowDiagramCommand(object arg)
        {
            return BackStageHelper.IsFileOpen && InSimulationEnvironment();
        }

        private ZALRONIXCommand<object> _ShowMessagePanelCommand;
        public ICommand ShowMessagePanelCommand
        {
            get { return _ShowMessagePanelCommand ?? (_ShowMessagePanelCommand = new ZALRONIXCommand<object>(ExecuteShowMessagePanelCommand, CanExecuteShowMessagePanelCommand)); }
        }
        private void ExecuteShowMessagePanelCommand(object arg)
        {
            try
            {
                // The argument must be a bool; the property setter opens or closes the panel.
                IsMessagePanelToggled = (bool)arg;

            }
            catch (Exception ex)
            {
                ExceptionHelper.Log(ex, "Aspen Fidelis Reliability", "ZALRONIXDocument::ExecuteShowMessagePanelCommand", false);
            }
        }
        private bool CanExecuteShowMessagePanelCommand(object arg)
        {
            // Raises IsMessagePanelToggled on every query so the toggle button reflects whether
            // the screen exists.
            OnPropertyChanged("IsMessagePanelToggled");
            return BackStageHelper.IsFileOpen && InSimulationEnvironment();
        }
        public bool IsMessagePanelToggled
        {
            get
            {
                // The toggle state is not stored: it is true exactly when the active window holds
                // a ZALRONIXMessageScreen.
                var shellApp = _unityContainer.Resolve<IShellApplication>();
                var window = shellApp.ActiveWindow;
                if (window == null)
                    return false;
                var messagePanelScreen = window.FindScreen(x => { return x is ZALRONIXMessageScreen; });
                return messagePanelScreen != null;
            }
            set
            {
                if (value)
                {
                    // Opening asks for a new tab in the document area, reusing an existing screen.
                    _unityContainer.Resolve<IEventAggregator>().GetEvent<ShowScreenEvent>().Publish(new ShowScreenEventArgs() { ScreenFactoryKey = ZALRONIXMessageScreen.FactoryKey, ReuseExisting = ShowScreenReuseOptions.ReuseExisting, CreateNewTab = true, InitialLocation = ScreenLocation.Document });
                }
                else
                {                   
                    var shellApp = _unityContainer.Resolve<IShellApplication>();
                    var window = shellApp.ActiveWindow;
                    if (window != null)
                    {
                        var messagePanelScreen = window.FindScreen(x => { return x is ZALRONIXMessageScreen; });
                        if (messagePanelScreen != null)
                        {
                            window.CloseScreen(messagePanelScreen);
                        }
                    }
                }
                // Notified in both branches so the toggle re-reads the screen state.
                OnPropertyChanged("IsMessagePanelToggled");
            }
        }

        private ZALRONIXCommand<object> _SimulationMonitorCommand;
        public ICommand SimulationMonitorCommand
        {
            get { return _SimulationMonitorCommand ?? (_SimulationMonitorCommand = new ZALRONIXCommand<object>(ExecuteSimulationMonitorCommand, CanExecuteSimulationMonitorCommand)); }
        }
        private void ExecuteSimulationMonitorCommand(object arg)
        {
            try
            {
                // On first use the monitor is shown through the aggregator and then looked up; the
                // Closing handler is attached only here, once for the cached screen.
                if (SimulationMonitorWindow == null)
                {
                    _unityContainer.Resolve<IEventAggregator>().GetEvent<ShowScreenEvent>().Publish(new ShowScreenEventArgs() { ReuseExisting = ShowScreenReuseOptions.ReuseExisting, InitialLocation = ScreenLocation.Floating, ScreenFactoryKey = ZALRONIXScreenFactoryKeys.ZALRONIXWindowScreenFactory, ScreenSubject = new ZALRONIXWindowScreenSubject() { WindowType = ZALRONIXWindowType.SimulationMonitor } });
                    

                    SimulationMonitorWindow = _unityContainer.Resolve<IShellMainWindow>().FindScreen(x => x.ScreenSubject is ZALRONIXWindowScreenSubject && ((ZALRONIXWindowScreenSubject)x.ScreenSubject).WindowType == ZALRONIXWindowType.SimulationMonitor);
                    SimulationMonitorWindow.Closing += SimulationMonitorWindow_Closing;

                }
                else
                {
                    // A monitor still in a tool window is restored if minimized and then
                    // activated.
                    FrameworkElement _content = SimulationMonitorWindow.Content as FrameworkElement;
                    ToolWindow tw = ToolWindow.GetToolWindow(_content);
                    if (tw != null)
                    {
                        if (tw.WindowState == WindowState.Minimized)
                        {
                            tw.WindowState = WindowState.Normal;
                        }

                        tw.Activate();
                    }
                    else
                    {
                        // Otherwise the cached screen is moved back to a floating location and the
                        // geometry saved by the last Closing is reapplied.
                        _unityContainer.Resolve<IShellMainWindow>().MoveScreen(SimulationMonitorWindow, ScreenLocation.Floating);
                        tw = ToolWindow.GetToolWindow(_content);
                        if (tw != null)
                        {
                            tw.Left = SimulationMonitorRect.Left;
                            tw.Top = SimulationMonitorRect.Top;
                            tw.Width = SimulationMonitorRect.Width;
                            tw.Height = SimulationMonitorRect.Height;
                            tw.WindowState = SimulationMonitorState;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.Log(ex, "Aspen Fidelis Reliability", "ZALRONIXDocument::ExecuteSimulationMonitorCommand", false);
            }
        }

        private void SimulationMonitorWindow_Closing(Object sender, CancelEventArgs e)
        {
            // Runs before the screen closes, while its tool window still exists, so the saved
            // position, size and state can be reused when it is floated again.
            FrameworkElement content = SimulationMonitorWindow.Content as FrameworkElement;
            ToolWindow tw = ToolWindow.GetToolWindow(content);
            if (tw != null)
            {
                SimulationMonitorRect = new Rect(tw.Left, tw.Top, tw.Width, tw.Height);
                SimulationMonitorState = tw.WindowState;
            }
        }

        private bool CanExecuteSimulationMonitorCommand(object arg)
        {
            // The monitor needs an open file and the Simulation group, but is allowed during a
            // run.
            return BackStageHelper.IsFileOpen && InSimulationEnvironment();
        }

        private ZALRONIXCommand<object> _CloseAllFormsCommand;
        public ICommand CloseAllFormsCommand
        {
            get { return _CloseAllFormsCommand ?? (_CloseAllFormsCommand = new ZALRONIXCommand<object>(ExecuteCloseAllFormsCommand)); }
        }
        private void ExecuteCloseAllFormsCommand(object arg)
        {
            try
            {
                var model = _unityContainer.Resolve<IShellApplication>();
                var window = model.ActiveWindow as CommonShellWindow;
                if (window != null)
                {
                    // The predicate accepts every non-null screen, so all screens of the active
                    // window are closed.
                    window.CloseScreens(x => x != null);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.Log(ex, "Aspen Fidelis Reliability", "ZALRONIXDocument::ExecuteCloseAllFormsCommand", false);
            }
        }

        private ZALRONIXCommand<object> _CapacitiesCommand;
        public ICommand CapacitiesCommand
        {
            get { return _CapacitiesCommand ?? (_CapacitiesCommand = new ZALRONIXCommand<object>(ExecuteCapacitiesCommand, CanExecuteCapacitiesCommand)); }
        }
        private void ExecuteCapacitiesCommand(object arg)
        {
            try
            {
                System.Windows.MessageBox.Show("You clicked the Capacities button!!", "Aspen Fidelis Reliability");
            }
            catch (Exception ex)
            {
                ExceptionHelper.Log(ex, "Aspen Fidelis Reliability", "ZALRONIXDocument::ExecuteCapacitiesCommand", false);
            }
        }
        private bool CanExecuteCapacitiesCommand(object arg)
        {
            return BackStageHelper.IsFileOpen && InSimulationEnvironment();
        }

        private ZALRONIXCommand<object> _KPICommand;
        public ICommand KPICommand
        {
            get { return _KPICommand ?? (_KPICommand = new ZALRONIXCommand<object>(ExecuteKPICommand, CanExecuteKPICommand)); }
        }
        private void ExecuteKPICommand(object arg)
        {
            try
            {
                System.Windows.MessageBox.Show("You clicked the KPI button!!", "Aspen Fidelis Reliability");
            }
            catch (Exception ex)
            {
                ExceptionHelper.Log(ex, "Aspen Fidelis Reliability", "ZALRONIXDocument::ExecuteKPICommand", false);
            }
        }
        private bool CanExecuteKPICommand(object arg)
        {
            return BackStageHelper.IsFileOpen && InSimulationEnvironment();
        }

        private ZALRONIXCommand<object> _ShowGridLinesCommand;
        public ICommand ShowGridLinesCommand
        {
            get { return _ShowGridLinesCommand ?? (_ShowGridLinesCommand = new ZALRONIXCommand<object>(ExecuteShowGridLinesCommand, CanExecuteShowGridLinesCommand)); }
        }
        private void ExecuteShowGridLinesCommand(object arg)
        {          
        }

        private bool CanExecuteShowGridLinesCommand(object arg)
        {
            return BackStageHelper.IsFileOpen && InSimulationEnvironment();
        }

        public bool ShowGridLines
        {
            // Starts from the MiscSettings value read at construction.
            get { return _showGridLines; }
            set
            {
                _showGridLines = value;
                // Each change is written to the MiscSettings XML and serialized right away, so it
                // persists across sessions.
                ModGeneral.MiscSettings.Root.Element("ShowGridLines").Value = value.ToString();
                LocalDBHelper.SerializeMiscSettings();
                OnPropertyChanged("ShowGridLines");
            }
        }

        private ZALRONIXCommand<object> _ViewAsGridCommand;
        public ICommand ViewAsGridCommand
        {
            get { return _ViewAsGridCommand ?? (_ViewAsGridCommand = new ZALRONIXCommand<object>(ExecuteViewAsGridCommand, CanExecuteViewAsGridCommand)); }
        }
        private void ExecuteViewAsGridCommand(object arg)
        {
            try
            {

                // BeginInvoke defers the publish, so ResultsHelper.SelectedChart is read when the
                // deferred action runs, not when the command was invoked.
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                new Action(() =>
                {

                    _unityContainer.Resolve<IEventAggregator>().GetEvent<ShowScreenEvent>().Publish(new ShowScreenEventArgs() { ReuseExisting = ShowScreenReuseOptions.ReuseExisting, InitialLocation = ScreenLocation.Floating, ScreenFactoryKey = ZALRONIXScreenFactoryKeys.ZALRONIXWindowScreenFactory, ScreenSubject = new ZALRONIXWindowScreenSubject() { WindowType = ZALRONIXWindowType.ResultsGrid, ResultChartType = ResultsHelper.SelectedChart }});


                })
                );

                
            }
            catch (Exception ex)
            {
                ExceptionHelper.Log(ex, "Aspen Fidelis Reliability", "ZALRONIXDocument::ExecuteViewAsGridCommand", false);
            }
        }
        private bool CanExecuteViewAsGridCommand(object arg)
        {
            // The grid view needs a results screen to be active.
            return BackStageHelper.IsFileOpen && InSimulationEnvironment() && IsResultScreenActive;
        }

        private ZALRONIXCommand<object> _ImportCommand;
        public ICommand ImportCommand
        {
            get { return _ImportCommand ?? (_ImportCommand = new ZALRONIXCommand<object>(ExecuteImportCommand, CanExecuteImportCommand)); }
        }
        private void ExecuteImportCommand(object arg)
        {
            try
            {
                // A success message appears only when the import returns true; false ends
                // silently.
                bool importResult = ImportExportHelper.ImportToZALRONIX();
                if (importResult)
                {
                    System.Windows.MessageBox.Show("Import Completed Successfully!", "Import Data", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.Log(ex, "Aspen Fidelis Reliability", "ZALRONIXDocument::ExecuteImportCommand", false);
            }
        }
        private bool CanExecuteImportCommand(object arg)
        {
            // Import, export and filter belong to the RAM data navigator group, not the simulation
            // group.
            return BackStageHelper.IsFileOpen && InRAMDataEnvironment();
        }

        private ZALRONIXCommand<object> _ExportCommand;
        public ICommand ExportCommand
        {
            get { return _ExportCommand ?? (_ExportCommand = new ZALRONIXCommand<object>(ExecuteExportCommand, CanExecuteExportCommand)); }
        }
        private void ExecuteExportCommand(object arg)
        {
            try
            {
                ImportExportHelper.ExportToExcel();                
            }
            catch (Exception ex)
            {
                ExceptionHelper.Log(ex, "Aspen Fidelis Reliability", "ZALRONIXDocument::ExecuteExportCommand", false);
            }
        }
        private bool CanExecuteExportCommand(object arg)
        {
            return BackStageHelper.IsFileOpen && InRAMDataEnvironment();
        }

        public Visibility FilterRowVisibility { get; set; }

        private ZALRONIXCommand<object> _FilterCommand;
        public ICommand FilterCommand
        {
            get { return _FilterCommand ?? (_FilterCommand = new ZALRONIXCommand<object>(ExecuteFilterCommand, CanExecuteFilterCommand)); }
        }
        private void ExecuteFilterCommand(object arg)
        {
            try
            {
                // Flips between Collapsed and Visible. The property's default is Visible, so the
                // first click collapses the row; a Hidden value is left as it is.
                if (FilterRowVisibility == Visibility.Collapsed)
                {
                    FilterRowVisibility = Visibility.Visible;
                }
                else if (FilterRowVisibility == Visibility.Visible)
                {
                    FilterRowVisibility = Visibility.Collapsed;
                }
                OnPropertyChanged("FilterRowVisibility");
            }
            catch (Exception ex)
            {
                ExceptionHelper.Log(ex, "Aspen Fidelis Reliability", "ZALRONIXDocument::ExecuteFilterCommand", false);
            }
        }
        private bool CanExecuteFilterCommand(object arg)
        {
            return BackStageHelper.IsFileOpen && InRAMDataEnvironment();
        }

        private ZALRONIXCommand<object> _WhatsNewCommand;
        public ICommand WhatsNewCommand
        {
            get { return _WhatsNewCommand ?? (_WhatsNewCommand = new ZALRONIXCommand<object>(ExecuteWhatsNewCommand)); }
        }
        private void ExecuteWhatsNewCommand(object arg)
        {
            try
            {

                // "2" is numeric, so DisplayHtmlHelpLink opens UriHtmlHelpSite + "#cshid=2".
                DisplayHtmlHelpLink("2");             
            }
            catch (Exception ex)
            {
                ExceptionHelper.Log(ex, "Aspen Fidelis Reliability", "ZALRONIXDocument::ExecuteWhatsNewCommand", false);
            }
        }

        private ZALRONIXCommand<object> _ShowExamplesCommand;
        public ICommand ShowExamplesCommand
        {
            get { return _ShowExamplesCommand ?? (_ShowExamplesCommand = new ZALRONIXCommand<object>(ExecuteShowExamplesCommand)); }
        }
        private void ExecuteShowExamplesCommand(object arg)
        {
            try
            {
                // Looks one level above the assembly folder. If that folder has no XEQ subfolder
                // nothing happens; if it has XEQ but no Examples, a warning is shown; otherwise
                // the open dialog starts in Examples.
                string assemblyDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                if (!string.IsNullOrEmpty(assemblyDir))
                {
                    var startingDir = Directory.GetParent(assemblyDir).FullName;
                    if (!string.IsNullOrEmpty(startingDir) && Directory.Exists(Path.Combine(startingDir, "XEQ")))
                    {
                        if (!Directory.Exists(Path.Combine(startingDir, "Examples")))
                        {
                            MessageBox.Show(Resources.Localization.ShellComponents.msg_ExamplesNotFound, "Aspen Fidelis Reliability", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            return;
                        }
                        DoFileOpen(initialDirectory: Path.Combine(startingDir, "Examples"));
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.Log(ex, "Aspen Fidelis Reliability", "ZALRONIXDocument::ExecuteShowExamplesCommand", false);
            }
        }

        private ZALRONIXCommand<object> _CommunityCommand;
        public ICommand CommunityCommand
        {
            get
            {
                // Process.Start with a web address hands it to the shell, which opens it in the
                // default browser; the support, updates, chat and issue commands below do the
                // same.
                return _CommunityCommand ?? (_CommunityCommand = new ZALRONIXCommand<object>(o =>
                {
                    Process.Start("https://www.vendor.example/community");
                }));
            }
        }

        private ZALRONIXCommand<object> _ShowSupportCenterPageCommand;
        public ICommand ShowSupportCenterPageCommand
        {
            get
            {
                return _ShowSupportCenterPageCommand ?? (_ShowSupportCenterPageCommand = new ZALRONIXCommand<object>(o =>
                {
                    Process.Start("https://support.vendor.example");
                }));
            }
        }

        private ZALRONIXCommand<object> _CheckForUpdatesCommand;
        public ICommand CheckForUpdatesCommand
        {
            get
            {
                return _CheckForUpdatesCommand ?? (_CheckForUpdatesCommand = new ZALRONIXCommand<object>(o =>
                {
                    Process.Start("https://support.vendor.example/updates");
                }));
            }
        }

        private ZALRONIXCommand<object> _ShowLiveChatPageCommand;
        public ICommand ShowLiveChatPageCommand
        {
            get
            {
                return _ShowLiveChatPageCommand ?? (_ShowLiveChatPageCommand = new ZALRONIXCommand<object>(o =>
                {
                    Process.Start("https://support.vendor.example/webteamasp/My/FrameDef.asp?/webteamasp/WebContact.asp");
                }));
            }
        }

        private ZALRONIXCommand<object> _ShowSupportPageCommand;
        public ICommand ShowSupportPageCommand
        {
            get
            {
                return _ShowSupportPageCommand ?? (_ShowSupportPageCommand = new ZALRONIXCommand<object>(o =>
                {
                    Process.Start("https://support.vendor.example/webteamasp/My/FrameDef.asp?/webteamasp/NewIssue.asp");
                }));
            }
        }

        private ZALRONIXCommand<object> _HelpContentsCommand;
        public ICommand HelpContentsCommand
        {
            get { return _HelpContentsCommand ?? (_HelpContentsCommand = new ZALRONIXCommand<object>(ExecuteHelpContentsCommand)); }
        }
        private void ExecuteHelpContentsCommand(object arg)
        {
            try
            {
                DisplayHtmlHelpLink();
            }
            catch (Exception ex)
            {
                ExceptionHelper.Log(ex, "Aspen Fidelis Reliability", "ZALRONIXDocument::ExecuteHelpContentsCommand", false);
            }
        }

        #endregion

        #region Private Methods

        private bool InRAMDataEnvironment()
        {
            // True only when the active window is a CommonShellWindow whose navigator has the
            // "RAMDataGroup" group selected.
            var window = _unityContainer.Resolve<IShellApplication>().ActiveWindow as CommonShellWindow;
            return window != null && window.NavigatorBar.SelectedGroup.Key == "RAMDataGroup";
        }

        private bool InSimulationEnvironment()
        {
            // True only for the "SimulationGroup" group; most simulation and review gates use this
            // check.
            var window = _unityContainer.Resolve<IShellApplication>().ActiveWindow as CommonShellWindow;
            return window != null && window.NavigatorBar.SelectedGroup.Key == "SimulationGroup";
        }

        #endregion

        #region Properties

        public bool AreUnitResultsAvailable
        {
            get
            {
                // True as soon as any unit of the current case has output data; false when there
                // is no case or no unit has any.
                if (DatabaseHelper.CurrentCaseObject != null)
                {
                    EntityCollection<datUnit> allUnits = DatabaseHelper.CurrentCaseObject.datUnits;
                    foreach (datUnit unit in allUnits)
                    {
                        if (unit.outUnitDatas.Any())
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        public bool ArePipeResultsAvailable
        {
            get
            {
                // Same scan over the case's pipes and their output data.
                EntityCollection<datPipe> allPipes = DatabaseHelper.CurrentCaseObject.datPipes;
                foreach (datPipe pipe in allPipes)
                {
                    if (pipe.outPipeDatas.Any())
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public bool AreTankResultsAvailable
        {
            get
            {
                // Scans the tanks that GetTanksWithOutManifolds returns, looking for any tank
                // event output.
                var allTanks = DatabaseHelper.GetTanksWithOutManifolds();
                foreach (var tank in allTanks)
                {
                    if (tank.outTankEvents.Any())
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public bool AreSpareResultsAvailable
        {
            get
            {
                // True when any spare pool of the current case has usage output.
                EntityCollection<datSparePool> allSpares = DatabaseHelper.CurrentCaseObject.datSparePools;
                foreach (datSparePool spare in allSpares)
                {
                    if (spare.outSpareUsages.Any())
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        //Check Visual Studio Registry
        public bool IsProperVSInstalled
        {
            // Checks seven LocalMachine servicing keys in turn and returns true at the first whose
            // "Install" value reads "1"; if none does, it returns false.
            get
            {
                //VS 2012
                if (RegistryHelper.ReadRegistry(RegistryHive.LocalMachine, @"SOFTWARE\Microsoft\DevDiv\vs\Servicing\11.0\professional", "Install", false) == "1")
                {
                    return true;
                }
                if (RegistryHelper.ReadRegistry(RegistryHive.LocalMachine, @"SOFTWARE\Microsoft\DevDiv\vs\Servicing\11.0\premium", "Install", false) == "1")
                {
                    return true;
                }
                if (RegistryHelper.ReadRegistry(RegistryHive.LocalMachine, @"SOFTWARE\Microsoft\DevDiv\vs\Servicing\11.0\ultimate", "Install", false) == "1")
                {
                    return true;
                }

                //VS 2013
                if (RegistryHelper.ReadRegistry(RegistryHive.LocalMachine, @"SOFTWARE\Microsoft\DevDiv\vs\Servicing\12.0\professional", "Install", false) == "1")
                {
                    return true;
                }
                if (RegistryHelper.ReadRegistry(RegistryHive.LocalMachine, @"SOFTWARE\Microsoft\DevDiv\vs\Servicing\12.0\premium", "Install", false) == "1")
                {
                    return true;
                }
                if (RegistryHelper.ReadRegistry(RegistryHive.LocalMachine, @"SOFTWARE\Microsoft\DevDiv\vs\Servicing\12.0\ultimate", "Install", false) == "1")
                {
                    return true;
                }

                //VS 2015
                if (RegistryHelper.ReadRegistry(RegistryHive.LocalMachine, @"SOFTWARE\Microsoft\DevDiv\vs\Servicing\14.0\community", "Install", false) == "1")
                {
                    return true;
                }

                return false;
            }
        }
        

        #endregion

        
        public void RefreshFileName(string fileName)
        {
            // Nothing happens before the main window exists. An empty name shows "<No Document>",
            // followed by the product name and visible version.
            if (Application.Current.MainWindow != null)
            {
                if (String.IsNullOrEmpty(fileName))
                {
                    fileName = "<No Document>";
                }
                Application.Current.MainWindow.Title = String.Format("{0} - {1} {2} - aspenONE", fileName, "Aspen Fidelis Reliability", ZALRONIXVersionInfo.VisibleVersionName);
            }
        }
          
    }
}
