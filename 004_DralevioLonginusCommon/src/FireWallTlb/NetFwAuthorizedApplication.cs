using System.Runtime.InteropServices;

namespace FireWallTlb
{
    /// <summary>
    /// An authorized application entry (HNetCfg.FwAuthorizedApplication); new NetFwAuthorizedApplication() creates the COM object NetFwAuthorizedApplicationClass and hands out its INetFwAuthorizedApplication.
    /// </summary>
    [ComImport, Guid("B5E64FFA-C2C5-444E-A301-FB5E00018050")]
    [CoClass(typeof(NetFwAuthorizedApplicationClass))]
    public interface NetFwAuthorizedApplication : INetFwAuthorizedApplication
    {
    }
}
