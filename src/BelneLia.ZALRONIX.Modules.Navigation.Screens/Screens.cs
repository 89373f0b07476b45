using System.Windows;
using System.Windows.Controls;
using BelneLia.Visualisation.CommonShell;
using BelneLia.ZALRONIX.Infrastructure.Controls;
using BelneLia.ZALRONIX.Infrastructure.Windows;
using BelneLia.ZALRONIX.Interfaces;
using BelneLia.ZALRONIX.Modules.ShellComponents;

namespace BelneLia.ZALRONIX.Modules.Navigation.Screens
{
    public enum ZALRONIXWindowType
    {
        SimulationControl,
        UnitCapacity,
        UnitActive,
        RunParameters,
        Review,
        MessagePanel,
        UnitReport,
        UnitShutdownsSlowdowns,
        SimulationMonitor,
        ResultsGrid
    }

    public static class ZALRONIXScreenFactoryKeys
    {
        public const string ZALRONIXWindowScreenFactory = "ZALRONIXWindowScreenFactory";
    }

    /// <summary>What a window screen shows; two subjects of the same window type are the same screen.</summary>
    public class ZALRONIXWindowScreenSubject
    {
        public ZALRONIXWindowScreenSubject()
        {
            ResizeMode = ResizeMode.CanResize;
        }

        public ZALRONIXWindowType WindowType { get; set; }
        public ResizeMode ResizeMode { get; set; }
        public IAFRChart ResultChartType { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as ZALRONIXWindowScreenSubject;
            return other != null && other.WindowType == WindowType;
        }

        public override int GetHashCode()
        {
            return WindowType.GetHashCode();
        }

        public override string ToString()
        {
            return WindowType.ToString();
        }
    }

    /// <summary>
    /// A window screen, made for any window type with its subject's resize mode: the simulation monitor and the
    /// simulation objectives have their own content.
    /// </summary>
    public class ZALRONIXWindowScreen : ScreenContentControl
    {
        public const string FactoryKey = ZALRONIXScreenFactoryKeys.ZALRONIXWindowScreenFactory;

        public ZALRONIXWindowScreen(ZALRONIXWindowScreenSubject subject)
        {
            if (subject.WindowType == ZALRONIXWindowType.SimulationMonitor)
            {
                Content = new ZALRONIXSimulationMonitorWindow();
            }
            else if (subject.WindowType == ZALRONIXWindowType.SimulationControl)
            {
                Content = new ZALRONIXSimulationControlWindow();
            }
            Loaded += (s, e) =>
            {
                var window = Window.GetWindow(this);
                if (window != null)
                {
                    window.ResizeMode = subject.ResizeMode;
                }
            };
        }
    }

    /// <summary>Shows a diagram, which it takes from the screen that showed it before.</summary>
    public abstract class ZALRONIXDiagramScreen : ScreenContentControl
    {
        protected ZALRONIXDiagramScreen(ZALRONIXDiagram diagram)
        {
            var previous = diagram.Parent as ContentControl;
            if (previous != null)
            {
                previous.Content = null;
            }
            Content = diagram;
        }
    }

    public class ZALRONIXFlowScreen : ZALRONIXDiagramScreen
    {
        public const string FactoryKey = "ZALRONIXFlowScreen";

        public ZALRONIXFlowScreen(ZALRONIXFlowDiagram diagram)
            : base(diagram)
        {
        }
    }

    public class ZALRONIXUnitScreen : ZALRONIXDiagramScreen
    {
        public const string FactoryKey = "ZALRONIXUnitScreen";

        public ZALRONIXUnitScreen(ZALRONIXUnitDiagram diagram)
            : base(diagram)
        {
        }
    }

    /// <summary>Lists the message panel's lines.</summary>
    public class ZALRONIXMessageScreen : ScreenContentControl
    {
        public const string FactoryKey = "ZALRONIXMessageScreen";

        public ZALRONIXMessageScreen()
        {
            Content = new ListBox { ItemsSource = ZALRONIXMessagePanel.Messages };
        }
    }
}
