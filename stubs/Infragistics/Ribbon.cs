// Stand-in for the Infragistics ribbon and tool window controls, which no package registry serves:
// thin subclasses of the nearest WPF controls, with only the members the module uses.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://infragistics.com/Ribbon", "Infragistics.Windows.Ribbon")]

namespace Infragistics.Windows.Ribbon
{
    /// <summary>A tab of the ribbon.</summary>
    public class RibbonTabItem : TabItem
    {
    }

    /// <summary>A group of tools on a ribbon tab, laid out side by side.</summary>
    public class RibbonGroup : ItemsControl
    {
        public RibbonGroup()
        {
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            ItemsPanel = new ItemsPanelTemplate(panel);
        }
    }

    /// <summary>A drop-down tool: a menu item whose sub-menu lists its items.</summary>
    public class MenuTool : MenuItem
    {
        /// <summary>Raised when the drop-down opens.</summary>
        public event RoutedEventHandler Opened
        {
            add { SubmenuOpened += value; }
            remove { SubmenuOpened -= value; }
        }
    }

    /// <summary>A button on the ribbon.</summary>
    public class ButtonTool : Button
    {
    }
}

namespace Infragistics.Windows.Controls
{
    /// <summary>A floating window that hosts one piece of content.</summary>
    public class ToolWindow : System.Windows.Window
    {
        public ToolWindow()
        {
            ShowInTaskbar = false;
            WindowStyle = WindowStyle.ToolWindow;
        }

        /// <summary>Returns the tool window that hosts the element, or null when none does.</summary>
        public static ToolWindow GetToolWindow(FrameworkElement element)
        {
            return element == null ? null : GetWindow(element) as ToolWindow;
        }
    }
}
