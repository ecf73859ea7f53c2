using System.Runtime.InteropServices;

namespace FireWallTlb
{
    /// <summary>
    /// The COM class behind NetFwRule (ProgID HNetCfg.FWRule); it exists on Windows only.
    /// </summary>
    [ComImport, Guid("2C5BC43E-3369-4C33-AB0C-BE9469677AF4")]
    public class NetFwRuleClass
    {
    }
}
