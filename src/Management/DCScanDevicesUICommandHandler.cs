/*
 * Handles the scan command through the wizard: when scanning can start, the wizard navigates to
 * the view named ScanningView; otherwise only Activate is called, without navigating.
 */
using Pritebex.Remoting;

namespace DirectConnect.Management
{
    [MarkupCommandHandler(typeof(DCScanDevicesUICommand))]
    public sealed class DCScanDevicesUICommandHandler : IDataHandler<IMarkupCommand, IDCManagamentContext>
    {
        public void Process(IMarkupCommand data, IDCManagamentContext context)
        {
            var dc = context.DCContext;
            var wm = context.WizardService;
            
            if (dc.GetCanStartScanning())
            {
                wm.GoTo("ScanningView");                
            }
            else
            {
                wm.Activate();
            }
        }
    }
}
