namespace Dralevio.Longinus.Common
{
  /// <summary>
  /// The codes are not contiguous: 5, 9 and 0x0A are unassigned, and JobException sits far apart at
  /// 4000.
  /// </summary>
  public enum e_JobResult
  {
    /// <summary>
    /// Unvollständige Jobinfo
    /// </summary>
    IncompleteJobInfo = 0x00000001,
    /// <summary>
    /// Konnte Datei nicht öffnen
    /// </summary>
    CouldNotAllocFile = 0x00000002,
    /// <summary>
    /// Konnte Datei nicht verschieben
    /// </summary>
    CouldNotMoveFile = 0x00000003,
    /// <summary>
    /// Keine aktive Sitzung vorhanden
    /// </summary>
    NoActiveSession = 0x00000004,
    /// <summary>
    /// Der Eintrag wurde nicht gefunden
    /// </summary>
    FileNotFound = 0x00000006,
    /// <summary>
    /// Konnte Datei nicht isolieren
    /// </summary>
    IsolationCopyFailed = 0x00000007,
    /// <summary>
    /// Datei konnte nicht geöffnet werden
    /// </summary>
    OpenFileFailed = 0x00000008,
    /// <summary>
    /// Abrufanforderung ungültig
    /// </summary>
    RequestOutOfRange = 0x0000000B,
    /// <summary>
    /// Operation Copy ist fehlgeschlagen
    /// </summary>
    CopyFailed = 0x0000000C,
    /// <summary>
    /// Operation Move ist fehlgeschlagen
    /// </summary>
    MoveFailed = 0x0000000D,
    /// <summary>
    /// Operation Delete ist fehlgeschlagen
    /// </summary>
    DeleteFailed = 0x0000000E,
    /// <summary>
    /// Unbekannte Aktion
    /// </summary>
    InvalidAction = 0x0000000F,
    /// <summary>
    /// Alias exisitiert bereits
    /// </summary>
    FileExists = 0x00000010,
    /// <summary>
    /// Konnte Datei-Pfader-Zuordnung nicht anlegen
    /// </summary>
    CreateLocatorFailed = 0x00000011,
    /// <summary>
    /// Server nicht erreichbar
    /// </summary>
    ServerNotAvailable = 0x00000012,
    /// <summary>
    /// Ungültige Abfrage
    /// </summary>
    InvalidQuery = 0x00000013,
    /// <summary>
    /// SiteKiosk Instanzerzeugung fehlgeschlagen
    /// </summary>
    InstanceCreationFailed = 0x00000014,
    /// <summary>
    /// Kommunikation mit der SiteKiosk-Instanz konnte nicht initilisiert werden
    /// </summary>
    InitFailed = 0x00000015,
    /// <summary>
    /// Kiosk Program nicht aktiv, obwohl dies von Standardkonfiguration erwartet wird
    /// </summary>
    NoSiteKiosk = 0x00000016,
    /// <summary>
    /// Attachen an Proces fehlgeschlagen
    /// </summary>
    AttachSiteKioskFailed = 0x00000017,
    /// <summary>
    /// Skriptfehler, wird via SiteKiosk Callback gesetzt.
    /// </summary>
    ScriptError = 0x00000018,
    /// <summary>
    /// Konnte Ziel-Kiosk Programm nicht beenden
    /// </summary>
    TerminatingFailed = 0x00000019,
    /// <summary>
    /// Objekt mit angegebenen ProgId ist nicht in Systemregistry vorhanden.
    /// </summary>
    ProgIDNotFound = 0x0000001a,
    /// <summary>
    /// Objekt mit angegebenen CLSID ist nicht in Systemregistry vorhanden.
    /// </summary>
    CLSIDNotFound = 0x0000001b,
    /// <summary>
    /// Starten des Prozesses mit CreateProcess fehlgeschlagen.
    /// </summary>
    StartProcessFailed = 0x0000001c,
    /// <summary>
    /// Aufruf von GetExitCodeProcess fehlgeschlagen
    /// </summary>
    GetExitCodeFailed = 0x0000001d,
    /// <summary>
    /// Allgemeiner Prozessfehler.
    /// </summary>
    ProcessFailed = 0x0000001e,
    /// <summary>
    /// Prozess wurde durch TerminateProcess-Aufruf beendet.
    /// </summary>
    ProcessTerminated = 0x0000001f,
    /// <summary>
    /// Kommando entweder nicht archiviert oder im gegebenen Kontext unzulässig
    /// </summary>
    InvalidCommand = 0x00000020,
    /// <summary>
    /// Archives Kommando ist bei der Ausführung geplatzt
    /// </summary>
    CommandFailed = 0x00000021,
    /// <summary>
    /// Verzeichnis  konnte nicht angelegt werden.
    /// </summary>
    CreateDirFailed = 0x00000022,
    /// <summary>
    /// Zugriff verweigert
    /// </summary>
    NoAccess = 0x00000023,
    /// <summary>
    /// Relative Pfad mit .. verweigert aus Sicherheitsgründen
    /// </summary>     
    RelativePathRejected = 0x00000024,
    /// <summary>
    /// Ressource unter angegebener Url nicht gefunden
    /// </summary>
    UrlNotFound = 0x00000025,
    /// <summary>
    /// Job Timeout
    /// </summary>
    Timeout = 0x00000026,
    /// <summary>
    /// Job auf Clientseite ist mit einer Ausnahme beendet worden.
    /// </summary>
    JobException = 4000
  }

  /// <summary>
  /// ErrorAll is 0xFF, which also covers bits beyond ErrorCode and ErrorMsg.
  /// </summary>
  public enum e_JobResultMask
  {
    ErrorNone = 0x00000000,
    ErrorCode = 0x00000001,
    ErrorMsg = 0x00000002,
    ErrorAll = 0x000000FF
  }
}
