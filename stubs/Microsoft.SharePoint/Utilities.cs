// Stand-in for SharePoint's server object model (Microsoft.SharePoint.dll), written from this
// project's callers: item event receivers and SPUtility. The in-memory farm runs no event
// receivers, so no item change raises an event that could be switched off.
using System;
using System.Globalization;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// Base of the event receivers; switches event firing for the current thread.
    /// </summary>
    public abstract class SPEventReceiverBase
    {
        /// <summary>
        /// Item changes made afterwards on this thread raise no events (none are raised here).
        /// </summary>
        protected void DisableEventFiring()
        {
        }

        /// <summary>
        /// Item changes made afterwards on this thread raise events again (none are raised here).
        /// </summary>
        protected void EnableEventFiring()
        {
        }
    }

    /// <summary>
    /// Receives the events of list items.
    /// </summary>
    public class SPItemEventReceiver : SPEventReceiverBase
    {
    }
}

namespace Microsoft.SharePoint.Utilities
{
    /// <summary>
    /// Helpers of the server object model.
    /// </summary>
    public static class SPUtility
    {
        /// <summary>
        /// The date and time in the ISO 8601 form list batches take ("2010-05-31T14:05:00Z"),
        /// written as given, without a time zone conversion.
        /// </summary>
        public static string CreateISO8601DateTimeFromSystemDateTime(DateTime dtLocal)
        {
            return dtLocal.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
        }
    }
}
