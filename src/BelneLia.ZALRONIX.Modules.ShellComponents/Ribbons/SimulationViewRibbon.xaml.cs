/*
 * Filters and reorders the palettes of the ribbon's four colour pickers once the tab first loads.
 * The area-colour picker's available and standard lists are the only source: entries with no
 * colour or zero alpha are dropped, the available colours are sorted, and each picker receives its
 * own new collection built from the same results.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BelneLia.ZALRONIX.Interfaces;
using Infragistics.Windows.Ribbon;
using Unity;
using Xceed.Wpf.Toolkit;

namespace BelneLia.ZALRONIX.Modules.ShellComponents.Ribbons
{
    /// <summary>
    /// Interaction logic for SimulationViewRibbon.xaml
    /// </summary>
    public partial class SimulationViewRibbon : RibbonTabItem
    {
        public SimulationViewRibbon()
        {
            InitializeComponent();
            Loaded += SimulationViewRibbon_Loaded;
        }

        private void SimulationViewRibbon_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing first makes the palette rework run only once, even if the tab is
            // loaded again after leaving and re-entering the visual tree.
            Loaded -= SimulationViewRibbon_Loaded;

            if (ColorPicker_AreaColor.AvailableColors != null && ColorPicker_AreaColor.AvailableColors.Count > 0)
            {
                // This query is lazy, so it is enumerated afresh for each of the four collections
                // below. It always reads the area picker's original list, captured here, so
                // replacing that list on the next line does not change what the other pickers get.
                // Sorting is by hue, then saturation, then brightness.
                var orderedAvailableColors = ColorPicker_AreaColor.AvailableColors.Where(x => x.Color != null && x.Color.Value.A != 0)
                    .OrderBy(x => x.Color.Value.GetHue())
                    .ThenBy(x => x.Color.Value.GetSaturation())
                    .ThenBy(x => x.Color.Value.GetBrightness());

                // Each picker gets a separate collection, so a change to one palette leaves the
                // others alone.
                ColorPicker_AreaColor.AvailableColors = new ObservableCollection<ColorItem>(orderedAvailableColors);
                ColorPicker_BarColor.AvailableColors = new ObservableCollection<ColorItem>(orderedAvailableColors);
                ColorPicker_LineColor.AvailableColors = new ObservableCollection<ColorItem>(orderedAvailableColors);
                ColorPicker_Strip.AvailableColors = new ObservableCollection<ColorItem>(orderedAvailableColors);

                // Standard colours are filtered only when the available list was non-empty;
                // otherwise all four pickers keep their original palettes untouched.
                if (ColorPicker_AreaColor.StandardColors != null && ColorPicker_AreaColor.StandardColors.Count > 0)
                {
                    IEnumerable<ColorItem> result = from x in ColorPicker_AreaColor.StandardColors
                                                    where x.Color != null && x.Color.Value.A != 0
                                                    select x;
                    ColorPicker_AreaColor.StandardColors = new ObservableCollection<ColorItem>(result);
                    ColorPicker_BarColor.StandardColors = new ObservableCollection<ColorItem>(result);
                    ColorPicker_LineColor.StandardColors = new ObservableCollection<ColorItem>(result);
                    ColorPicker_Strip.StandardColors = new ObservableCollection<ColorItem>(result);
                }
            }
        }
    }
}
