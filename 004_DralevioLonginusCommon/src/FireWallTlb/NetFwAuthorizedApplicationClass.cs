using System.Runtime.InteropServices;

namespace FireWallTlb
{
    /// <summary>
    /// The COM class behind NetFwAuthorizedApplication (ProgID HNetCfg.FwAuthorizedApplication); it exists on Windows only.
    /// </summary>
    [ComImport, Guid("EC9846B3-2762-4A6B-A214-6ACB603462D2")]
    public class NetFwAuthorizedApplicationClass
    {
    }
}
