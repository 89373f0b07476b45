using System.Collections.Generic;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using BelneLia.Visualisation.CommonShell;
using BelneLia.ZALRONIX.Infrastructure.Controls;
using BelneLia.ZALRONIX.Interfaces;
using BelneLia.ZALRONIX.Modules.Navigation.Screens;
using BelneLia.ZALRONIX.Modules.ShellComponents;
using Lassalle.WPF.Flow;
using Titan.Dal.Models;
using Unity;

namespace BelneLia.ZALRONIX.Infrastructure.Helpers
{
    /// <summary>The diagrams of the open case, the element that a click places on them, and the states the commands read.</summary>
    public static class AddFlowHelper
    {
        public enum ElementType
        {
            None,
            Arrow,
            Unit,
            Tank,
            Manifold,
            Pipe,
            Event,
            RateMultiplier,
            Link,
            ChangeEventStatus
        }

        public enum AddFlowVMType
        {
            FlowDiagram,
            UnitDiagram
        }

        private static readonly List<UnitDiagramInfo> _unitDiagram = new List<UnitDiagramInfo>();
        private static bool _notInReviewMode = true;

        public static ElementType ElementPlacementMode { get; set; }

        /// <summary>False in review mode, when the diagrams are locked; leaving review mode unlocks them.</summary>
        public static bool NotInReviewMode
        {
            get { return _notInReviewMode; }
            set
            {
                _notInReviewMode = value;
                if (value)
                {
                    foreach (var diagram in Diagrams)
                    {
                        diagram.LockImage.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }
        public static bool VALIDATION_FLAG { get; set; }
        public static ZALRONIXFlowDiagram FlowDiagram { get; private set; }

        /// <summary>A diagram for each unit of the case.</summary>
        public static List<UnitDiagramInfo> UnitDiagram
        {
            get { return _unitDiagram; }
        }

        internal static ScreenContentControl ActiveScreen
        {
            get
            {
                var window = ContainerHelper.s_unityContainer.Resolve<IShellApplication>().ActiveWindow;
                return window == null ? null : window.ActiveScreen;
            }
        }

        public static bool IsFlowScreenActive
        {
            get { return ActiveScreen is ZALRONIXFlowScreen; }
        }

        public static bool IsUnitScreenActive
        {
            get { return ActiveScreen is ZALRONIXUnitScreen; }
        }

        /// <summary>The document's flag: a results screen is the active one.</summary>
        public static bool IsResultScreenActive
        {
            get { return ((ZALRONIXDocument)ContainerHelper.s_unityContainer.Resolve<IAFRDocument>()).IsResultScreenActive; }
        }

        public static bool IsUnitScreenActiveAndHasAnyEvent
        {
            get { return IsUnitScreenActive && ((UnitDiagramInfo)ActiveScreen.ScreenSubject).Unit.Nodes.Any(n => n.ComponentID.HasValue); }
        }

        /// <summary>Whether the open case has the run parameters a run reads, with its lifecycle range inside its lifecycles.</summary>
        public static bool RUN_PARAMETERS_VALID
        {
            get
            {
                var caseObject = DatabaseHelper.CurrentCaseObject;
                if (caseObject == null)
                {
                    return false;
                }
                var system = caseObject.datSystem;
                return system.R1.HasValue && system.MissionTime.HasValue && system.Timeslices.HasValue && system.LifeCycles.HasValue
                    && (system.R3 ?? 1) >= 1 && (system.R4 ?? 1) >= (system.R3 ?? 1) && (system.R4 ?? 1) <= system.LifeCycles;
            }
        }

        /// <summary>The flow diagram and the unit diagrams of the open case.</summary>
        internal static IEnumerable<ZALRONIXDiagram> Diagrams
        {
            get { return _unitDiagram.Select(i => (ZALRONIXDiagram)i.UnitDiagramObject).Concat(new ZALRONIXDiagram[] { FlowDiagram }).Where(d => d != null); }
        }

        /// <summary>The diagram of the active flow or unit screen, or null.</summary>
        internal static ZALRONIXDiagram ActiveDiagram
        {
            get
            {
                var screen = ActiveScreen;
                return screen is ZALRONIXFlowScreen || screen is ZALRONIXUnitScreen ? screen.Content as ZALRONIXDiagram : null;
            }
        }

        /// <summary>Makes the diagrams of that type for the open case where they are missing.</summary>
        public static void InitializeAddFlowVMs(AddFlowVMType type)
        {
            if (type == AddFlowVMType.FlowDiagram)
            {
                FlowDiagram = FlowDiagram ?? new ZALRONIXFlowDiagram();
            }
            else
            {
                GetUnitDiagram(false);
            }
        }

        /// <summary>Keeps a diagram for each unit of the case; with <paramref name="refresh"/> redraws all the diagrams.</summary>
        public static void GetUnitDiagram(bool refresh)
        {
            var units = DatabaseHelper.CurrentCaseObject.datUnits.ToList();
            _unitDiagram.RemoveAll(i => !units.Contains(i.Unit));
            foreach (var unit in units.Where(u => _unitDiagram.All(i => i.Unit != u)))
            {
                _unitDiagram.Add(new UnitDiagramInfo { Unit = unit, UnitDiagramObject = new ZALRONIXUnitDiagram(unit) });
            }
            if (refresh)
            {
                foreach (var diagram in Diagrams)
                {
                    diagram.Rebuild();
                }
            }
        }

        /// <summary>Forgets the diagrams of the closed case.</summary>
        public static void ClearDiagrams()
        {
            FlowDiagram = null;
            _unitDiagram.Clear();
        }

        /// <summary>Prints the active flow or unit diagram with the page settings.</summary>
        public static void PrintDiagram()
        {
            var diagram = ActiveDiagram;
            if (diagram == null)
            {
                return;
            }
            var settings = PrintHelper.PageSettings;
            var dialog = new System.Windows.Controls.PrintDialog();
            // the page settings are in hundredths of an inch, the print ticket and the page in 96ths
            dialog.PrintTicket.PageOrientation = settings.Landscape ? PageOrientation.Landscape : PageOrientation.Portrait;
            dialog.PrintTicket.PageMediaSize = new PageMediaSize(settings.PaperSize.Width * 0.96, settings.PaperSize.Height * 0.96);
            if (dialog.ShowDialog() != true)
            {
                return;
            }
            var margins = settings.Margins;
            var area = new Rect(margins.Left * 0.96, margins.Top * 0.96, dialog.PrintableAreaWidth - (margins.Left + margins.Right) * 0.96, dialog.PrintableAreaHeight - (margins.Top + margins.Bottom) * 0.96);
            var page = new DrawingVisual();
            using (var context = page.RenderOpen())
            {
                // the whole diagram, scaled to fit within the margins
                context.DrawRectangle(new VisualBrush(diagram.AddFlow) { Stretch = Stretch.Uniform, AlignmentX = AlignmentX.Left, AlignmentY = AlignmentY.Top }, null, area);
            }
            dialog.PrintVisual(page, SystemEnvironment.ProductName);
        }
    }

    public class UnitDiagramInfo
    {
        public datUnit Unit { get; set; }
        public ZALRONIXUnitDiagram UnitDiagramObject { get; set; }

        public override string ToString()
        {
            return Unit.Name;
        }
    }

    public static class FlowDiagramHelper
    {
        public static AddFlow AddFlow
        {
            get { return AddFlowHelper.FlowDiagram == null ? null : AddFlowHelper.FlowDiagram.AddFlow; }
        }

        /// <summary>The node a pipe starts from, while its end is awaited.</summary>
        public static Node QuickSource { get; set; }

        /// <summary>Marks the node, or with <paramref name="restore"/> shows it as usual again.</summary>
        public static void HighlightNode(Node node, bool restore)
        {
            if (node != null)
            {
                node.Stroke = restore ? Brushes.Black : Brushes.Orange;
            }
        }

        public static void ResetPipeQuickConnection()
        {
            HighlightNode(QuickSource, true);
            QuickSource = null;
        }
    }

    public static class UnitElementsHelper
    {
        /// <summary>The diagram of the active unit screen.</summary>
        public static AddFlow AddFlow
        {
            get { return AddFlowHelper.IsUnitScreenActive ? ((UnitDiagramInfo)AddFlowHelper.ActiveScreen.ScreenSubject).UnitDiagramObject.AddFlow : null; }
        }

        /// <summary>The node a link starts from, while its end is awaited.</summary>
        public static Node QuickSource { get; set; }

        /// <summary>The event chosen in the ribbon, which the next click on a unit diagram places.</summary>
        public static component CurrentEvent { get; set; }

        public static void HighlightNode(Node node, bool restore)
        {
            FlowDiagramHelper.HighlightNode(node, restore);
        }

        public static void ResetLinkQuickConnection()
        {
            HighlightNode(QuickSource, true);
            QuickSource = null;
        }
    }

    /// <summary>Marks the diagram nodes whose case rows are not ready to run.</summary>
    public static class AddFlowValidationHelper
    {
        /// <summary>Marks the node if it is not ready to run, or every node when <paramref name="item"/> is null.</summary>
        public static void UpdateValidation(Item item)
        {
            foreach (var node in Nodes().Where(n => item == null || n == item))
            {
                node.Stroke = IsReady(node.Tag) ? Brushes.Black : Brushes.Red;
            }
        }

        public static void ClearValidation()
        {
            foreach (var node in Nodes())
            {
                node.Stroke = Brushes.Black;
            }
        }

        private static IEnumerable<Node> Nodes()
        {
            return AddFlowHelper.Diagrams.SelectMany(d => d.AddFlow.Items.OfType<Node>());
        }

        private static bool IsReady(object row)
        {
            var unit = row as datUnit;
            if (unit != null)
            {
                return unit.Capacity > 0 && unit.Nodes.Any(n => n.ComponentID.HasValue);
            }
            var tank = row as datTank;
            if (tank != null)
            {
                return DatabaseHelper.CurrentCaseObject.datPipes.Any(p => p.FromID == tank.ID || p.ToID == tank.ID);
            }
            var node = (datUnitNode)row;
            if (!node.ComponentID.HasValue)
            {
                return node.Factor > 0;
            }
            var component = DatabaseHelper.GetComponentByID(node.ComponentID.Value);
            return component != null && component.Mtbf > 0;
        }
    }

    public static class ResultsHelper
    {
        /// <summary>Whether the selection on the results screen is a chart.</summary>
        public static bool SELECTION_IS_CHART { get; set; }

        /// <summary>The chart selected on the results screen.</summary>
        public static IAFRChart SelectedChart { get; set; }

        /// <summary>Copies the picture of the selected chart to the clipboard.</summary>
        public static void CopyGraph()
        {
            var chart = SelectedChart as FrameworkElement;
            if (chart == null)
            {
                return;
            }
            var picture = new RenderTargetBitmap((int)chart.ActualWidth, (int)chart.ActualHeight, 96, 96, PixelFormats.Pbgra32);
            picture.Render(chart);
            Clipboard.SetImage(picture);
        }
    }
}
