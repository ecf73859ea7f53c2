using System.Runtime.InteropServices;

namespace FireWallTlb
{
    /// <summary>
    /// The COM class behind NetFwMgr (ProgID HNetCfg.FwMgr); it exists on Windows only.
    /// </summary>
    [ComImport, Guid("304CE942-6E39-40D8-943A-B913C40C9CD4")]
    public class NetFwMgrClass
    {
    }
}
