/*
 * Names the pending action a MonitoredKey records in ActionNeeded.
 */
namespace FBWFMgrUtil
{
    enum MonitoredKeyAction
    {
        /// <summary>
        /// The MonitoredKey constructor starts every key here.
        /// </summary>
        None,
        Add,
        Remove
    }
}
