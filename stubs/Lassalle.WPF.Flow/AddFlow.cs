// Stand-in for Lassalle's AddFlow diagram control, which no package registry serves:
// a canvas of nodes and links that the user selects by clicking, with an optional grid.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Lassalle.WPF.Flow
{
    /// <summary>A node or a link of the diagram.</summary>
    public abstract class Item
    {
        private bool _isSelected;
        private Brush _stroke = Brushes.Black;

        public object Tag { get; set; }
        public abstract FrameworkElement Visual { get; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { _isSelected = value; Refresh(); }
        }

        /// <summary>The outline colour, for highlighting and marking.</summary>
        public Brush Stroke
        {
            get { return _stroke; }
            set { _stroke = value; Refresh(); }
        }

        protected abstract void Refresh();
    }

    /// <summary>A box with a caption, placed at a point of the canvas.</summary>
    public class Node : Item
    {
        private readonly Border _border;

        public Node(Point position, string text)
        {
            _border = new Border { Width = 90, Height = 40, Background = Brushes.White, Child = new TextBlock { Text = text, TextAlignment = TextAlignment.Center, VerticalAlignment = VerticalAlignment.Center, TextWrapping = TextWrapping.Wrap } };
            Position = position;
            Refresh();
        }

        public Point Position
        {
            get { return new Point(Canvas.GetLeft(_border), Canvas.GetTop(_border)); }
            set { Canvas.SetLeft(_border, value.X); Canvas.SetTop(_border, value.Y); }
        }

        public Point Center
        {
            get { return new Point(Position.X + _border.Width / 2, Position.Y + _border.Height / 2); }
        }

        public override FrameworkElement Visual { get { return _border; } }

        protected override void Refresh()
        {
            _border.BorderBrush = Stroke;
            _border.BorderThickness = new Thickness(IsSelected ? 3 : 1);
        }
    }

    /// <summary>An arrow from one node to another.</summary>
    public class Link : Item
    {
        private readonly Line _line = new Line { StrokeThickness = 1 };

        public Link(Node org, Node dst)
        {
            _line.X1 = org.Center.X;
            _line.Y1 = org.Center.Y;
            _line.X2 = dst.Center.X;
            _line.Y2 = dst.Center.Y;
            Panel.SetZIndex(_line, -1);
            Refresh();
        }

        public override FrameworkElement Visual { get { return _line; } }

        protected override void Refresh()
        {
            _line.Stroke = Stroke;
            _line.StrokeThickness = IsSelected ? 3 : 1;
        }
    }

    /// <summary>Where the user clicked, and on which item if any.</summary>
    public class ItemClickEventArgs : EventArgs
    {
        public Point Position { get; set; }
        public Item Item { get; set; }
    }

    /// <summary>
    /// The diagram: holds its items, selects them on click (Ctrl adds to the selection),
    /// and reports every click so that its owner can place new items.
    /// </summary>
    public class AddFlow : Canvas
    {
        private bool _showGrid;

        public AddFlow()
        {
            Background = Brushes.White;
            Items = new ObservableCollection<Item>();
            MouseLeftButtonDown += AddFlow_MouseLeftButtonDown;
        }

        public ObservableCollection<Item> Items { get; private set; }

        public IEnumerable<Item> SelectedItems
        {
            get { return Items.Where(i => i.IsSelected).ToList(); }
        }

        public double GridSize { get { return 20; } }

        public bool ShowGrid
        {
            get { return _showGrid; }
            set { _showGrid = value; InvalidateVisual(); }
        }

        public event EventHandler<ItemClickEventArgs> ItemClick;

        public Node AddNode(Point position, string text, object tag)
        {
            var node = new Node(position, text) { Tag = tag };
            Add(node);
            return node;
        }

        public Link AddLink(Node org, Node dst, object tag)
        {
            var link = new Link(org, dst) { Tag = tag };
            Add(link);
            return link;
        }

        public void Clear()
        {
            Items.Clear();
            Children.Clear();
        }

        private void Add(Item item)
        {
            Items.Add(item);
            Children.Add(item.Visual);
        }

        private void AddFlow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var item = Items.FirstOrDefault(i => i.Visual == e.OriginalSource || i.Visual.IsAncestorOf(e.OriginalSource as DependencyObject));
            if ((Keyboard.Modifiers & ModifierKeys.Control) == 0)
            {
                foreach (var selected in SelectedItems)
                {
                    selected.IsSelected = false;
                }
            }
            if (item != null)
            {
                item.IsSelected = true;
            }
            if (ItemClick != null)
            {
                ItemClick(this, new ItemClickEventArgs { Position = e.GetPosition(this), Item = item });
            }
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            if (!ShowGrid)
            {
                return;
            }
            var pen = new Pen(Brushes.LightGray, 0.5);
            for (double x = 0; x < ActualWidth; x += GridSize)
            {
                dc.DrawLine(pen, new Point(x, 0), new Point(x, ActualHeight));
            }
            for (double y = 0; y < ActualHeight; y += GridSize)
            {
                dc.DrawLine(pen, new Point(0, y), new Point(ActualWidth, y));
            }
        }
    }
}
