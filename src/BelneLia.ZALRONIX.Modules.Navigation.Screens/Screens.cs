/*
 * Builds the shell screens for windows, diagrams and messages. A single ZALRONIXWindowScreen class
 * serves every ZALRONIXWindowType, choosing its content from the subject's window type. Subjects
 * compare equal by window type alone, so the shell treats two requests for the same type as one
 * screen. Editable grids save the open case after each row edit. The unit report sets the shared
 * ResultsHelper chart selection until its screen closes. Diagram screens move one diagram instance
 * from the screen that held it to the new one.
 */
using System;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using BelneLia.Visualisation.CommonShell;
using BelneLia.ZALRONIX.Infrastructure.Controls;
using BelneLia.ZALRONIX.Infrastructure.Helpers;
using BelneLia.ZALRONIX.Infrastructure.Windows;
using BelneLia.ZALRONIX.Interfaces;
using BelneLia.ZALRONIX.Modules.ShellComponents;
using Unity;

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

        /// <summary>
        /// ResizeMode and ResultChartType play no part in equality; two ResultsGrid subjects with
        /// different charts compare equal.
        /// </summary>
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
    /// simulation objectives have their own content, the unit report its chart, the message panel a grid of its
    /// lines, and the other types a grid of the open case's rows.
    /// </summary>
    public class ZALRONIXWindowScreen : ScreenContentControl
    {
        public const string FactoryKey = ZALRONIXScreenFactoryKeys.ZALRONIXWindowScreenFactory;

        public ZALRONIXWindowScreen(ZALRONIXWindowScreenSubject subject)
        {
            // The case is read once here, so the grids show the case that is open when the screen
            // is made.
            var caseObject = DatabaseHelper.CurrentCaseObject;
            switch (subject.WindowType)
            {
                case ZALRONIXWindowType.SimulationMonitor:
                    Content = new ZALRONIXSimulationMonitorWindow();
                    break;
                case ZALRONIXWindowType.SimulationControl:
                    Content = new ZALRONIXSimulationControlWindow();
                    break;
                case ZALRONIXWindowType.UnitCapacity:
                    // Binds to a list copy of the units, but the rows are the same datUnit
                    // objects, so edits reach the case.
                    var capacities = EditableGrid(caseObject.datUnits.ToList(), "Name", "Capacity");
                    // Column 0 is Name, because columns are added in the order given; only
                    // Capacity stays editable.
                    capacities.Columns[0].IsReadOnly = true;
                    Content = capacities;
                    break;
                case ZALRONIXWindowType.UnitActive:
                    // One row per node that has a ComponentID, so rate multipliers are left out;
                    // Event is the component's tag, and the grid is read-only, so Active cannot be
                    // changed here.
                    Content = ReadOnlyGrid(from u in caseObject.datUnits from n in u.Nodes where n.ComponentID.HasValue select new { Unit = u.Name, Event = DatabaseHelper.GetComponentByID(n.ComponentID.Value).Tag, n.Active });
                    break;
                case ZALRONIXWindowType.RunParameters:
                    // A one-row grid over the case's single datSystem, so run parameters are
                    // edited in place.
                    Content = EditableGrid(new[] { caseObject.datSystem }, "R1", "R3", "R4", "LifeCycles", "MissionTime", "Timeslices");
                    break;
                case ZALRONIXWindowType.Review:
                    Content = ReadOnlyGrid(DatabaseHelper.GetTracerByCaseID().Select(t => new { t.LifeCycle, t.Time, Event = DatabaseHelper.GetComponentByID(t.ComponentID).Tag, Kind = t.Event }));
                    break;
                case ZALRONIXWindowType.UnitShutdownsSlowdowns:
                    // One row per unit per stored lifecycle result.
                    Content = ReadOnlyGrid(from u in caseObject.datUnits from d in u.outUnitDatas select new { Unit = u.Name, d.LifeCycle, d.Availability, d.UtilizedCapacity });
                    break;
                case ZALRONIXWindowType.MessagePanel:
                    Content = ReadOnlyGrid(ZALRONIXMessagePanel.Messages);
                    break;
                case ZALRONIXWindowType.UnitReport:
                    ShowChart(new ZALRONIXUnitResultChart(caseObject.datUnits));
                    break;
                case ZALRONIXWindowType.ResultsGrid:
                    // ResultChartType must be set for this type; its Rows are shown as they are.
                    Content = ReadOnlyGrid(subject.ResultChartType.Rows);
                    break;
            }
            // The hosting Window exists only once the screen is in a tree, so the resize mode is
            // applied on Loaded; when there is no hosting Window, nothing is applied.
            Loaded += (s, e) =>
            {
                var window = Window.GetWindow(this);
                if (window != null)
                {
                    window.ResizeMode = subject.ResizeMode;
                }
            };
        }

        /// <summary>Shows the chart as the results screen's selection, until the screen closes.</summary>
        private void ShowChart(ZALRONIXUnitResultChart chart)
        {
            Content = chart;
            // The container must resolve IAFRDocument to a ZALRONIXDocument, or this cast throws.
            var document = (ZALRONIXDocument)ContainerHelper.s_unityContainer.Resolve<IAFRDocument>();
            ResultsHelper.SelectedChart = chart;
            ResultsHelper.SELECTION_IS_CHART = true;
            document.IsResultScreenActive = true;
            // Closing undoes all three settings, so the shared selection points at this chart only
            // while the screen is open.
            Closing += (s, e) =>
            {
                ResultsHelper.SelectedChart = null;
                ResultsHelper.SELECTION_IS_CHART = false;
                document.IsResultScreenActive = false;
            };
        }

        private static DataGrid ReadOnlyGrid(IEnumerable rows)
        {
            // Columns are generated from the row type's public properties.
            return new DataGrid { ItemsSource = rows, IsReadOnly = true };
        }

        /// <summary>A grid of the case's rows with the given columns, saving the case after each edited row.</summary>
        private static DataGrid EditableGrid(IEnumerable rows, params string[] columns)
        {
            // Columns are not generated, so only the named properties show; each name must be a
            // property of the row type, because it becomes the binding path.
            var grid = new DataGrid { ItemsSource = rows, AutoGenerateColumns = false, CanUserAddRows = false, CanUserDeleteRows = false };
            foreach (var column in columns)
            {
                grid.Columns.Add(new DataGridTextColumn { Header = column, Binding = new Binding(column) });
            }
            // RowEditEnding fires before the row's edit is committed, so the save is queued on the
            // dispatcher to run after the new values reach the objects.
            grid.RowEditEnding += (s, e) => grid.Dispatcher.BeginInvoke(new Action(() => DatabaseHelper.SaveChanges(false)));
            return grid;
        }
    }

    /// <summary>Shows a diagram, which it takes from the screen that showed it before.</summary>
    public abstract class ZALRONIXDiagramScreen : ScreenContentControl
    {
        protected ZALRONIXDiagramScreen(ZALRONIXDiagram diagram)
        {
            // A WPF element can have only one logical parent, so the diagram is detached from the
            // ContentControl that held it before it is set here; a parent of any other kind is
            // left alone.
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
