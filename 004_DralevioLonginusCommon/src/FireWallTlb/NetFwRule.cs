using System.Runtime.InteropServices;

namespace FireWallTlb
{
    /// <summary>
    /// A firewall rule (HNetCfg.FWRule); new NetFwRule() creates the COM object NetFwRuleClass and hands out its INetFwRule.
    /// </summary>
    [ComImport, Guid("AF230D27-BABA-4E42-ACED-F524F22CFCE2")]
    [CoClass(typeof(NetFwRuleClass))]
    public interface NetFwRule : INetFwRule
    {
    }
}
