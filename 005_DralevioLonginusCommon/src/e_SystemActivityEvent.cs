/*
 * System activity events with explicit values in numbered groups: system 0–7, user 10–17,
 * application 20–24, and maintenance or emergency screen 30–33.
 */
namespace Dralevio.Longinus.Common
{
  public enum e_SystemActivityEvent
  {
    Boot = 0,
    Reboot = 1,
    Shutdown = 2,
    StandBy = 3,
    StandByResume = 4,
    Crashed = 5,
    MonitorOn = 6,
    MonitorOff = 7,

    UserLogon = 10,
    UserLogoff = 11,
    UserUnlock = 12,
    UserLock = 13,
    UserIdle = 14,
    UserIdleResumed = 15,
    UserLogonRemotely = 16,
    UserLogoffRemotely = 17,

    AppStarted = 20,
    AppClosed = 21,
    AppIdle = 22,
    AppIdleResumed = 23,
    AppCrashed = 24,

    MaintenanceModeStarted = 30,
    MaintenanceModeStopped = 31,
    EmergencyScreenStarted = 32,
    EmergencyScreenStopped = 33,

    /// <summary>
    /// The Min/Max aliases name the first and last member of each group. A user event v satisfies
    /// UserMin &lt;= v &lt;= UserMax, i.e. 10 to 17. System events have two ranges, 0–7 and 30–33.
    /// A member added at a group's end needs its Max alias moved.
    /// </summary>
    SystemMin1 = Boot,
    SystemMax1 = MonitorOff,

    SystemMin2 = MaintenanceModeStarted,
    SystemMax2 = EmergencyScreenStopped,

    UserMin = UserLogon,
    UserMax = UserLogoffRemotely,

    AppMin = AppStarted,
    AppMax = AppCrashed

  }
}
