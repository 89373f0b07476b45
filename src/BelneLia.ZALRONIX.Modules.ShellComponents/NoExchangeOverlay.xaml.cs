/*
 * Stands in as the exchange front page when no exchange is available. Its State is always
 * NotAvailable, and TheUI returns the overlay control itself for the shell to display.
 */
using System.Windows;
using BelneLia.Exchange.Launcher;

namespace BelneLia.ZALRONIX.Modules.ShellComponents
{
    /// <summary>
    /// Interaction logic for NoExchangeOverlay.xaml
    /// </summary>
    public partial class NoExchangeOverlay : IExchangeFrontPage
    {
        public NoExchangeOverlay()
        {
            InitializeComponent();
        }

        public event FrontPageStatusChangedHandler OnFrontPageStatusChangedEvent;

        public ExchangeFrontPageState State { get { return ExchangeFrontPageState.NotAvailable; } }

        public Visualisation.CommonShell.ScreenContentControl TheUI
        {
            get { return this; }
        }
    }
}
