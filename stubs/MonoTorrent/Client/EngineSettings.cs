// Stand-in for MonoTorrent (stubs/MonoTorrent): engine-wide settings.
namespace MonoTorrent.Client
{
  /// <summary>
  /// This stub has only these three settings, whereas MonoTorrent's EngineSettings also carries
  /// connection and speed limits.
  /// </summary>
  public class EngineSettings
  {
    public EngineSettings(string as_SavePath, int ai_ListenPort)
    {
      SavePath = as_SavePath;
      ListenPort = ai_ListenPort;
    }

    public string SavePath { get; set; }
    public int ListenPort { get; set; }
    public bool PreferEncryption { get; set; }
  }
}
