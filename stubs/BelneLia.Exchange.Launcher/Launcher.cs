// Stand-in for the aspenONE Exchange launcher (BelneLia.Exchange.Launcher), which no package registry serves,
// and for the Exchange server, which cannot be reached from here: the contracts the module uses, and a server
// that fails every request as an unreachable one does.
using System;
using System.Collections.Generic;
using System.Net;
using System.Windows;
using System.Windows.Media;
using BelneLia.Visualisation.CommonShell;

namespace BelneLia.Exchange.Launcher
{
    /// <summary>What the user looks for in the Exchange.</summary>
    public class StartContext
    {
        public string PurposeCodeName { get; set; }
        public string PurposeDisplayName { get; set; }
    }

    public enum Contenttypes
    {
        All
    }

    public interface IExchangeHost
    {
        void ActiveExchangeAndDoSearch(StartContext context);
        void LaunchAspenOne();
        void LaunchAspenOneConfigDialog();
        void CloseBackStage();
    }

    public enum ExchangeFrontPageState
    {
        NotAvailable,
        Available
    }

    public delegate void FrontPageStatusChangedHandler();

    public interface IExchangeFrontPage
    {
        event FrontPageStatusChangedHandler OnFrontPageStatusChangedEvent;
        ExchangeFrontPageState State { get; }
        ScreenContentControl TheUI { get; }
    }

    /// <summary>A file of the recent-files list.</summary>
    public class RecentItem
    {
        public string FilePath { get; set; }
        public DateTime FileModifiedTime { get; set; }
        public ImageSource FileImage { get; set; }
    }

    public interface IRecentList
    {
        Action<RecentItem> DefaultOpenAction { set; }
        void SetRecentList(List<RecentItem> recentItems);
    }

    /// <summary>The start-using panel: recent files, and the new and open actions.</summary>
    public interface IStartUsing : IRecentList
    {
        UIElement TheUI { get; }
        Action NewFileAction { set; }
        Action OpenOtherFileAction { set; }
    }

    /// <summary>
    /// The Exchange server. It cannot be reached from here, so each request fails as it would with the
    /// server unreachable.
    /// </summary>
    public static class ExchangeServer
    {
        public static IExchangeFrontPage GetFrontPage(string productName, string uiCulture)
        {
            throw Unreachable();
        }

        public static IEnumerable<string> Search(StartContext context)
        {
            throw Unreachable();
        }

        private static WebException Unreachable()
        {
            return new WebException("Unable to connect to the aspenONE Exchange server.", WebExceptionStatus.ConnectFailure);
        }
    }
}
