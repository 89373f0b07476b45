// Stand-in for the maker's help integration and about dialog (BelneLia.HtmlHelp.HelpIntegration),
// which no package registry serves: opens help links, and shows the about values in a message box.
using System.Diagnostics;
using System.Windows;

namespace BelneLia.HtmlHelp.HelpIntegration
{
    public interface IHtmlHelpHelper
    {
        void HtmlHelpDisplayF1Link(string link);
    }

    /// <summary>Opens a help link with the program the system has for it.</summary>
    public class HtmlHelpHelper : IHtmlHelpHelper
    {
        public void HtmlHelpDisplayF1Link(string link)
        {
            Process.Start(link);
        }
    }

    public static class AspenHelpAbout
    {
        public static void ShowAboutDialog(string copyRight, string version, string buildNumber, string copyRightYearStart, string copyRightYearEnd)
        {
            MessageBox.Show(string.Format("{0}\n{1} ({2})\nCopyright © {3}-{4}", copyRight.Trim(), version, buildNumber, copyRightYearStart, copyRightYearEnd), "About");
        }
    }
}
