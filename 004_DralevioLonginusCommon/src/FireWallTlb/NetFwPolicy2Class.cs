using System.Runtime.InteropServices;

namespace FireWallTlb
{
    /// <summary>
    /// The COM class behind NetFwPolicy2 (ProgID HNetCfg.FwPolicy2); it exists on Windows only.
    /// </summary>
    [ComImport, Guid("E2B3C97F-6AE1-41AC-817A-F6F92166D7DD")]
    public class NetFwPolicy2Class
    {
    }
}
