/*
 * Implements the exchange host by forwarding a search request, with its start context, to the
 * document's ALAMarketCommand. The launch, config-dialog and back-stage methods have empty bodies
 * and do nothing when called.
 */
using BelneLia.Exchange.Launcher;

namespace BelneLia.ZALRONIX.Modules.ShellComponents
{
    public class ExchangeHost : IExchangeHost
    {
        private readonly ZALRONIXDocument _ZALRONIXDoc;

        public ExchangeHost( ZALRONIXDocument ZALRONIXDoc)
        {
            _ZALRONIXDoc = ZALRONIXDoc;
        }

        public void ActiveExchangeAndDoSearch(StartContext context)
        {
            _ZALRONIXDoc.ALAMarketCommand.Execute(context);
        }

        public void LaunchAspenOne()
        {
            
        }

        public void LaunchAspenOneConfigDialog()
        {
        }


        public void CloseBackStage()
        {
          
        } 
    }
}
