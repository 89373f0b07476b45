// Stand-in for the host's common shell (BelneLia.Visualisation.CommonShell), which no package registry serves:
// the main window with its ribbon, navigator groups, status bar and screens, and the screen events,
// with only the members the module uses.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Infragistics.Windows.Controls;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Events;
using Unity;

namespace BelneLia.Visualisation.CommonShell
{
    /// <summary>A screen: a piece of content shown in a document tab or a floating window.</summary>
    public class ScreenContentControl : ContentControl
    {
        public object ScreenSubject { get; set; }
        public string ScreenFactoryKey { get; set; }
        public event CancelEventHandler Closing;

        /// <summary>Asks the screen's listeners whether it may close.</summary>
        internal bool RaiseClosing()
        {
            var args = new CancelEventArgs();
            if (Closing != null)
            {
                Closing(this, args);
            }
            return !args.Cancel;
        }
    }

    public enum ShowScreenReuseOptions
    {
        ReuseExisting
    }

    public enum ScreenLocation
    {
        Document,
        Floating
    }

    public class ShowScreenEventArgs
    {
        public ShowScreenReuseOptions ReuseExisting { get; set; }
        public ScreenLocation InitialLocation { get; set; }
        public string ScreenFactoryKey { get; set; }
        public object ScreenSubject { get; set; }
        public string PaneName { get; set; }
        public bool CreateNewTab { get; set; }
    }

    /// <summary>Published to open a screen; the shell window handles it.</summary>
    public class ShowScreenEvent : CompositePresentationEvent<ShowScreenEventArgs>
    {
    }

    public interface IScreenFactoryCatalog
    {
        void RegisterFactory(string screenFactoryKey, Func<object, ScreenContentControl> createScreen);
        Func<object, ScreenContentControl> GetFactory(string screenFactoryKey);
    }

    /// <summary>The screen factories by key; each makes a screen for a subject.</summary>
    public class ScreenFactoryCatalog : IScreenFactoryCatalog
    {
        private readonly Dictionary<string, Func<object, ScreenContentControl>> _factories = new Dictionary<string, Func<object, ScreenContentControl>>(StringComparer.InvariantCultureIgnoreCase);

        public void RegisterFactory(string screenFactoryKey, Func<object, ScreenContentControl> createScreen)
        {
            _factories[screenFactoryKey] = createScreen;
        }

        public Func<object, ScreenContentControl> GetFactory(string screenFactoryKey)
        {
            Func<object, ScreenContentControl> createScreen;
            if (!_factories.TryGetValue(screenFactoryKey, out createScreen))
            {
                throw new KeyNotFoundException("No screen factory is registered under " + screenFactoryKey);
            }
            return createScreen;
        }
    }

    /// <summary>Places screens in the shell window.</summary>
    public class ScreenManager
    {
        private readonly CommonShellWindow _window;

        public ScreenManager(CommonShellWindow window, IScreenFactoryCatalog screenFactoryCatalog)
        {
            _window = window;
            ScreenFactoryCatalog = screenFactoryCatalog;
        }

        public IScreenFactoryCatalog ScreenFactoryCatalog { get; private set; }

        public void ShowScreen(ScreenContentControl screen, ScreenLocation location, string title)
        {
            _window.PlaceScreen(screen, location, title);
        }
    }

    /// <summary>A group of the navigator bar, such as the RAM data or the simulation environment.</summary>
    public class NavigatorGroup : ListBoxItem
    {
        public NavigatorGroup(string key, string header)
        {
            Key = key;
            Content = header;
        }

        public string Key { get; private set; }
    }

    public class NavigatorBar : ListBox
    {
        public NavigatorGroup SelectedGroup
        {
            get { return SelectedItem as NavigatorGroup; }
        }
    }

