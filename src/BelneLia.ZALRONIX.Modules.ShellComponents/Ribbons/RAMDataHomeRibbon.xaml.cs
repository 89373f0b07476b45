/*
 * Code-behind for a ribbon tab that only loads its XAML-defined layout and adds no handlers or
 * state here.
 */
using System.Windows;
using System.Windows.Controls;
using BelneLia.ZALRONIX.Infrastructure.Events;
using BelneLia.ZALRONIX.Infrastructure.Helpers;
using Infragistics.Windows.Ribbon;

namespace BelneLia.ZALRONIX.Modules.ShellComponents.Ribbons
{
    public partial class RAMDataHomeRibbon : RibbonTabItem
    {
        public RAMDataHomeRibbon()
        {
            InitializeComponent();
        }
    }
}
