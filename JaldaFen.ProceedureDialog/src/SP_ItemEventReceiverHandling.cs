using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Workflow;

namespace JaldaFen.ProceedureDialog
{
    /// <summary>
    /// List Item Events
    /// </summary>
    public class SP_ItemEventReceiverHandling : SPItemEventReceiver
    {
        /// <summary>
        /// This bypass the event firing mechanism
        /// </summary>
        public void DisableEventFiring()
        {
            // Calls the base method, which turns off event firing for item changes made afterwards
            // on this thread, until EnableEventFiring is called.
            base.DisableEventFiring(); 
        }

        /// <summary>
        /// This re-enables the event firing mechanism
        /// </summary>
        public void EnableEventFiring()
        {
            // Must follow every DisableEventFiring call, or later item changes on this thread
            // raise no events.
            base.EnableEventFiring(); 
        }
    }
}