    /// <summary>The window's body: the navigator bar beside the document tabs.</summary>
    public class ContentHost : DockPanel
    {
        public ContentHost()
        {
            NavigatorBar = new NavigatorBar { MinWidth = 150 };
            Documents = new TabControl();
            SetDock(NavigatorBar, Dock.Left);
            Children.Add(NavigatorBar);
            Children.Add(Documents);
        }

        public NavigatorBar NavigatorBar { get; private set; }
        public TabControl Documents { get; private set; }
    }

    public interface IShellMainWindow
    {
        ScreenContentControl ActiveScreen { get; }
        ScreenContentControl FindScreen(Func<ScreenContentControl, bool> predicate);
        IEnumerable<ScreenContentControl> SelectScreens(Func<ScreenContentControl, bool> predicate);
        void CloseScreen(ScreenContentControl screen);
        void MoveScreen(ScreenContentControl screen, ScreenLocation location);
    }

    public interface IShellApplication
    {
        IShellMainWindow ActiveWindow { get; }
    }

    /// <summary>The application's active window is its main window.</summary>
    public class ShellApplication : IShellApplication
    {
        public IShellMainWindow ActiveWindow
        {
            get { return Application.Current.MainWindow as IShellMainWindow; }
        }
    }

    /// <summary>
    /// The main window: menu, ribbon, navigator, document tabs and status bar. It opens the screens asked for
    /// through <see cref="ShowScreenEvent"/> with the factory registered under their key, reusing an open one
    /// with the same key and subject, in a document tab or a floating tool window.
    /// </summary>
    public class CommonShellWindow : Window, IShellMainWindow
    {
        private readonly List<ScreenContentControl> _screens = new List<ScreenContentControl>();
        private ScreenContentControl _activeScreen;

        public CommonShellWindow(IUnityContainer container, IEventAggregator eventAggregator, IScreenFactoryCatalog screenFactoryCatalog)
        {
            Container = container;
            EventAggregator = eventAggregator;
            ScreenManager = new ScreenManager(this, screenFactoryCatalog);
            ContentHost = new ContentHost();
            Menu = new Menu();
            Ribbon = new TabControl();
            RibbonPostTabContent = new StackPanel { Orientation = Orientation.Horizontal };
            StatusText = new TextBlock();
            var top = new DockPanel();
            DockPanel.SetDock(RibbonPostTabContent, Dock.Right);
            top.Children.Add(RibbonPostTabContent);
            top.Children.Add(Ribbon);
            var statusBar = new StatusBar();
            statusBar.Items.Add(StatusText);
            var root = new DockPanel();
            DockPanel.SetDock(Menu, Dock.Top);
            DockPanel.SetDock(top, Dock.Top);
            DockPanel.SetDock(statusBar, Dock.Bottom);
            root.Children.Add(Menu);
            root.Children.Add(top);
            root.Children.Add(statusBar);
            root.Children.Add(ContentHost);
            Content = root;
            // the active screen is the one last activated: a floating screen's window, or the document area
            ContentHost.Documents.SelectionChanged += (s, e) => _activeScreen = SelectedDocumentScreen;
            ContentHost.Documents.PreviewMouseDown += (s, e) => _activeScreen = SelectedDocumentScreen;
            eventAggregator.GetEvent<ShowScreenEvent>().Subscribe(ShowScreen);
        }

        public IUnityContainer Container { get; private set; }
        public IEventAggregator EventAggregator { get; private set; }
        public ScreenManager ScreenManager { get; private set; }
        public ContentHost ContentHost { get; private set; }
        public Menu Menu { get; private set; }
        public TabControl Ribbon { get; private set; }
        public StackPanel RibbonPostTabContent { get; private set; }
        public TextBlock StatusText { get; private set; }

        public NavigatorBar NavigatorBar
        {
            get { return ContentHost.NavigatorBar; }
        }

        public ScreenContentControl ActiveScreen
        {
            get { return _activeScreen; }
        }

        private ScreenContentControl SelectedDocumentScreen
        {
            get
            {
                var tab = ContentHost.Documents.SelectedItem as TabItem;
                return tab == null ? null : tab.Content as ScreenContentControl;
            }
        }

