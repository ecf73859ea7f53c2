/*
 * Log message types numbered in blocks: each product or area starts at an explicit base and the
 * following members count up by one. For example, SiteKioskStarted is 1001, MaintenanceModeStopped
 * is 1027, ACOSSmartCard is 2101 and MicrocoinTL4 is 2118. Inserting a member in the middle of a
 * block shifts every later value in it. A block that grows past the next base would repeat its
 * numbers, which C# accepts without error.
 */
namespace Dralevio.Longinus.Common
{
  public enum e_LogMessageType
  {
    Generic = 0,

    SiteKioskGeneric = 1000,
    SiteKioskStarted,
    SiteKioskClosed,
    SiteKioskCrashed,
    Navigation,
    FrameNavigation,
    SessionEnd,
    SessionBegin,
    Printer,
    EMail,
    DialUpGeneric,
    DialUpConnected,
    DialUpDisconnected,
    Script,
    CustomEvent,
    EmergencyReboot,
    StandBy,
    StandByResume,
    MonitorOff,
    MonitorOn,
    HeatMapHitPoint,
    HeatMapUrlOpened,
    GeoLocation,
    PnPWatcher,
    EmergencyScreenStarted,
    EmergencyScreenStopped,
    MaintenanceModeStarted,
    MaintenanceModeStopped,

    SiteSkinGeneric = 1100,

    SiteCashGeneric = 2000,
    SiteCashStarted,
    SiteCashClosed,
    SiteCashSessionBegin,
    SiteCashSessionEnd,
    SiteCashCredit,
    SiteCashDebit,
    SiteCashClearance,
    SiteCashCashAmount,

    SiteCashDevicesGeneric = 2100,
    ACOSSmartCard,
    EMP800,
    PCCredit,
    DummyDevice,
    GlobalBill,
    SiteCafe,
    CCTalk,
    CodeAccess,
    MMICoinCollector,
    SmileyNV4,
    HW200USB,
    CreditCard,
    MobilHandel,
    AVTKrone,
    TimeLimitter,
    Azkoyen,
    LoeweIOCard,
    MicrocoinTL4,

    SiteCoachGeneric = 3000,

    SiteDogGeneric = 4000,

    SiteCamGeneric = 5000,

    SiteRemoteGeneric = 6000,
    SiteRemoteStartup,
    SiteRemoteShutdown,
    SiteRemoteInvalidTime,
    SiteRemoteTrafficExceeded,
    SiteRemoteLicenseExceeded,
    SiteRemoteLogLimiter,
    SiteRemoteErrorLimiter,
    SiteRemoteMachineTimeout,
    SiteRemoteKioskNotRunning,

    /// <summary>
    /// RemoteClientStartup is 7000, RemoteClientShutdown 7001 and SystemActivityEvent 7002;
    /// ApplicationStarted then jumps to 7005, leaving 7003 and 7004 unused.
    /// </summary>
    RemoteClientStartup = 7000,
    RemoteClientShutdown,
    SystemActivityEvent,
    ApplicationStarted = 7005,
    ApplicationClosed = 7006,

    /// <summary>
    /// Synchronization events run from 8000 to 8004 by implicit increment.
    /// </summary>
    SynchronizationStarted = 8000,
    SynchronizationFinished,
    SynchronizationSuspended,
    SynchronizationResumed,
    SynchronizationStopped,

    /// <summary>
    /// SiteCaster events run from 9000 for SiteCasterGeneric to 9006 for SiteCasterBroadcastLoaded.
    /// </summary>
    SiteCasterGeneric = 9000,
    SiteCasterContentPlaying,
    SiteCasterContentStopped,
    SiteCasterCampaignLoaded,
    SiteCasterChannelLoaded,
    SiteCasterContentLoaded,
    SiteCasterBroadcastLoaded
  }
}
