using System.Windows;

namespace BelneLia.ZALRONIX.Infrastructure.Windows
{
    /// <summary>Asks for the language of a new case's key routines.</summary>
    public partial class ZALRONIXCodeSelectionWindow : Window
    {
        public ZALRONIXCodeSelectionWindow()
        {
            InitializeComponent();
        }

        /// <summary>The chosen language: 0 Visual Basic, 1 C#.</summary>
        public int LanguageSelection
        {
            get { return xamlCSharp.IsChecked == true ? 1 : 0; }
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