        public ScreenContentControl FindScreen(Func<ScreenContentControl, bool> predicate)
        {
            return _screens.FirstOrDefault(predicate);
        }

        public IEnumerable<ScreenContentControl> SelectScreens(Func<ScreenContentControl, bool> predicate)
        {
            return _screens.Where(predicate).ToList();
        }

        public void ActivateScreen(ScreenContentControl screen)
        {
            var tab = screen.Parent as TabItem;
            if (tab != null)
            {
                tab.IsSelected = true;
            }
            var toolWindow = screen.Parent as ToolWindow;
            if (toolWindow != null)
            {
                toolWindow.Activate();
            }
            _activeScreen = screen;
        }

        public void CloseScreens(Func<ScreenContentControl, bool> predicate)
        {
            foreach (var screen in SelectScreens(predicate))
            {
                CloseScreen(screen);
            }
        }

        public void CloseScreen(ScreenContentControl screen)
        {
            if (!screen.RaiseClosing())
            {
                return;
            }
            Detach(screen);
            Forget(screen);
        }

        public void MoveScreen(ScreenContentControl screen, ScreenLocation location)
        {
            Detach(screen);
            PlaceScreen(screen, location, null);
        }

        private void ShowScreen(ShowScreenEventArgs args)
        {
            var existing = FindScreen(x => string.Equals(x.ScreenFactoryKey, args.ScreenFactoryKey, StringComparison.InvariantCultureIgnoreCase) && Equals(x.ScreenSubject, args.ScreenSubject));
            if (existing != null && args.ReuseExisting == ShowScreenReuseOptions.ReuseExisting)
            {
                ActivateScreen(existing);
                return;
            }
            var screen = ScreenManager.ScreenFactoryCatalog.GetFactory(args.ScreenFactoryKey)(args.ScreenSubject);
            screen.ScreenFactoryKey = args.ScreenFactoryKey;
            screen.ScreenSubject = args.ScreenSubject;
            PlaceScreen(screen, args.InitialLocation, args.PaneName);
        }

        internal void PlaceScreen(ScreenContentControl screen, ScreenLocation location, string title)
        {
            title = title ?? (screen.ScreenSubject ?? screen.ScreenFactoryKey).ToString();
            if (!_screens.Contains(screen))
            {
                _screens.Add(screen);
            }
            if (location == ScreenLocation.Document)
            {
                var tab = new TabItem { Header = title, Content = screen };
                ContentHost.Documents.Items.Add(tab);
                tab.IsSelected = true;
            }
            else
            {
                var toolWindow = new ToolWindow { Owner = this, Title = title, Content = screen, Width = 640, Height = 480 };
                toolWindow.Activated += (s, e) => _activeScreen = screen;
                toolWindow.Closing += (s, e) => e.Cancel = toolWindow.Content == screen && !screen.RaiseClosing();
                toolWindow.Closed += (s, e) =>
                {
                    if (toolWindow.Content == screen)
                    {
                        toolWindow.Content = null;
                        Forget(screen);
                    }
                };
                toolWindow.Show();
            }
            _activeScreen = screen;
        }

        /// <summary>Drops a closed screen; when it was the active one, the selected document tab's screen becomes active.</summary>
        private void Forget(ScreenContentControl screen)
        {
            _screens.Remove(screen);
            if (_activeScreen == screen)
            {
                _activeScreen = SelectedDocumentScreen;
            }
        }

        private void Detach(ScreenContentControl screen)
        {
            var tab = screen.Parent as TabItem;
            if (tab != null)
            {
                tab.Content = null;
                ContentHost.Documents.Items.Remove(tab);
            }
            var toolWindow = screen.Parent as ToolWindow;
            if (toolWindow != null)
            {
                toolWindow.Content = null;
                toolWindow.Close();
            }
        }
    }
}
