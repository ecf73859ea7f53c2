using System.Runtime.InteropServices;

namespace FireWallTlb
{
    /// <summary>
    /// Windows Firewall manager (HNetCfg.FwMgr); new NetFwMgr() creates the COM object NetFwMgrClass and hands out its INetFwMgr.
    /// </summary>
    [ComImport, Guid("F7898AF5-CAC4-4632-A2EC-DA06E5111AF2")]
    [CoClass(typeof(NetFwMgrClass))]
    public interface NetFwMgr : INetFwMgr
    {
    }
}
