/*
 * Connects the product to a marketplace and builds the start page around it.
 * ZALRONIXInfoCommunicator carries the product's details and the current search context.
 * MarketplaceLauncher sends every file open through the OpenFileCallback that the product
 * supplies. MarketPlaceControl turns an ExchangeServer search into buttons that open files through
 * that launcher, and MarketplaceScreen shows that content and rebuilds it each time the
 * communicator raises Reload. ShellHelper builds the search box, front page, recent list and
 * start-using panel, and opens the marketplace screen by publishing a ShowScreenEvent under
 * MarketplaceScreenFactoryKey.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using BelneLia.Exchange.Launcher;
using BelneLia.Visualisation.CommonShell;
using Microsoft.Practices.Composite.Events;
using Unity;

namespace BelneLia.ZALRONIX.Modules.MarketplaceModule
{
    /// <summary>
    /// The product's own open: the file's path, whether to open it asynchronously, and the folder a
    /// file dialog starts in.
    /// </summary>
    public delegate void OpenFileCallback(string filePath, bool async, string initialDirectory);

    /// <summary>What the product tells the Exchange: its names, help, culture, window, and the search context.</summary>
    public class ZALRONIXInfoCommunicator : INotifyPropertyChanged
    {
        /// <summary>
        /// Carries both the replaced and the new context, so a handler can compare them.
        /// </summary>
        public class ContextChangedExtArgs
        {
            public ContextChangedExtArgs(StartContext oldContext, StartContext newContext)
            {
                OldContext = oldContext;
                NewContext = newContext;
            }

            public StartContext OldContext { get; private set; }
            public StartContext NewContext { get; private set; }
        }

        public delegate void ContextChangedEventHandler(object sender, ContextChangedExtArgs e);

        /// <summary>
        /// Backing field, so the setter can compare the new context with the one it replaces.
        /// </summary>
        private StartContext _searchStartingContext;

        public ZALRONIXInfoCommunicator(StartContext context)
        {
            _searchStartingContext = context;
        }

        /// <summary>
        /// Raised only from the SearchStartingContext setter, never from the constructor.
        /// </summary>
        public event ContextChangedEventHandler OnContextChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Raised to have the marketplace screen load its content again.</summary>
        public event EventHandler Reload;

        public string ProductName { get; set; }
        public string ProductDisplayVersion { get; set; }
        public string ProductInternalVersion { get; set; }
        public string HelpFilePath { get; set; }
        public string UICulture { get; set; }
        public Window MainWindow { get; set; }
        /// <summary>
        /// Set to true by MarketPlaceControl.Load once a load ends, and announced through
        /// RaisePropertyChanged("IsLoadingDataCompleted").
        /// </summary>
        public bool IsLoadingDataCompleted { get; set; }
        public bool IsJustRefreshSearch { get; set; }

        /// <summary>The search context; a new one raises <see cref="OnContextChanged"/>.</summary>
        public StartContext SearchStartingContext
        {
            get { return _searchStartingContext; }
            set
            {
                // The field is updated before the event is raised, so a handler that reads
                // SearchStartingContext already gets the new value.
                var old = _searchStartingContext;
                _searchStartingContext = value;
                // Assigning the same context again, or null over null, raises nothing, because the
                // `!=` operator of StartContext decides what counts as a change.
                if (old != value && OnContextChanged != null)
                {
                    OnContextChanged(this, new ContextChangedExtArgs(old, value));
                }
            }
        }

        /// <summary>
        /// Does nothing when nothing is subscribed, and the name is passed on as it is, without any
        /// check.
        /// </summary>
        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// MarketplaceScreen subscribes here, so calling this rebuilds the marketplace content.
        /// </summary>
        public void OnReload()
        {
            if (Reload != null)
            {
                Reload(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>Opens the files that the Exchange hands to the product, through the product's own open.</summary>
    public class MarketplaceLauncher
    {
        private readonly OpenFileCallback _openFile;

        public MarketplaceLauncher(ZALRONIXInfoCommunicator communicator, OpenFileCallback openFile)
        {
            _openFile = openFile;
        }

        public IUnityContainer Container { get; set; }
        public IEventAggregator EventAggregator { get; set; }

        public void OpenFile(string filePath)
        {
            // Every open from the marketplace or the recent list is asynchronous and passes an
            // empty initial directory.
            _openFile(filePath, true, string.Empty);
        }
    }

    public interface IMarketPlaceControl
    {
        void Initialize(MarketplaceLauncher launcher);
    }

    /// <summary>The marketplace's content: what the Exchange finds for the search context, each item opened through the launcher.</summary>
    public class MarketPlaceControl : IMarketPlaceControl
    {
        private MarketplaceLauncher _launcher;

        /// <summary>
        /// Must run before any button from Load is clicked, because each click goes through the
        /// stored launcher.
        /// </summary>
        public void Initialize(MarketplaceLauncher launcher)
        {
            _launcher = launcher;
        }

        /// <summary>The content for the communicator's search context, or what went wrong in asking the Exchange for it.</summary>
        public UIElement Load(ZALRONIXInfoCommunicator communicator)
        {
            var panel = new StackPanel { Margin = new Thickness(12) };
            var context = communicator.SearchStartingContext;
            // With no context, or a context whose PurposeDisplayName is empty, the header shows
            // the title alone; otherwise the display name follows a colon.
            panel.Children.Add(new TextBlock { Text = "aspenONE Exchange" + (context == null || string.IsNullOrEmpty(context.PurposeDisplayName) ? string.Empty : ": " + context.PurposeDisplayName), FontSize = 16 });
            try
            {
                // Only items whose extension is exactly ".zalronix" become buttons, compared
                // case-sensitively; for example "cases/plant.zalronix" shows as "plant.zalronix".
                foreach (var item in ExchangeServer.Search(context).Where(i => Path.GetExtension(i) == ".zalronix"))
                {
                    var open = new Button { Content = Path.GetFileName(item), HorizontalAlignment = HorizontalAlignment.Left };
                    // Each foreach iteration captures its own item, so each button opens its own
                    // file.
                    open.Click += (s, e) => _launcher.OpenFile(item);
                    panel.Children.Add(open);
                }
            }
            catch (WebException ex)
            {
                // Only a WebException is shown in the panel; any other exception leaves Load
                // before the completion flag below is set.
                panel.Children.Add(new TextBlock { Text = ex.Message, TextWrapping = TextWrapping.Wrap });
            }
            // Set even after a WebException, so watchers learn that loading has ended whether or
            // not items came back.
            communicator.IsLoadingDataCompleted = true;
            communicator.RaisePropertyChanged("IsLoadingDataCompleted");
            return panel;
        }
    }

    /// <summary>The marketplace screen; it loads its content again when the communicator asks.</summary>
    public class MarketplaceScreen : ScreenContentControl
    {
        public MarketplaceScreen(ZALRONIXInfoCommunicator communicator, MarketPlaceControl control)
        {
            Content = control.Load(communicator);
            // Each Reload swaps in a freshly built panel for the same communicator; the old panel
            // and its buttons are dropped.
            communicator.Reload += (s, e) => Content = control.Load(communicator);
        }
    }

    /// <summary>The recent case files; a double-click opens one with the default open action.</summary>
    public class RecentListControl : ListBox, IRecentList
    {
        public RecentListControl()
        {
            MouseDoubleClick += (s, e) =>
            {
                // Items are added as ListBoxItem objects, so SelectedItem is that container and
                // its Tag holds the RecentItem.
                var item = SelectedItem as ListBoxItem;
                // A double-click on empty space, or with no action set, does nothing.
                if (item != null && DefaultOpenAction != null)
                {
                    DefaultOpenAction((RecentItem)item.Tag);
                }
            };
        }

        public Action<RecentItem> DefaultOpenAction { private get; set; }

        public void SetRecentList(List<RecentItem> recentItems)
        {
            // Clears first, so each call replaces the whole list instead of adding to it.
            Items.Clear();
            foreach (var recent in recentItems)
            {
                var row = new StackPanel { Orientation = Orientation.Horizontal };
                row.Children.Add(new Image { Source = recent.FileImage, Width = 16, Height = 16, Margin = new Thickness(0, 0, 6, 0) });
                // Shows the file name, its modified time in the general short "g" format, and its
                // folder, separated by three spaces.
                row.Children.Add(new TextBlock { Text = string.Format("{0}   {1:g}   {2}", Path.GetFileName(recent.FilePath), recent.FileModifiedTime, Path.GetDirectoryName(recent.FilePath)) });
                Items.Add(new ListBoxItem { Content = row, Tag = recent });
            }
        }
    }

    /// <summary>The start-using panel: new file, open another file, and the recent files.</summary>
    public class StartUsingPanel : DockPanel, IStartUsing
    {
        private readonly RecentListControl _recentList = new RecentListControl();

        public StartUsingPanel(string productName)
        {
            var actions = new StackPanel { Margin = new Thickness(12) };
            actions.Children.Add(new TextBlock { Text = "Start using " + productName, FontSize = 16, Margin = new Thickness(0, 0, 0, 8) });
            var newFile = new Button { Content = "New file", Margin = new Thickness(0, 2, 0, 2) };
            // NewFileAction must be set before the button is clicked; it is read at click time,
            // not when the panel is built.
            newFile.Click += (s, e) => NewFileAction();
            var openFile = new Button { Content = "Open other file...", Margin = new Thickness(0, 2, 0, 2) };
            openFile.Click += (s, e) => OpenOtherFileAction();
            actions.Children.Add(newFile);
            actions.Children.Add(openFile);
            // The actions go on the left; the recent list is added last and fills the rest of the
            // DockPanel.
            SetDock(actions, Dock.Left);
            Children.Add(actions);
            Children.Add(_recentList);
        }

        public UIElement TheUI
        {
            get { return this; }
        }

        public Action NewFileAction { private get; set; }
        public Action OpenOtherFileAction { private get; set; }

        public Action<RecentItem> DefaultOpenAction
        {
            // Write-only: forwards the action to the inner recent list, which calls it on a
            // double-click.
            set { _recentList.DefaultOpenAction = value; }
        }

        public void SetRecentList(List<RecentItem> recentItems)
        {
            _recentList.SetRecentList(recentItems);
        }
    }

    /// <summary>The Exchange parts that the product places in its shell.</summary>
    public static class ShellHelper
    {
        public const string MarketplaceScreenFactoryKey = "MarketplaceScreen";

        /// <summary>A search box; a search goes to the Exchange host.</summary>
        public static UIElement GetExchangeSearchBoxUI(IUnityContainer container, IScreenFactoryCatalog catalog, MarketplaceLauncher launcher, ZALRONIXInfoCommunicator communicator)
        {
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            var text = new TextBox { Width = 160 };
            var search = new Button { Content = "Search Exchange" };
            // The host is resolved at click time, and each click sends a new StartContext carrying
            // the box's current text as its display name.
            search.Click += (s, e) => container.Resolve<IExchangeHost>().ActiveExchangeAndDoSearch(new StartContext { PurposeCodeName = "Search", PurposeDisplayName = text.Text });
            panel.Children.Add(text);
            panel.Children.Add(search);
            return panel;
        }

        /// <summary>The Exchange's front page, asked of the Exchange server.</summary>
        public static IExchangeFrontPage GetExchangeFrontPageUI(IUnityContainer container, IScreenFactoryCatalog catalog, MarketplaceLauncher launcher, ZALRONIXInfoCommunicator communicator)
        {
            return ExchangeServer.GetFrontPage(communicator.ProductName, communicator.UICulture);
        }

        public static IRecentList GetRecentListUI(IUnityContainer container, IScreenFactoryCatalog catalog, MarketplaceLauncher launcher, ZALRONIXInfoCommunicator communicator)
        {
            // A recent item opens by its path through the launcher, which makes it an asynchronous
            // open.
            return new RecentListControl { DefaultOpenAction = item => launcher.OpenFile(item.FilePath) };
        }

        /// <summary>Shows the start-using panel in a document tab; it gives way when the user picks a navigator group.</summary>
        public static IStartUsing ShowStartUsingDialog(IUnityContainer container, ScreenManager screenManager, NavigatorBar navigatorBar, ZALRONIXInfoCommunicator communicator)
        {
            var panel = new StartUsingPanel(communicator.ProductName);
            screenManager.ShowScreen(new ScreenContentControl { Content = panel, ScreenFactoryKey = "StartUsing" }, ScreenLocation.Document, "Start Using");
            // Any change of navigator selection collapses the panel, and nothing here shows it
            // again.
            navigatorBar.SelectionChanged += (s, e) => panel.Visibility = Visibility.Collapsed;
            return panel;
        }

        /// <summary>Opens the marketplace screen under the pane name.</summary>
        public static void ShowMarketplaceControl(IEventAggregator eventAggregator, IUnityContainer container, MarketplaceLauncher launcher, ZALRONIXInfoCommunicator communicator, string paneName, ScreenContentControl targetInstance)
        {
            // The key must match the factory registered for MarketplaceScreen, with the
            // communicator as the screen's subject; ReuseExisting asks the shell to bring back an
            // open marketplace screen rather than add another.
            eventAggregator.GetEvent<ShowScreenEvent>().Publish(new ShowScreenEventArgs { ScreenFactoryKey = MarketplaceScreenFactoryKey, ScreenSubject = communicator, PaneName = paneName, InitialLocation = ScreenLocation.Document, ReuseExisting = ShowScreenReuseOptions.ReuseExisting });
        }
    }
}
