/*
 * Numbers tree icons and action entries consecutively from zero, so each member's integer equals
 * its position in the list.
 */
namespace IxmeZo.Utility.SANConfig.SANConfigApp
{
  public enum TreeIconValues : int
  {
    K2UnconfIcon,
    K2ConfIcon,
    K2OfflineIcon,
    SwitchUnconfIcon,
    SwitchConfIcon,
    SwitchOfflineIcon,
    MXUnconfIcon,
    MXConfIcon,
    MXOfflineIcon,
    IscsiClientUnconfIcon,
    IscsiClientConfIcon,
    IscsiClientOfflineIcon,
    PageIcon,
    SanIcon,
    /// <summary>
    /// Action members begin here at value 14.
    /// </summary>
    ConnectSanAction,
    RenameSanAction,
    RemoveSanAction,
    AddDeviceAction,
    ConfigureAction,
    RemoveDeviceAction,
    RebootAction,
    ShutdownAction,
    LaunchSMAction,
    LaunchSvrDAction,
    /// <summary>
    /// Inserting a member above shifts every later value.
    /// </summary>
    FCSwitchUnconfIcon,
    FCSwitchConfIcon,
    FCSwitchOfflineIcon,
    iSCSIPortAssignmentsIcon,
    MacUnconfIcon,
    MacConfIcon,
    MacOfflineIcon
  }
}
