/*
 * Turns the nesting of marker classes into dotted key strings. Each class under CtS and StC
 * derives from k_ClassPath of itself, so the inherited static members FN, FP and CN report that
 * class's own path. FN and CN both start from typeof(T).FullName, which joins namespace parts with
 * '.' and nested types with '+'. FN drops the namespace and turns '+' into '.', CN keeps only the
 * last segment, and FP adds a trailing dot to FN. Files builds its fixed prefixes once from FP and
 * appends an app name to them in its key methods; no mutable state is shared.
 */
using System;



namespace Dralevio.Longinus.Common.Blackboard
{
    /// <summary>
    /// T is the deriving class itself, so each closed type such as k_ClassPath&lt;CtS.VNC&gt; has
    /// its own static members, and their results depend only on T and not on any instance; nothing
    /// is cached, so each access reads FullName again.
    /// </summary>
    public class k_ClassPath<T>
    {
        #region Properties
        /// <summary>
        /// Full path for a nested class. E.g. for Blackboard.CtS.TorrentManager this would return CtS.TorrentManager
        /// </summary>
        public static string FN
        {
            get
            {
                var ls_FN = typeof(T).FullName;
                // The last '.' falls just before the outermost class, because everything nested
                // after it is joined with '+'; a type with no '.' in its full name gives -1, and
                // the whole name is kept.
                var li_IdxOffset = ls_FN.LastIndexOf('.');
                // Example: "Dralevio.Longinus.Common.Blackboard.CtS+TorrentManager+Port" gives
                // "CtS.TorrentManager.Port".
                var ls_Result = (li_IdxOffset != -1 ? ls_FN.Substring(li_IdxOffset + 1) : ls_FN).Replace('+', '.');
                return ls_Result;
            }
        }

        /// <summary>
        /// Prefix form of FN, e.g. "CtS.VNC.Server." for CtS.VNC.Server, so more text can be
        /// appended directly; Files builds its key prefixes from it.
        /// </summary>
        public static string FP
        {
            get { return FN + "."; }
        }

        /// <summary>
        /// The last part of the FN. E.g. for Blackboard.CtS.TorrentManager this would return TorrentManager.
        /// </summary>
        public static string CN
        {
            get
            {
                string ls_FN = typeof(T).FullName;
                // Searching for both separators returns the segment after the last one at any
                // nesting depth, e.g. "Port" from ...CtS+VNC+Server+Port. CN is not unique:
                // CtS.VNC.Repeater.Port and CtS.VNC.Server.Port both give "Port", and only FN
                // tells them apart.
                var li_IdxOffset = ls_FN.LastIndexOfAny(new[] { '+', '.' });
                // No separator at all means a type that is neither nested nor in a namespace,
                // whose full name is returned unchanged.
                if (li_IdxOffset == -1)
                {
                    return ls_FN;
                }

                return ls_FN.Substring(li_IdxOffset + 1);
            }
        }
        #endregion
    }


    /// <summary>
    /// Root of one key tree, whose FN is just "CtS"; StC declares classes with the same names
    /// (TorrentManager, MachineInfo, SiteCaster, VNC, ContentManagement), and their keys differ
    /// only in this root segment.
    /// </summary>
    public class CtS : k_ClassPath<CtS>
    {
        public class ContentManagement : k_ClassPath<ContentManagement>
        {
            /// <summary>
            /// Path to sync root folder for folder sync. E.g., used by SiteCaster to maintain the files it 
            /// periodically syncs with the device.
            /// </summary>
            public class SyncRootFolder : k_ClassPath<SyncRootFolder> { }

            public class Active : k_ClassPath<Active> { }

            public class FolderSync : k_ClassPath<FolderSync> { }
        }

        public class GeoLocation : k_ClassPath<GeoLocation> { }


        public class HeatMap : k_ClassPath<HeatMap>
        {
            public class Active : k_ClassPath<Active> { }
        }


        public class VNC : k_ClassPath<VNC>
        {
            public class Repeater : k_ClassPath<Repeater>
            {
                public class Port : k_ClassPath<Port> { }
            }

            public class Server : k_ClassPath<Server>
            {
                public class Port : k_ClassPath<Port> { }

                public class Password : k_ClassPath<Password> { }

                public class Available : k_ClassPath<Available> { }

                /// <summary>
                /// Determines whether the server should be restarted in maintenance mode the next time it starts 
                /// (setting will be reset after being used to false).
                /// </summary>
                public class MaintenanceModeOnStart : k_ClassPath<MaintenanceModeOnStart> { }
            }
        }

