using System.Windows;

namespace BelneLia.ZALRONIX.Modules.ShellComponents.Ribbons
{
    /// <summary>
    /// Interaction logic for ResourcesRibbon.xaml
    /// </summary>
    public partial class ResourcesRibbon
    {
        public ResourcesRibbon()
        {
            // Builds the ribbon from its XAML; named elements are null before this call.
            InitializeComponent();
        }
    }
}
