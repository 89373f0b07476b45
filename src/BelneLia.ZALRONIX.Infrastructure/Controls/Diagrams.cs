/*
 * Holds the message panel's shared lines and the diagram controls that draw and edit the open
 * case. ZALRONIXDiagram builds an AddFlow canvas with a review-mode lock label and keeps a
 * clipboard for each concrete diagram type. It routes clicks, cut, copy and paste to abstract
 * hooks that the flow and unit diagrams implement. Each edit changes
 * DatabaseHelper.CurrentCaseObject or a unit's node and link lists, then Changed saves and calls
 * Rebuild, which clears the canvas and redraws every node and link from the case. Placement reads
 * AddFlowHelper.ElementPlacementMode, and two-click connections keep their pending source node in
 * the helpers' QuickSource properties between clicks.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using BelneLia.Visualisation.CommonShell;
using BelneLia.ZALRONIX.Infrastructure.Helpers;
using BelneLia.ZALRONIX.Interfaces;
using BelneLia.ZALRONIX.Modules.Navigation.Screens;
using BelneLia.ZALRONIX.Modules.ShellComponents;
using Lassalle.WPF.Flow;
using Microsoft.Practices.Composite.Events;
using Titan.Dal.Models;
using Unity;

namespace BelneLia.ZALRONIX.Infrastructure.Controls
{
    /// <summary>The message panel's lines.</summary>
    public static class ZALRONIXMessagePanel
    {
        /// <summary>
        /// A single static collection shared by all readers; because it is observable, bound lists
        /// update as lines are added or removed.
        /// </summary>
        private static readonly ObservableCollection<MessagePanelInfo> _messages = new ObservableCollection<MessagePanelInfo>();

        public static ObservableCollection<MessagePanelInfo> Messages
        {
            get { return _messages; }
        }
    }

    /// <summary>
    /// ToString returns the text, so a list shown without a template displays the message itself.
    /// </summary>
    public class MessagePanelInfo
    {
        public string MsgText { get; set; }

        public override string ToString()
        {
            return MsgText;
        }
    }

    /// <summary>
    /// A diagram of the open case: its AddFlow canvas, the lock shown in review mode, and cut, copy and paste of
    /// the case rows behind the selected nodes. A click places the element that the ribbon chose.
    /// </summary>
    public abstract class ZALRONIXDiagram : UserControl
    {
        /// <summary>
        /// Keyed by the runtime diagram type, so flow-diagram copies never paste into a unit
        /// diagram and the reverse. The entries outlive any one diagram instance.
        /// </summary>
        private static readonly Dictionary<System.Type, List<object>> Clipboard = new Dictionary<System.Type, List<object>>();

        protected ZALRONIXDiagram()
        {
            // The canvas has a fixed 2000 by 1500 size and scrolls inside the ScrollViewer.
            AddFlow = new AddFlow { Width = 2000, Height = 1500 };
            // Starts collapsed. It lies over the top right of the canvas because both are children
            // of the same Grid cell.
            LockImage = new TextBlock { Text = "\U0001F512 Review", FontSize = 16, Margin = new Thickness(8), HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Top, Visibility = Visibility.Collapsed };
            var grid = new Grid();
            grid.Children.Add(new ScrollViewer { Content = AddFlow, HorizontalScrollBarVisibility = ScrollBarVisibility.Auto });
            grid.Children.Add(LockImage);
            Content = grid;
            // Creates this type's clipboard entry on first construction, so Copy and
            // PasteCommand's CanExecute can index it without a missing key.
            if (!Clipboard.ContainsKey(GetType()))
            {
                Clipboard[GetType()] = new List<object>();
            }
            AddFlow.ItemClick += (s, e) =>
            {
                // Clicks are ignored in review mode, so nothing is placed or connected on a locked
                // diagram.
                if (AddFlowHelper.NotInReviewMode)
                {
                    OnItemClick(e);
                }
            };
            CopyCommand = new ZALRONIXCommand<object>(o => Copy());
            CutCommand = new ZALRONIXCommand<object>(o =>
            {
                // Cut copies before deleting, so the clipboard holds clones taken while the rows
                // are still in the case; Changed then saves and redraws.
                Copy();
                Delete(AddFlow.SelectedItems);
                Changed();
            });
            PasteCommand = new ZALRONIXCommand<object>(o =>
            {
                // Each paste clones the stored clones again, so pasting twice adds two separate
                // rows instead of one object twice. CanExecute is false while this type's
                // clipboard is empty.
                Paste(Clipboard[GetType()].Select(Clone));
                Changed();
            }, o => Clipboard[GetType()].Count > 0);
            // The grid setting is read once from the document at construction; later changes to
            // ShowGridLines do not reach this diagram through this line.
            AddFlow.ShowGrid = ((ZALRONIXDocument)ContainerHelper.s_unityContainer.Resolve<IAFRDocument>()).ShowGridLines;
        }

        public AddFlow AddFlow { get; private set; }
        public TextBlock LockImage { get; private set; }
        public ICommand CutCommand { get; private set; }
        public ICommand CopyCommand { get; private set; }
        public ICommand PasteCommand { get; private set; }

        /// <summary>Draws the diagram anew from the case.</summary>
        public abstract void Rebuild();

        protected abstract void OnItemClick(ItemClickEventArgs e);

        /// <summary>Removes the case rows behind the items.</summary>
        protected abstract void Delete(IEnumerable<Item> items);

        /// <summary>Adds copies of case rows, with new IDs.</summary>
        protected abstract void Paste(IEnumerable<object> rows);

        /// <summary>Writes the changed case to its file and redraws the diagram.</summary>
        protected void Changed()
        {
            // Rebuild clears the canvas and draws new Node objects, so Node references held from
            // before this call are no longer on the canvas.
            DatabaseHelper.SaveChanges(false);
            Rebuild();
        }

        protected static T Clone<T>(T row)
        {
            // Serializing with the row's runtime type instead of T lets Clone work when T is
            // object, as it is for the clipboard. The round trip gives a separate object graph, so
            // edits to the clone leave the case row unchanged.
            var serializer = new DataContractSerializer(row.GetType());
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, row);
                // Rewinds the stream so ReadObject reads from the start of what was just written.
                stream.Position = 0;
                return (T)serializer.ReadObject(stream);
            }
        }

        /// <summary>Connects two nodes by quick connection: the first click marks the source, the second adds the connection.</summary>
        protected static bool QuickConnect(ref Node quickSource, Node node)
        {
            // A click on empty canvas or on something other than a node keeps any pending source
            // and makes no connection.
            if (node == null)
            {
                return false;
            }
            // First click: stores the node as the source through the ref argument, outlines it
            // orange, and reports no connection yet.
            if (quickSource == null)
            {
                quickSource = node;
                FlowDiagramHelper.HighlightNode(node, false);
                return false;
            }
            // Second click: true only for a different node; clicking the source again returns
            // false and leaves it pending.
            return quickSource != node;
        }

        private void Copy()
        {
            // Only nodes are copied, so selected links never reach the clipboard. Each Tag is
            // cloned at copy time, so later edits to the case rows do not change what is pasted.
            Clipboard[GetType()] = AddFlow.SelectedItems.OfType<Node>().Select(n => Clone(n.Tag)).ToList();
        }
    }

    /// <summary>The flow diagram: the case's units, tanks and manifolds, and the pipes between them.</summary>
    public class ZALRONIXFlowDiagram : ZALRONIXDiagram
    {
        public ZALRONIXFlowDiagram()
        {
            // A double click anywhere on the control opens the selected unit's diagram. Rebuild in
            // the constructor fills the canvas at once.
            MouseDoubleClick += (s, e) => OpenUnitDiagram();
            Rebuild();
        }

        public override void Rebuild()
        {
            var caseObject = DatabaseHelper.CurrentCaseObject;
            var nodes = new Dictionary<long, Node>();
            AddFlow.Clear();
            // Units with result rows show their mean availability in P1 format, e.g. 0.9 and 0.95
            // give "A = 92.5%" in an English culture.
            foreach (var unit in caseObject.datUnits)
            {
                var text = unit.outUnitDatas.Any() ? string.Format("{0}\nA = {1:P1}", unit.Name, unit.outUnitDatas.Average(r => r.Availability)) : unit.Name;
                // Units and tanks share one dictionary keyed by ID, so a pipe end is found in
                // either list; a tank with a unit's ID would replace that entry.
                nodes[unit.ID] = AddFlow.AddNode(new Point(unit.X, unit.Y), text, unit);
            }
            foreach (var tank in caseObject.datTanks)
            {
                nodes[tank.ID] = AddFlow.AddNode(new Point(tank.X, tank.Y), tank.Name, tank);
            }
            // Pipes whose FromID or ToID has no drawn node are skipped instead of failing the
            // lookup.
            foreach (var pipe in caseObject.datPipes.Where(p => nodes.ContainsKey(p.FromID) && nodes.ContainsKey(p.ToID)))
            {
                AddFlow.AddLink(nodes[pipe.FromID], nodes[pipe.ToID], pipe);
            }
        }

        protected override void OnItemClick(ItemClickEventArgs e)
        {
            var caseObject = DatabaseHelper.CurrentCaseObject;
            var mode = AddFlowHelper.ElementPlacementMode;
            // Units, tanks and manifolds are placed only by a click on empty canvas, where e.Item
            // is null; a click on an existing item does nothing in these modes.
            if (e.Item == null && mode == AddFlowHelper.ElementType.Unit)
            {
                var id = caseObject.NewID();
                // A new unit gets capacity 100 at the click position, and its name carries the ID,
                // e.g. ID 42 gives Unit42.
                caseObject.datUnits.Add(new datUnit { ID = id, Name = "Unit" + id, Capacity = 100, X = e.Position.X, Y = e.Position.Y });
                Changed();
            }
            else if (e.Item == null && (mode == AddFlowHelper.ElementType.Tank || mode == AddFlowHelper.ElementType.Manifold))
            {
                var id = caseObject.NewID();
                var isManifold = mode == AddFlowHelper.ElementType.Manifold;
                // A manifold is a tank row with IsManifold set and capacity 0; a plain tank gets
                // 1000.
                caseObject.datTanks.Add(new datTank { ID = id, Name = (isManifold ? "Manifold" : "Tank") + id, IsManifold = isManifold, Capacity = isManifold ? 0 : 1000, X = e.Position.X, Y = e.Position.Y });
                Changed();
            }
            else if (mode == AddFlowHelper.ElementType.Pipe && !(e.Item is Link))
            {
                // Works on a local copy of the helper's pending source, because QuickConnect
                // updates it by ref; the copy is written back below when no pipe is made.
                var source = FlowDiagramHelper.QuickSource;
                if (QuickConnect(ref source, e.Item as Node))
                {
                    // Only the two Tags are read, so the pipe joins the case rows by ID. The reset
                    // then restores the source's outline and clears it before Changed redraws.
                    caseObject.datPipes.Add(new datPipe { ID = caseObject.NewID(), FromID = EntityID(source.Tag), ToID = EntityID(e.Item.Tag) });
                    FlowDiagramHelper.ResetPipeQuickConnection();
                    Changed();
                    return;
                }
                // Reached when no pipe was made: stores the new or unchanged pending source, e.g.
                // the clicked node after a first click.
                FlowDiagramHelper.QuickSource = source;
            }
        }

        protected override void Delete(IEnumerable<Item> items)
        {
            var caseObject = DatabaseHelper.CurrentCaseObject;
            foreach (var item in items)
            {
                // Pipes are removed directly. For units and tanks, every pipe touching the ID is
                // removed first, so no pipe is left pointing at a missing node.
                if (item.Tag is datPipe)
                {
                    caseObject.datPipes.Remove((datPipe)item.Tag);
                    continue;
                }
                var id = EntityID(item.Tag);
                // ToList takes a snapshot of the matches, so datPipes can be changed inside the
                // loop.
                foreach (var pipe in caseObject.datPipes.Where(p => p.FromID == id || p.ToID == id).ToList())
                {
                    caseObject.datPipes.Remove(pipe);
                }
                if (item.Tag is datUnit)
                {
                    caseObject.datUnits.Remove((datUnit)item.Tag);
                }
                else
                {
                    caseObject.datTanks.Remove((datTank)item.Tag);
                }
            }
        }

        protected override void Paste(IEnumerable<object> rows)
        {
            var caseObject = DatabaseHelper.CurrentCaseObject;
            foreach (var row in rows)
            {
                // Rows arrive already cloned and are changed in place: a new ID, a " (copy)"
                // suffix and a 30-unit offset, e.g. a unit at (100, 50) lands at (130, 80). Its
                // result rows are cleared so the copy starts without results.
                var unit = row as datUnit;
                if (unit != null)
                {
                    unit.ID = caseObject.NewID();
                    unit.Name += " (copy)";
                    unit.X += 30;
                    unit.Y += 30;
                    unit.outUnitDatas.Clear();
                    caseObject.datUnits.Add(unit);
                }
                var tank = row as datTank;
                if (tank != null)
                {
                    tank.ID = caseObject.NewID();
                    tank.Name += " (copy)";
                    tank.X += 30;
                    tank.Y += 30;
                    // Tank events are cleared for the same reason. Rows that are neither units nor
                    // tanks are skipped.
                    tank.outTankEvents.Clear();
                    caseObject.datTanks.Add(tank);
                }
            }
        }

        private static long EntityID(object row)
        {
            // Any row that is not a datUnit is cast to datTank.
            return row is datUnit ? ((datUnit)row).ID : ((datTank)row).ID;
        }

        /// <summary>Opens the unit diagram of the selected unit in a document tab.</summary>
        private void OpenUnitDiagram()
        {
            // Uses the first selected unit; a selection with no unit does nothing.
            var unit = AddFlow.SelectedItems.Select(i => i.Tag).OfType<datUnit>().FirstOrDefault();
            if (unit == null)
            {
                return;
            }
            // Brings the per-unit diagram list up to date without redrawing, so the lookup below
            // can find this unit's entry.
            AddFlowHelper.GetUnitDiagram(false);
            var info = AddFlowHelper.UnitDiagram.First(i => i.Unit == unit);
            // Publishes a show-screen request for the unit screen with the diagram info as its
            // subject, asking for an open screen to be reused.
            ContainerHelper.s_unityContainer.Resolve<IEventAggregator>().GetEvent<ShowScreenEvent>().Publish(new ShowScreenEventArgs { ScreenFactoryKey = ZALRONIXUnitScreen.FactoryKey, ScreenSubject = info, InitialLocation = ScreenLocation.Document, ReuseExisting = ShowScreenReuseOptions.ReuseExisting });
        }
    }

    /// <summary>A unit's diagram: the events placed on the unit, the rate multipliers, and the links between them.</summary>
    public class ZALRONIXUnitDiagram : ZALRONIXDiagram
    {
        /// <summary>
        /// The diagram belongs to one unit row, and Rebuild draws only that unit's nodes and links.
        /// </summary>
        public ZALRONIXUnitDiagram(datUnit unit)
        {
            Unit = unit;
            Rebuild();
        }

        public datUnit Unit { get; private set; }

        public override void Rebuild()
        {
            var caseObject = DatabaseHelper.CurrentCaseObject;
            var nodes = new Dictionary<long, Node>();
            AddFlow.Clear();
            foreach (var node in Unit.Nodes)
            {
                string text;
                // Event nodes show "(off) " when inactive, the component ID, the component's tag
                // ("?" if the component is not found) and the count of FAIL tracer rows, e.g. " (3
                // failures)". Rate multipliers show their factor, e.g. "x 2".
                if (node.ComponentID.HasValue)
                {
                    var component = DatabaseHelper.GetComponentByID(node.ComponentID.Value);
                    var failures = caseObject.datTracers.Count(t => t.ComponentID == node.ComponentID.Value && t.Event == "FAIL");
                    text = string.Format("{0}{1} - {2}{3}", node.Active ? string.Empty : "(off) ", node.ComponentID, component == null ? "?" : component.Tag, failures > 0 ? string.Format(" ({0} failures)", failures) : string.Empty);
                }
                else
                {
                    text = "x " + node.Factor;
                }
                nodes[node.ID] = AddFlow.AddNode(new Point(node.X, node.Y), text, node);
            }
            foreach (var link in Unit.Links.Where(l => nodes.ContainsKey(l.FromID) && nodes.ContainsKey(l.ToID)))
            {
                AddFlow.AddLink(nodes[link.FromID], nodes[link.ToID], link);
            }
        }

        protected override void OnItemClick(ItemClickEventArgs e)
        {
            var caseObject = DatabaseHelper.CurrentCaseObject;
            var mode = AddFlowHelper.ElementPlacementMode;
            // Null for empty canvas and for links, whose Tag is not a datUnitNode.
            var clicked = e.Item == null ? null : e.Item.Tag as datUnitNode;
            if (mode == AddFlowHelper.ElementType.ChangeEventStatus)
            {
                // Only event nodes, which have a ComponentID, toggle; multipliers and empty clicks
                // are ignored.
                if (clicked != null && clicked.ComponentID.HasValue)
                {
                    clicked.Active = !clicked.Active;
                    Changed();
                }
            }
            else if (mode == AddFlowHelper.ElementType.Link)
            {
                var source = UnitElementsHelper.QuickSource;
                // Both ends must be unit nodes; clicking a link or empty canvas skips QuickConnect
                // and keeps the pending source.
                if (clicked != null && QuickConnect(ref source, e.Item as Node))
                {
                    // The link stores node IDs rather than Node objects, so it survives the
                    // Rebuild that Changed triggers.
                    Unit.Links.Add(new datLink { FromID = ((datUnitNode)source.Tag).ID, ToID = clicked.ID });
                    UnitElementsHelper.ResetLinkQuickConnection();
                    Changed();
                    return;
                }
                UnitElementsHelper.QuickSource = source;
            }
            else if (e.Item == null && mode == AddFlowHelper.ElementType.RateMultiplier)
            {
                // A new rate multiplier gets factor 2.
                Unit.Nodes.Add(new datUnitNode { ID = caseObject.NewID(), Factor = 2, X = e.Position.X, Y = e.Position.Y });
                Changed();
            }
            else if (e.Item == null && (UnitElementsHelper.CurrentEvent != null || mode == AddFlowHelper.ElementType.Event))
            {
                // An event chosen in the ribbon is placed even when the mode is not Event.
                // Otherwise a new component with MTBF 1000 and MTTR 10 is added to the case first,
                // and it takes its own NewID value, separate from the node's.
                var component = UnitElementsHelper.CurrentEvent;
                if (component == null)
                {
                    var id = caseObject.NewID();
                    component = new component { ComponentID = id, Tag = "Event" + id, Mtbf = 1000, Mttr = 10 };
                    caseObject.datComponents.Add(component);
                }
                Unit.Nodes.Add(new datUnitNode { ID = caseObject.NewID(), ComponentID = component.ComponentID, X = e.Position.X, Y = e.Position.Y });
                // Clearing the choice makes a ribbon event apply to one click only.
                UnitElementsHelper.CurrentEvent = null;
                Changed();
            }
        }

        protected override void Delete(IEnumerable<Item> items)
        {
            foreach (var item in items)
            {
                var node = item.Tag as datUnitNode;
                if (node != null)
                {
                    Unit.Nodes.Remove(node);
                    // Links touching the removed node go too, so none refer to a missing ID.
                    Unit.Links.RemoveAll(l => l.FromID == node.ID || l.ToID == node.ID);
                }
                // Removes link items from the unit's list.
                Unit.Links.Remove(item.Tag as datLink);
            }
        }

        protected override void Paste(IEnumerable<object> rows)
        {
            foreach (var node in rows.OfType<datUnitNode>())
            {
                // Pasted nodes keep their ComponentID, so a pasted event shares the original's
                // component. Links between them are not pasted.
                node.ID = DatabaseHelper.CurrentCaseObject.NewID();
                node.X += 30;
                node.Y += 30;
                Unit.Nodes.Add(node);
            }
        }
    }
}
