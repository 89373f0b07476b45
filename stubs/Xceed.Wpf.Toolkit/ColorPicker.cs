// Stand-in for the Xceed WPF toolkit's colour picker, which no package registry serves:
// a drop-down of named colours, the standard ones first, with only the members the module uses.
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    /// <summary>A named colour offered by the picker.</summary>
    public class ColorItem
    {
        public ColorItem(System.Drawing.Color? color, string name)
        {
            Color = color;
            Name = name;
        }

        public System.Drawing.Color? Color { get; private set; }
        public string Name { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// Lists its available colours in a drop-down; both lists start filled from the WPF named colours
    /// (transparent included), the standard ones being the primary and secondary colours.
    /// </summary>
    public class ColorPicker : ComboBox
    {
        private static readonly string[] StandardColorNames = { "Transparent", "White", "Black", "Red", "Green", "Blue", "Yellow", "Cyan", "Magenta", "Orange", "Purple", "Gray" };
        private ObservableCollection<ColorItem> _availableColors;
        private ObservableCollection<ColorItem> _standardColors;

        public ColorPicker()
        {
            AvailableColors = new ObservableCollection<ColorItem>(typeof(System.Windows.Media.Colors).GetProperties()
                .Select(p => new ColorItem(ToDrawingColor((System.Windows.Media.Color)p.GetValue(null, null)), p.Name)));
            StandardColors = new ObservableCollection<ColorItem>(AvailableColors.Where(c => StandardColorNames.Contains(c.Name)));
        }

        public ObservableCollection<ColorItem> AvailableColors
        {
            get { return _availableColors; }
            set
            {
                _availableColors = value;
                ShowColors();
            }
        }

        public ObservableCollection<ColorItem> StandardColors
        {
            get { return _standardColors; }
            set
            {
                _standardColors = value;
                ShowColors();
            }
        }

        /// <summary>The drop-down shows the standard colours first, then the available ones.</summary>
        private void ShowColors()
        {
            ItemsSource = new CompositeCollection { new CollectionContainer { Collection = _standardColors }, new CollectionContainer { Collection = _availableColors } };
        }

        private static System.Drawing.Color ToDrawingColor(System.Windows.Media.Color color)
        {
            return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
        }
    }
}
