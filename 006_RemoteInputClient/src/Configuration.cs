/*
 * Deserializes a JSON file into nested settings objects for session timing, connection access and
 * UI appearance, and field initializers supply the value for any key the JSON leaves out. The
 * static constructor loads Default once, from Config.json beside the executable, the first time
 * Config is used. A missing or malformed file therefore surfaces as a TypeInitializationException
 * on that use and on every later use of Config.
 */
using Newtonsoft.Json.Linq;
using System;
using System.IO;

namespace RemoteInput.Client
{
    public class ClientServerConfig
    {
        public int IdleTimeoutInSeconds;
        public int SessionDurationInSeconds;
        public string SessionEndedUrl;
    }
    
    public class Config
    {
        public ClientServerConfig ClientServer = new ClientServerConfig();
        public ConnectionConfig Connection = new ConnectionConfig();
        public UiConfig Ui = new UiConfig(); 
        public bool UseLegacySiteRemote = true;

        public static readonly Config Default;

        static Config()
        {
            Default = Load();
        }

        /// <summary>
        /// A relative path is resolved against the application's base directory.
        /// </summary>
        public static Config Load(string path = "./Config.json")
        {
            // Path.Combine returns an absolute path unchanged, so only relative paths pick up the
            // base directory. File and JSON errors propagate to the caller.
            return JObject.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path))).ToObject<Config>();
        }
    }

    public class ConnectionConfig
    {
        public string AccessToken;
    }

    public class UiConfig
    {
        public string BackgroundColor = "#fff";
        public float FontSize = 20F;
        public string ForegroundColor = "#000";
        public float MouseHighlightScale;
        public string MouseHighlightColor = "#f00";
        public string QrCodeColor = "#000";
        public string QrCodeIconFilePath;
        public int QrCodeErrorCorrectionLevel;
        public int QrCodeSize = 200;
        public int MarginLeftRight = 50;
        public int MarginTopBottom = 50;
        public bool StartLeft = true;
        public bool ShowMouseHighlight = false;
        public bool FixedQRCodeDisplay = false;
        public bool HideRemoteInputOnError = false;
        public bool StartTop = false;
    }
}
