/*
 * Manages inbound allow rules for an application through the INetFwPolicy2 rule collection of the
 * Windows Firewall, with each public operation handling a pair of rules, one TCP and one UDP. The
 * add, remove and lookup helpers build rule names the same way, so the three formats must stay
 * identical for rules to be found again. Because the class lists IFirewallHelper again in its base
 * list, calls through that interface reach the methods here rather than the base class's
 * authorized-application versions.
 */
using FireWallTlb;

namespace Dralevio.Longinus.Common.Networking
{
    /// <summary>
    /// Helper class for dealing with the Windows Firewall on Windows Vista or later.
    /// </summary>
    public partial class k_FirewallHelperEx : k_FirewallHelper, IFirewallHelper2, IFirewallHelper
    {
        #region Constants

        // Network Firewall Edge Traversal Types
        private const int NET_FW_EDGE_TRAVERSAL_TYPE_DENY = 0;
        private const int NET_FW_EDGE_TRAVERSAL_TYPE_ALLOW = 1;
        private const int NET_FW_EDGE_TRAVERSAL_TYPE_DEFER_TO_APP = 2;
        private const int NET_FW_EDGE_TRAVERSAL_TYPE_DEFER_TO_USER = 3;

        #endregion

        #region Fields

        private INetFwPolicy2 mk_Policy;

        #endregion

        /// <summary>
        /// The policy is created on first access and cached in mk_Policy, so every call on one
        /// instance shares a single policy object.
        /// </summary>
        private INetFwPolicy2 Policy
        {
            get
            {
                if (mk_Policy == null)
                {
                    mk_Policy = (INetFwPolicy2)new NetFwPolicy2();
                }

                return mk_Policy;
            }
        }

        private void AddException(string as_ApplicationName, string as_ProcessImageFileName, bool ab_EdgeTraversal, NET_FW_IP_PROTOCOL_ ae_ProtocolType, NET_FW_PROFILE_TYPE2_ ae_Profiles = NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_ALL)
        {
            INetFwRule k_Rule = (INetFwRule)new NetFwRule();

            string ls_ProtoType;
            // Maps the protocol to the label used in the rule name and description. Any value
            // other than TCP or UDP gets the combined label TCP/UDP, though the public methods
            // here only pass TCP or UDP.
            switch (ae_ProtocolType)
            {
                case NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP:
                    ls_ProtoType = "TCP";
                    break;
                case NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_UDP:   
                    ls_ProtoType = "UDP"; 
                    break;
                default: 
                    ls_ProtoType = "TCP/UDP"; 
                    break;
            }

            // For application MyApp and TCP this gives "MyApp: inbound TCP traffic", the exact
            // name that RemoveException and HasException rebuild to find the rule.
            k_Rule.Name = as_ApplicationName + ": inbound " + ls_ProtoType + " traffic";
            k_Rule.Description = "Allow "+as_ApplicationName+" to receive \r\ninbound traffic for "+ls_ProtoType+" protocol from remote machines located within your network as well as \r\nfrom the Internet (i.e from outside of your Edge device like Firewall or NAT)";
            k_Rule.Grouping = "SiteRemote Client";
            k_Rule.Direction = NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_IN;
            k_Rule.Action = NET_FW_ACTION_.NET_FW_ACTION_ALLOW;
            k_Rule.ApplicationName = as_ProcessImageFileName;
            // Protocol and Profiles take the enum values as integers. The profile default covers
            // all profiles.
            k_Rule.Protocol = (int)ae_ProtocolType;
            k_Rule.Profiles = (int)ae_Profiles;
            k_Rule.Enabled = true;

            // When the rule object supports INetFwRule2, its edge traversal is set to defer to the
            // application whatever ab_EdgeTraversal says. Only the older interface uses the
            // boolean directly.
            INetFwRule2 k_R2 = k_Rule as INetFwRule2;
            if (k_R2 != null)
            {
                k_R2.EdgeTraversalOptions = NET_FW_EDGE_TRAVERSAL_TYPE_DEFER_TO_APP;
            }
            else
            {
                k_Rule.EdgeTraversal = ab_EdgeTraversal;
            }

            Policy.Rules.Add(k_Rule);
        }

        private void RemoveException(string as_ApplicationName, NET_FW_IP_PROTOCOL_ ae_ProtocolType)
        {
            string ls_ProtoType;
            switch (ae_ProtocolType)
            {
                case NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP:
                    ls_ProtoType = "TCP";
                    break;
                case NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_UDP:
                    ls_ProtoType = "UDP";
                    break;
                default:
                    ls_ProtoType = "TCP/UDP";
                    break;
            }

            string ls_RuleName = as_ApplicationName + ": inbound " + ls_ProtoType + " traffic";
            // Removes by rule name, which covers only the rule for this one protocol, so the
            // public RemoveException calls it once per protocol.
            Policy.Rules.Remove(ls_RuleName);
        }

        private bool HasException(string as_ApplicationName, NET_FW_IP_PROTOCOL_ ae_ProtocolType)
        {
            string ls_ProtoType;
            switch (ae_ProtocolType)
            {
                case NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP:
                    ls_ProtoType = "TCP";
                    break;
                case NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_UDP:
                    ls_ProtoType = "UDP";
                    break;
                default:
                    ls_ProtoType = "TCP/UDP";
                    break;
            }

            string ls_RuleName = as_ApplicationName + ": inbound " + ls_ProtoType + " traffic";
            // Looks the rule up by name. The public caller wraps this in a try block, so any
            // exception from the lookup is reported as no exception present.
            return (Policy.Rules.Item(ls_RuleName) != null);
        }

        #region IFirewallHelper Members

        /// <seealso cref="IFirewallHelper.AddException(string,string)"/>
        public void AddException(string as_ApplicationName, string as_ProcessImageFileName)
        {
            // Adds two rules, TCP first and then UDP, for all profiles. If the second add throws,
            // the TCP rule stays in place.
            AddException(as_ApplicationName, as_ProcessImageFileName, true, NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP, NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_ALL);
            AddException(as_ApplicationName, as_ProcessImageFileName, true, NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_UDP, NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_ALL);
        }

        /// <seealso cref="IFirewallHelper.HasException"/>
        public bool HasException(string as_ApplicationName)
        {
            try
            {
                bool lb_Tcp = HasException(as_ApplicationName, NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP);
                bool lb_Udp = HasException(as_ApplicationName, NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_UDP);
                // Both rules must exist; with only the TCP rule present, the result is false.
                return (lb_Tcp && lb_Udp);
            }
            catch
            {
                return false;
            }
        }

        /// <seealso cref="IFirewallHelper.RemoveException"/>
        public void RemoveException(string as_ApplicationName)
        {
            RemoveException(as_ApplicationName, NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP);
            RemoveException(as_ApplicationName, NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_UDP);
        }

        #endregion

        #region IFirewallHelper2 Members

        /// <seealso cref="IFirewallHelper2.AddException(string,string,ExceptionProfiles)"/>
        public void AddException(string as_ApplicationName, string as_ProcessImageFileName, ExceptionProfiles ae_Profiles)
        {
            // The ExceptionProfiles value is cast by number, so its members are taken as
            // NET_FW_PROFILE_TYPE2_ bit values for both rules.
            AddException(as_ApplicationName, as_ProcessImageFileName, true, NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP, (NET_FW_PROFILE_TYPE2_)ae_Profiles);
            AddException(as_ApplicationName, as_ProcessImageFileName, true, NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_UDP, (NET_FW_PROFILE_TYPE2_)ae_Profiles);
        }

        #endregion
    }
}
