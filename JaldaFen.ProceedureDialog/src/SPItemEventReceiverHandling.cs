/*
 * Exposes the inherited SharePoint item-receiver switches that turn event firing off and on as
 * public methods callable from outside.
 */
namespace JaldaFen.ProceedureDialog
{
    public class SPItemEventReceiverHandling : Microsoft.SharePoint.SPItemEventReceiver
    {
        public SPItemEventReceiverHandling()
        {
        }

        public void DisableEventFiring()
        {
            // The base prefix is needed because an unqualified call would resolve to this method
            // and recurse endlessly.
            base.DisableEventFiring();
        }

        public void EnableEventFiring()
        {
            base.EnableEventFiring();
        }  
    }
}
