/*
 * Declares a tree of empty nested classes under Local, each deriving from k_ClassPath with its own
 * type as the generic argument. The classes add no state or logic beyond a few empty constructors,
 * so any behaviour of an entry comes from k_ClassPath. An entry differs from another only by its
 * type and its place in the nesting. That is why classes with the same simple name, such as
 * Client.HeatMap and Server.HeatMap, or Geolocation.Logging and PnPWatcher.Logging, are distinct
 * types. Code names an entry by its nested path, e.g. Local.Settings.Log.Level.
 */
using System;

namespace Dralevio.Longinus.Common.Blackboard
{
  /// <summary>
  /// Root of the tree; every class in this file is nested in it, including the ones after Settings
  /// whose indentation suggests otherwise.
  /// </summary>
  public class Local : k_ClassPath<Local>
  {
    /// <summary>
    /// Groups the three Application entries; they have no children of their own.
    /// </summary>
    public class Application : k_ClassPath<Application>
    {
      public class RunningApps : k_ClassPath<RunningApps> { };
      public class RunningTimeStamp : k_ClassPath<RunningTimeStamp> { };
      /// <summary>
      /// Der Pfad der laufenden Anwendung, wenn diese Selbstbedienungsanwendung ist, sonst leer
      /// </summary>
      public class SelfServicedRunningApp : k_ClassPath<SelfServicedRunningApp> { };
    }
    public class MobileModule : k_ClassPath<MobileModule> { };
    public class MobileSyncTask : k_ClassPath<MobileSyncTask> { };
    /// <summary>
    /// Groups client-side entries; HeatMap, Geolocation and PnPWatcher each add one more level of
    /// nested entries.
    /// </summary>
    public class Client : k_ClassPath<Client>
    {
      public class SessionEvents : k_ClassPath<SessionEvents> { };
      public class MaintenanceModeIsOn : k_ClassPath<MaintenanceModeIsOn> { };
      public class HeatMap : k_ClassPath<HeatMap>
      {
        public class ResolutionX : k_ClassPath<ResolutionX> { };
        public class ResolutionY : k_ClassPath<ResolutionY> { };
        public class Names : k_ClassPath<Names> { };
        public class FileInfos : k_ClassPath<FileInfos> { };
      };
      public class Geolocation : k_ClassPath<Geolocation>
      {
        public class ProtectionDelta : k_ClassPath<ProtectionDelta> { };
        public class UpdateLastPosition : k_ClassPath<UpdateLastPosition> { };
        public class Logging : k_ClassPath<Logging> { };
        public class UpdateIntervalInSeconds : k_ClassPath<UpdateIntervalInSeconds> { };
      };
      public class PnPWatcher : k_ClassPath<PnPWatcher>
      {
        /// <summary>
        /// The qualified argument PnPWatcher.Logging names this nested class, which an unqualified
        /// Logging here would also resolve to; neither form refers to Geolocation.Logging.
        /// </summary>
        public class Logging : k_ClassPath<PnPWatcher.Logging> { };
        public class IncludedDevices : k_ClassPath<PnPWatcher.IncludedDevices> { };
        public class ExcludedDevices : k_ClassPath<PnPWatcher.ExcludedDevices> { };
      };
    };
    public class ContentManagement : k_ClassPath<ContentManagement> { 
      public class FileSync : k_ClassPath<FileSync> { }
      /// <summary>
      /// Directory to write a log for a File Sync.
      /// </summary>
      public class SyncLog : k_ClassPath<SyncLog> { }
      public class JobsAreExecutedAfterSynchronisation : k_ClassPath<JobsAreExecutedAfterSynchronisation> {
        /// <summary>
        /// An empty public parameterless constructor, the same one C# supplies when none is
        /// declared, so removing it would not change how callers create the class.
        /// </summary>
        public JobsAreExecutedAfterSynchronisation() { }
      }
    };
    public class TorrentManager : k_ClassPath<TorrentManager>
    {
      public class Torrents : k_ClassPath<Torrents> { }
    };
    public class MachineTags : k_ClassPath<MachineTags> { };
    public class MachineInfo : k_ClassPath<MachineInfo>
    {
      public class Id : k_ClassPath<Id> { };
      public class NoLicenseSince : k_ClassPath<NoLicenseSince> { }
    }
    public class RemoteClient : k_ClassPath<RemoteClient>
    {
      public class OutgoingJobs : k_ClassPath<OutgoingJobs> { };
      public class IncomingJobs : k_ClassPath<IncomingJobs> { };
    }
    /// <summary>
    /// Groups configurable settings; it closes just before AlertSystem, so the classes after it sit
    /// directly in Local, not in Settings.
    /// </summary>
    public class Settings : k_ClassPath<Settings>
    {
      /// <summary>
      /// In bytes sent /received in a month !
      /// </summary>
      public class MonthlyMachineTransferLimitBytes : k_ClassPath<MonthlyMachineTransferLimitBytes> { };
      public class AlertInpaymentTimeoutMin : k_ClassPath<AlertInpaymentTimeoutMin> { };
      public class ConnectionIntervals : k_ClassPath<ConnectionIntervals>
      {
        /// <summary>
        /// This and the next three Maintenance entries each declare an empty public constructor
        /// that matches the one C# would supply.
        /// </summary>
        public class MaintenanceSec : k_ClassPath<MaintenanceSec>
        {
          public MaintenanceSec() { }
        };
        public class MaintenanceFromUtcSec : k_ClassPath<MaintenanceFromUtcSec>
        {
          public MaintenanceFromUtcSec() { }
        };
        public class MaintenanceToUtcSec : k_ClassPath<MaintenanceToUtcSec>
        {
          public MaintenanceToUtcSec() { }
        };
        public class MaintenanceEnabled : k_ClassPath<MaintenanceEnabled>
        {
          public MaintenanceEnabled() { }
        };
      };
      public class Log : k_ClassPath<Log>
      {
        public Log() { }
        public class Level : k_ClassPath<Level> { };
        public class IgnoredFacilities : k_ClassPath<IgnoredFacilities> { };
        public class AdditionFacilityFilterForViewer : k_ClassPath<AdditionFacilityFilterForViewer> { };
      };
      public class SynchronizeClientTime : k_ClassPath<SynchronizeClientTime> { };
      public class WriteSupportInfoInClientBlackboard : k_ClassPath<WriteSupportInfoInClientBlackboard> { };
      public class ActivateJobGrouping : k_ClassPath<ActivateJobGrouping> { };
      public class DisableDigitalSignagePlugin : k_ClassPath<DisableDigitalSignagePlugin> { };
      public class JobsRequiringUserIdleTimeoutInMin : k_ClassPath<JobsRequiringUserIdleTimeoutInMin> { };
      /// <summary>
      /// Holds the deepest entries in the file: Local.Settings.Machines.InsertInFolder.Config.Text
      /// and ParsedInfo sit six levels below the namespace.
      /// </summary>
      public class Machines : k_ClassPath<Machines>
      {
        public class DeleteAfterConectlessInWeek : k_ClassPath<DeleteAfterConectlessInWeek> { };
        public class InsertInFolder : k_ClassPath<InsertInFolder>
        {
          public class Enabled : k_ClassPath<Enabled> { };
          public class GarderenFormat : k_ClassPath<GarderenFormat> { };
          public class Config : k_ClassPath<Config>
          {
            public class Text : k_ClassPath<Text> { };
            public class ParsedInfo : k_ClassPath<ParsedInfo> { };
          };
        };
        public class MaxLogFileTermStorageInMonths : k_ClassPath<MaxLogFileTermStorageInMonths> { };
      };
      public class HideAbnormalProgramTerminationMessage : k_ClassPath<HideAbnormalProgramTerminationMessage> { };
      public class OnlyRepeaterVncConnection : k_ClassPath<OnlyRepeaterVncConnection> { };
      public class UseHttpDownload : k_ClassPath<UseHttpDownload> { };
      public class FileSyncDownloadFromSec : k_ClassPath<FileSyncDownloadFromSec> { };
      public class FileSyncDownloadToSec : k_ClassPath<FileSyncDownloadToSec> { };
      public class Umts : k_ClassPath<Umts>
      {
        public class ConfigAliveDays : k_ClassPath<ConfigAliveDays> { };
        public class ConfigAliveOffsetMinutes : k_ClassPath<ConfigAliveOffsetMinutes> { };
        public class DownloadFromMinutes : k_ClassPath<DownloadFromMinutes> { };
        public class DownloadToMinutes : k_ClassPath<DownloadToMinutes> { };
      }
      public class Xmpp : k_ClassPath<Xmpp>
      {
        public class EnableCompression : k_ClassPath<EnableCompression> { };
      }
      public class WellKnownFilters : k_ClassPath<WellKnownFilters> { };
    };
  /// <summary>
  /// Despite the indentation, this class and those after it up to TeamAppRoot are members of Local,
  /// because the brace just above closes Settings.
  /// </summary>
  public class AlertSystem : k_ClassPath<AlertSystem>
  {
      public class TimeOutAutoEntries : k_ClassPath<TimeOutAutoEntries> { }
    }
  public class SiteKiosk : k_ClassPath<SiteKiosk>
  {
      public class Sales : k_ClassPath<Sales>
      {
          public class Currency : k_ClassPath<Currency> { };
      };
    }
  public class SearchFilter : k_ClassPath<SearchFilter> { }
  /// <summary>
  /// Server-side entries; its HeatMap is a separate type from Client.HeatMap and is reached as
  /// Local.Server.HeatMap.
  /// </summary>
  public class Server : k_ClassPath<Server>
  {
      public class Address : k_ClassPath<Address> { };
      public class Activated : k_ClassPath<Activated> { };
      public class LSV : k_ClassPath<LSV> { };
      public class PingTime : k_ClassPath<PingTime> { };
      /// <summary>
      /// Within Server the simple name Version means this class and hides System.Version imported
      /// by the using directive; code nested in Server must write System.Version to reach the
      /// framework type.
      /// </summary>
      public class Version : k_ClassPath<Version> { };
      public class HeatMap : k_ClassPath<HeatMap> {
        public class TeamInfo : k_ClassPath<TeamInfo> { }
      }
      public class TestTeam : k_ClassPath<TestTeam> {
        public class TemplateUserId : k_ClassPath<TemplateUserId> { }
      }
    }
  /// <summary>
  /// Its only entry, ServerPort, is nested under Repeater, so its full path is
  /// Local.VNC.Repeater.ServerPort.
  /// </summary>
  public class VNC : k_ClassPath<VNC> {
      public class Repeater : k_ClassPath<Repeater> { 
        /// <summary>
          /// Current server port for VNC in repeater mode. Is set by client to the value which is going to be announced by the master. 
          /// If this key is not available the default port for repeater is taken 
          /// </summary>
        public class ServerPort : k_ClassPath<ServerPort> { }
    }
  }
  /// <summary>
  /// Unrelated to MobileModule and MobileSyncTask near the top of Local; the shared prefix does not
  /// group them.
  /// </summary>
  public class Mobile : k_ClassPath<Mobile>
  {
    public class AlertHash : k_ClassPath<AlertHash> { }
  }
    /// <summary>
    /// Specific config data for messenger applications
    /// </summary>
    public class Messenger : k_ClassPath<Messenger>
    {
        /// <summary>
        /// The port to send hello messages from messenger client to the messenger server
        /// </summary>
        public class ControllerUdpPort : k_ClassPath<ControllerUdpPort> { };
    }
    public class TeamAppRoot : k_ClassPath<TeamAppRoot> { };

  }
}