        public class SiteRemote : k_ClassPath<SiteRemote>
        {
            public class Config : k_ClassPath<Config>
            {
                public class Files : k_ClassPath<Files>
                {
                    /// <summary>
                    /// Inside Files, FP resolves to k_ClassPath&lt;Files&gt;.FP, so Meta is
                    /// "CtS.SiteRemote.Config.Files./m/"; Data and Features follow the same
                    /// pattern, and all three are computed once when Files is initialized.
                    /// </summary>
                    public static readonly string Meta = FP + @"/m/";
                    public static readonly string Data = FP + @"/d/";
                    public static readonly string Features = FP + @"/dcf/";

                    /// <summary>
                    /// Example: GetFileInfoKey("Shop") returns
                    /// "CtS.SiteRemote.Config.Files./m/Shop", and GetSetMethodKey("Shop") returns
                    /// the same with "/SetMethod" appended. A null app name concatenates as empty
                    /// and yields the bare prefix.
                    /// </summary>
                    public static string GetFileInfoKey(string as_AppName)
                    {
                        return Meta + as_AppName;
                    }

                    public static string GetSetMethodKey(string as_AppName)
                    {
                        return Meta + as_AppName + @"/SetMethod";
                    }

                    public static string GetContentKey(string as_AppName)
                    {
                        return Data + as_AppName;
                    }

                    public static string GetFeaturesKey(string as_AppName)
                    {
                        return Features + as_AppName;
                    }
                }
            }
        }

        public class TorrentManager : k_ClassPath<TorrentManager>
        {
            public class Torrents : k_ClassPath<Torrents> { }

            /// <summary>
            /// For extern changing, add the TorrentPort datamember to ?e_JobMethod.ConfigSetValuesInBlackboard.
            /// 
            /// TorrentPort = datamember; InboundPort = key
            /// </summary>
            public class Port : k_ClassPath<Port> { }

            public class PeerId : k_ClassPath<PeerId> { }
        }


        public class SiteKiosk : k_ClassPath<SiteKiosk>
        {
            public class SiteCash : k_ClassPath<SiteCash>
            {
                public class CashAmount : k_ClassPath<CashAmount> { }

                public class CashCurrency : k_ClassPath<CashCurrency> { }

                public class Info : k_ClassPath<Info> { }
            }
        }


        public class SiteCaster : k_ClassPath<SiteCaster>
        {
            public class Broadcast : k_ClassPath<Broadcast>
            {
                public class Errors : k_ClassPath<Errors> { }
            }
        }

        public class MachineInfo : k_ClassPath<MachineInfo>
        {
            public class IPv6Address : k_ClassPath<IPv6Address> { }
        }
    }


    /// <summary>
    /// Second root, so e.g. StC.TorrentManager.Port has FN "StC.TorrentManager.Port", distinct from
    /// the CtS one.
    /// </summary>
    public class StC : k_ClassPath<StC>
    {
        public class TorrentManager : k_ClassPath<TorrentManager>
        {
            public class Torrents : k_ClassPath<Torrents> { }

            /// <summary>
            /// For extern changing, add the TorrentPort datamember to ?e_JobMethod.ConfigSetValuesInBlackboard.
            /// 
            /// TorrentPort = datamember; InboundPort = key
            /// </summary>
            public class Port : k_ClassPath<Port> { }

            public class PeerId : k_ClassPath<PeerId> { }

            public class Peers : k_ClassPath<Peers> { }
        }


        public class ContentManagement : k_ClassPath<ContentManagement>
        {
            public class SyncFromDrive : k_ClassPath<SyncFromDrive> { }

            public class FolderSync : k_ClassPath<FolderSync> { }

            public class UseHttpDownload : k_ClassPath<UseHttpDownload> { }

            public class FileSyncDownloadFromSec : k_ClassPath<FileSyncDownloadFromSec> { }

            public class FileSyncDownloadToSec : k_ClassPath<FileSyncDownloadToSec> { }
        }

        public class MachineInfo : k_ClassPath<MachineInfo>
        {
            public class Id : k_ClassPath<Id> { }
            
            public class Name : k_ClassPath<Name> { }

            public class LocationInTreeview : k_ClassPath<LocationInTreeview> { }

            public class SupportInfo : k_ClassPath<SupportInfo> { }
        }

        public class TeamInfo : k_ClassPath<TeamInfo>
        {
            public class Name : k_ClassPath<Name> { }
        }


        public class SiteCaster : k_ClassPath<SiteCaster>
        {
            public class Broadcast : k_ClassPath<Broadcast>
            {
                public class Status : k_ClassPath<Status> { }
            }
        }


        public class VNC : k_ClassPath<VNC>
        {
            public class Repeater : k_ClassPath<Repeater>
            {
                public class ServerPort : k_ClassPath<ServerPort> { }

                public class ControllerPort : k_ClassPath<ControllerPort> { }
            }
        }

        public class Server : k_ClassPath<Server>
        {
            public class Version : k_ClassPath<Version> { }
        }

        public class Xmpp : k_ClassPath<Xmpp>
        {
            public class EnableCompression : k_ClassPath<EnableCompression> { }
        }
    }
}
