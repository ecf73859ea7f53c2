using System.Runtime.InteropServices;

namespace FireWallTlb
{
    /// <summary>
    /// Firewall policy of Vista and later (HNetCfg.FwPolicy2); new NetFwPolicy2() creates the COM object NetFwPolicy2Class and hands out its INetFwPolicy2.
    /// </summary>
    [ComImport, Guid("98325047-C671-4174-8D81-DEFCD3F03186")]
    [CoClass(typeof(NetFwPolicy2Class))]
    public interface NetFwPolicy2 : INetFwPolicy2
    {
    }
}
