using System;

namespace Dralevio.Longinus.Common
{
  /// <summary>
  /// Each single feature has its own bit, and the composite members below are ORs of those bits.
  /// </summary>
  [Flags]
  public enum ClientProductFeatures : ulong
  {
    None = 0UL,
    /// <summary>
    /// Unknown equals Int64.MaxValue, which sets bits 0 through 62, so it also matches every
    /// feature flag in a HasFlag test.
    /// </summary>
    Unknown = Int64.MaxValue,

    RemoteManagement = 0x0001,
    AppMonitoring = 0x0002,
    InputMonitoring = 0x0004,
    DesktopMonitoring = 0x0008,

    UserRestriction = 0x0010,
    WindowsShell = 0x0020,
    SystemMaintenance = 0x0040,
    PrinterManagement = 0x0080,

    Browser = 0x0100,
    EMailClient = 0x0200,
    DigitalSignagePlayer = 0x0400,
    PaymentOperations = 0x0800,

    TouchScreenKeyboard = 0x1000,
    InternetContentFilter = 0x2000,
    VideoMail = 0x4000,
    Telephony = 0x8000,

    Mobile = 0x100000,
    Tablet = 0x200000,

    UserMonitoring = AppMonitoring | InputMonitoring | DesktopMonitoring | UserRestriction,
    SystemMonitoring = SystemMaintenance | PrinterManagement,

    ThinClient = RemoteManagement | UserMonitoring | SystemMonitoring,
    DigitalSignageClient = ThinClient | DigitalSignagePlayer,
    RichClientStandard = ThinClient | WindowsShell | Browser | EMailClient | DigitalSignagePlayer,
    RichClientExtended = RichClientStandard | PaymentOperations | TouchScreenKeyboard | InternetContentFilter,
    /// <summary>
    /// PaymentOperations is listed twice here, which is harmless because OR-ing the same bit again
    /// changes nothing.
    /// </summary>
    RichClientUltimate = RichClientExtended | PaymentOperations | Telephony | VideoMail,
    /// <summary>
    /// PaymentOperations - 1 equals 0x07FF, so the mask covers every feature bit from
    /// RemoteManagement through DigitalSignagePlayer.
    /// </summary>
    RemoteClientStandardMask = PaymentOperations - 1,

    TabletClientStandard = Tablet | DigitalSignageClient | Browser | EMailClient
  }

  /// <summary>
  /// These ordinals are bit positions in ClientProductFeatures; for example Browser is 8 and its
  /// flag is 0x0100.
  /// </summary>
  public enum ClientProductFeature : byte
  {
    /// <summary>
    /// Entfernte Überwachung der Geräte wie Starten, Beenden und Logoff von Anwendungen, Herunterfahren des Computers
    /// </summary>
    RemoteManagement,
    /// <summary>
    /// Überwachung von Anwendungen
    /// </summary>
    AppMonitoring,
    /// <summary>
    /// Benutzereingabeüberwachung
    /// </summary>
    InputMonitoring,
    /// <summary>
    /// Entfernte Überwachung eines Desktop (VNC)
    /// </summary>
    DesktopMonitoring,

    /// <summary>
    /// Erzwingen von Anwendungen
    /// </summary>
    UserRestriction,
    /// <summary>
    /// Erzwingen und Steuerung der Windows Shell
    /// </summary>
    WindowsShell,
    /// <summary>
    /// Disk Update
    /// </summary>
    SystemMaintenance,
    /// <summary>
    /// Drucker Filter
    /// </summary>
    PrinterManagement,

    Browser,
    EMailClient,
    DigitalSignagePlayer,
    PaymentOperations,

    TouchScreenKeyboard,
    InternetContentFilter,

    VideoMail,
    Telephony,

    /// <summary>
    /// Mobile is set to 20 to match its flag 0x100000 (bit 20), which skips positions 16 to 19.
    /// </summary>
    Mobile = 20,
    Tablet
  }
}
