/*
 * Describes the running application and its host machine for path and variable expansion. The
 * application's identity comes from the entry assembly, or else the calling assembly, and from an
 * AppDomainSetup object. That object's ApplicationBase, ConfigurationFile and LicenseFile back the
 * path properties. The OS description, UAC state and 32-on-64 state are computed on first use and
 * then cached. Named $(...) variables resolve through TryGetVariable, which ExpandVariables and
 * ExpandPath use to rewrite strings, and several path getters expand their stored value on every
 * read. Process environment variables are handled separately through System.Environment.
 */
using System;
using System.IO;
using Microsoft.Win32;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Collections.Generic;
using System.Security.Principal;
using System.Security;
using System.Runtime.InteropServices;

using Dralevio.Common.Diagnostics;
using Dralevio.Common.Win32Api;
using Environment = System.Environment;
using AppDomain = System.AppDomain;
using String = System.String;

namespace Dralevio.Common
{
   #region Class k_EnvironmentDescription
   public class k_EnvironmentDescription : IEditableEnvironmentDescription
   {
      #region Data Members
      private readonly Assembly _appAssembly;
      private readonly AppDomainSetup _appDomainSetup;
      private string _companyName;
      private string _productName;
      private Version _productVersion;
      /// <summary>
      /// Null means not yet determined. The getters fill these on first read and return the cached
      /// value afterwards.
      /// </summary>
      private bool? _isUACEnabled;
      private bool? _isRunnning32On64;
      private k_OperatingSystem _operatingSystem;
      /// <summary>
      /// Created lazily by UserVariables. The dictionary instance is also the lock object for every
      /// user-variable operation.
      /// </summary>
      private volatile Dictionary<string, string> _userVariables;
      private string _appCommonDataDirectory;
      #endregion

      #region Operations
      /// <summary>
      /// Returns the first attribute of type T on the assembly, without inherited ones. On false,
      /// attribute is null.
      /// </summary>
      private static bool TryFindAssemblyAttribute<T>(Assembly appAssembly, out T attribute) where T : Attribute
      {
         object[] attrs = appAssembly.GetCustomAttributes(typeof(T), false);

         for (int i = 0; i != attrs.Length; ++i)
         {
            attribute = attrs[i] as T;
            if (attribute != null)
            {
               return true;
            }
         }

         attribute = null;

         return false;
      }

      /// <summary>
      /// Resolves the folder through SHGetKnownFolderPath using the GUID that SpecialFolderIds maps
      /// it to. A nonzero HRESULT is raised as an exception. The native string is copied into a
      /// managed string before FreeCoTaskMem releases it, so the returned value stays valid.
      /// </summary>
      private static string GetDirectoryVista(SpecialFolder folder)
      {
         Guid lk_FolderId = SpecialFolderIds.FromSpecialFolder(folder);
         IntPtr lkp_Path;
         int li_Result = Shell32Lib.SHGetKnownFolderPath(ref lk_FolderId, 0, IntPtr.Zero, out lkp_Path);

         if (li_Result != 0)
         {
            Marshal.ThrowExceptionForHR(li_Result);
         }

         string ls_Path = Marshal.PtrToStringUni(lkp_Path);
         Marshal.FreeCoTaskMem(lkp_Path);

         return ls_Path;
      }

      /// <summary>
      /// Older shell API: folder and option are combined with bitwise OR into one int argument, and
      /// the result is written into a fixed 260-character buffer.
      /// </summary>
      private static string GetDirectoryPreVista(SpecialFolder folder, SpecialFolderOption folderOption)
      {
         StringBuilder lk_Path = new StringBuilder(260);
         int li_Result = Shell32Lib.SHGetFolderPath(IntPtr.Zero, (int) folder | (int) folderOption, IntPtr.Zero, 0, lk_Path);

         // One specific result code is turned into PlatformNotSupportedException. For any other
         // code the buffer's text is returned.
         if (li_Result == unchecked((int) 0x80131539))
         {
            throw new PlatformNotSupportedException();
         }

         // A trailing separator is stripped, so "C:\Data\" becomes "C:\Data".
         return lk_Path.ToString().RemoveEnd(Path.DirectorySeparatorChar);
      }

      /// <summary>
      /// Reads EnableLUA under the local machine's system policies key. It yields true only for the
      /// value 1. A missing key, or a missing value that defaults to 0, gives false.
      /// </summary>
      protected static bool GetUACIsEnabled()
      {
         using (RegistryKey lk_Key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Policies\\System", false))
         {
            if (lk_Key != null)
            {
               return (int) lk_Key.GetValue("EnableLUA", 0) == 1;
            }
         }
         return false;
      }
      #endregion

      #region ConstructionDestruction
      public k_EnvironmentDescription()
      {
         // The entry assembly is null in some hosts, in which case the assembly that called this
         // constructor is used.
         _appAssembly = (Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly());
         _appDomainSetup = AppDomain.CurrentDomain.SetupInformation;
         // ApplicationBase is stored without a trailing separator, so values combined from it
         // later do not get a doubled separator.
         _appDomainSetup.ApplicationBase = _appDomainSetup.ApplicationBase.RemoveEnd(Path.DirectorySeparatorChar);

         if (_appDomainSetup.LicenseFile == null)
         {
            // The default license file sits next to the executable with ".license" appended, so
            // "C:\App\Tool.exe" gives "C:\App\Tool.exe.license".
            _appDomainSetup.LicenseFile = AppFilePath + ".license";
         }

         if (_appAssembly != null)
         {
            // Strips the extension from the domain's application name, so "Tool.exe" becomes
            // "Tool".
            AppName = Path.GetFileNameWithoutExtension(_appDomainSetup.ApplicationName);
         }

         if (!HasEnvironmentVariable("CommonDocuments"))
         {
            // The folder is published as a process environment variable only when none exists yet,
            // so %CommonDocuments% can be used in strings passed to ExpandPath.
            AddEnvironmentVariable("CommonDocuments", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments));
         }
      }
      #endregion

      #region ConstructionDestruction
      /// <summary>
      /// A non-null appDirectory replaces the ApplicationBase that the default constructor set. The
      /// stored value is raw, and AppDirectory trims and expands it on read.
      /// </summary>
      public k_EnvironmentDescription(string appDirectory)
         :
         this()
      {
         if (appDirectory != null)
         {
            AppDirectory = appDirectory;
         }
         else
         {
            _appDomainSetup.ApplicationBase = _appDomainSetup.ApplicationBase.RemoveEnd(Path.DirectorySeparatorChar);
         }
      }
      #endregion

      #region ConstructionDestruction
      /// <summary>
      /// Explicit values take precedence over assembly attributes. Any of them left null is still
      /// looked up lazily by its getter.
      /// </summary>
      public k_EnvironmentDescription(string companyName, string productName, Version productVersion, string appDirectory)
         :
         this(appDirectory)
      {
         _companyName = companyName;
         _productName = productName;
         _productVersion = productVersion;
      }
      #endregion

      #region IEnvironmentDescription Members
      /// <summary>
      /// Reading this property creates the dictionary if needed. HasUserVariable and
      /// RemoveUserVariable read the field directly, so they never create it.
      /// </summary>
      public Dictionary<string, string> UserVariables
      {
         get
         {
            // lazy initialization
            var dic = _userVariables;
            return dic ?? (_userVariables = new Dictionary<string, string>());
         }
      }

      public string ComputerName
      {
         get
         {
            return Environment.MachineName;
         }
      }

      public k_OperatingSystem OperatingSystem
      {
         get
         {
            return (_operatingSystem ?? (_operatingSystem = k_OperatingSystem.GetForCurrentSystem()));
         }
      }

      public bool IsUACEnabled
      {
         get
         {
            if (!_isUACEnabled.HasValue)
            {
               _isUACEnabled = GetUACIsEnabled();
            }
            return _isUACEnabled.Value;
         }
      }

      public bool IsRunning64
      {
         get
         {
            // Pointer size is 8 bytes only in a 64-bit process.
            return IntPtr.Size == 8;
         }
      }

      public bool IsRunning32on64
      {
         get
         {
            if (!_isRunnning32On64.HasValue)
            {
               using (Process currentProcess = Process.GetCurrentProcess())
               {
                  // The Process handle is disposed right after the check, and only the boolean
                  // result is kept.
                  _isRunnning32On64 = k_Process.Is32BitOn64BitProcessor(currentProcess);
               }
            }
            return _isRunnning32On64.Value;
         }
      }

      public string WindowsDirectory
      {
         get
         {
            string windowsDir = Environment.GetEnvironmentVariable("SystemRoot");

            // Prefers the SystemRoot environment variable with any trailing separator removed.
            // When that is unset or empty, it falls back to the parent directory of the system
            // directory.
            return (!String.IsNullOrEmpty(windowsDir) ? windowsDir.RemoveEnd(Path.DirectorySeparatorChar) : Path.GetDirectoryName(Environment.SystemDirectory));
         }
      }

      public string SystemDirectory
      {
         get
         {
            return (Environment.SystemDirectory);
         }
      }

      public string TempDirectory
      {
         get
         {
            return Path.GetTempPath().RemoveEnd(Path.DirectorySeparatorChar);
         }
      }

      /// <summary>
      /// Chooses the API by OS level: the known-folder API from Vista on, the older shell API
      /// before that, and Environment.GetFolderPath otherwise. folderOption is used only on the
      /// middle path, and the result never ends in a separator.
      /// </summary>
      public string GetDirectory(SpecialFolder specialFolder, SpecialFolderOption folderOption)
      {
         string directory;

         if (OperatingSystem.IsAtLeastVista)
         {
            directory = GetDirectoryVista(specialFolder);
         }
         else
            if (OperatingSystem.IsAtLeast95)
         {
            directory = GetDirectoryPreVista(specialFolder, folderOption);
         }
         else
         {
            // This path relies on the SpecialFolder value being castable to
            // Environment.SpecialFolder.
            directory = Environment.GetFolderPath((Environment.SpecialFolder) specialFolder);
         }

         return directory.RemoveEnd(Path.DirectorySeparatorChar);
      }

      public string GetDirectory(Environment.SpecialFolder specialFolder)
      {
         return Environment.GetFolderPath(specialFolder).RemoveEnd(Path.DirectorySeparatorChar);
      }

      public string CurrentUserDomainName
      {
         get
         {
            // The domain name is upper-cased, so callers comparing it get one spelling regardless
            // of how the system reports it.
            return Environment.UserDomainName.ToUpper();
         }
      }

      public string CurrentUserName
      {
         get
         {
            return Environment.UserName;
         }
      }
      #endregion

      #region IEditableEnvironmentDescription Members
      public bool HasEnvironmentVariable(string name)
      {
         return Environment.GetEnvironmentVariable(name) != null;
      }

      /// <summary>
      /// Fails with ArgumentException if the variable already exists in the process environment.
      /// SetEnvironmentVariable overwrites without that check.
      /// </summary>
      public void AddEnvironmentVariable(string name, string value)
      {
         if (HasEnvironmentVariable(name))
         {
            throw new ArgumentException("Variable ($" + name + ") already defined", nameof(name));
         }

         Environment.SetEnvironmentVariable(name, value);
      }

      public void SetEnvironmentVariable(string name, string value)
      {
         Environment.SetEnvironmentVariable(name, value);
      }

      public void RemoveEnvironmentVariable(string name)
      {
         // Setting a process variable to null deletes it.
         Environment.SetEnvironmentVariable(name, null);
      }

      public string GetEnvironmentVariable(string name)
      {
         return Environment.GetEnvironmentVariable(name);
      }

      public string GetEnvironmentVariable(string name, EnvironmentVariableTarget variableTarget)
      {
         return Environment.GetEnvironmentVariable(name, variableTarget);
      }

      public string ExpandEnvironmentVariables(string value)
      {
         return Environment.ExpandEnvironmentVariables(value);
      }

      public bool HasUserVariable(string name)
      {
         // The field is read once into a local, so the null check and the lock apply to the same
         // dictionary instance.
         var dic = _userVariables;
         if (dic == null)
         {
            return false;
         }

         lock (dic)
         {
            return dic.ContainsKey(name);
         }
      }

      public void SetUserVariable(string name, string value)
      {
         // The property getter ensures the dictionary exists before it is locked. The indexer adds
         // a new name or overwrites an existing one, while AddUserVariable throws on a duplicate
         // name.
         lock (UserVariables)
         {
            _userVariables[name] = value;
         }
      }

      public void AddUserVariable(string name, string value)
      {
         lock (UserVariables)
         {
            _userVariables.Add(name, value);
         }
      }

      public void RemoveUserVariable(string name)
      {
         var dic = _userVariables;
         if (dic == null)
         {
            return;
         }

         lock (dic)
         {
            dic.Remove(name);
         }
      }

      /// <summary>
      /// Built-in names are checked first, so a user variable with the same name as an alias, such
      /// as "Temp", is never returned. Every built-in case reports true even when its value is
      /// null, as "UserProfile" can be.
      /// </summary>
      public virtual bool TryGetVariable(string name, out string value)
      {
         switch (name)
         {
            case "AppFullPath":
            case "AppFilePath":
            case "ApplicationFilePath":
               {
                  value = AppFilePath;
                  return true;
               }
            case "AppDir":
            case "AppPath":
            case "AppDirectory":
            case "ApplicationDirectory":
               {
                  value = AppDirectory;
                  return true;
               }
            case "AppFile":
            case "AppFileName":
            case "ApplicationFileName":
               {
                  value = AppFileName;
                  return true;
               }
            case "AppName":
            case "ApplicationName":
               {
                  value = AppName;
                  return true;
               }
            case "ConfigFilePath":
            case "ConfigurationFilePath":
            case "AppConfigFilePath":
            case "AppConfigurationFilePath":
            case "ApplicationConfigurationFilePath":
               {
                  value = AppConfigurationFilePath;
                  return true;
               }
            case "LicFilePath":
            case "AppLicFilePath":
            case "AppLicenseFilePath":
            case "ApplicationLicenseFilePath":
               {
                  value = AppLicenseFilePath;
                  return true;
               }
            case "AppVer":
            case "AppVersion":
            case "ApplicationVersion":
               {
                  value = AppVersion.ToString();
                  return true;
               }
            case "Product":
            case "ProductName":
               {
                  value = ProductName;
                  return true;
               }
            case "ProductVer":
            case "ProductVersion":
               {
                  value = ProductVersion.ToString();
                  return true;
               }
            case "Company":
            case "CompanyName":
               {
                  value = CompanyName;
                  return true;
               }
            case "User":
            case "UserProfile":
            case "UserProfilePath":
               {
                  value = Environment.GetEnvironmentVariable("UserProfile");
                  return true;
               }
            case "AppCommonDataDirectory":
            case "ApplicationCommonDataDirectory":
               {
                  value = AppCommonDataDirectory;
                  return true;
               }
            case "Temp":
            case "Tmp":
            case "TempDirectory":
               {
                  value = TempDirectory;
                  return (true);
               }
            default:
               {
                  // Unknown names fall through to user variables and then to SpecialFolder names.
                  // Any exception from parsing or from resolving the folder is logged with Trace
                  // and turned into false.
                  var dic = _userVariables;
                  if (dic != null && dic.TryGetValue(name, out value))
                  {
                     return true;
                  }
                  SpecialFolder specialFolder;
                  try
                  {
                     specialFolder = (SpecialFolder) Enum.Parse(typeof(SpecialFolder), name);
                     value         = GetDirectory(specialFolder, SpecialFolderOption.None);
                     return true;
                  }
                  catch
                  {
                     Trace.TraceInformation("k_EnvironmentDescription: unknown variable $(" + name + ")");
                     value = null;
                     return false;
                  }
               }
         }
      }

      /// <summary>
      /// Strict form of TryGetVariable: an unknown name throws ArgumentException instead of
      /// returning false.
      /// </summary>
      public string GetVariable(string name)
      {
         if (!TryGetVariable(name, out var value))
         {
            throw new ArgumentException("Unknown variable $(" + name + ")", nameof(name));
         }

         return value;
      }

      /// <summary>
      /// Replaces each $(name) that TryGetVariable resolves and leaves unknown ones in place. When
      /// nothing is replaced, the same string instance is returned. Example: "$(Temp)\log" with
      /// TempDirectory "C:\T" becomes "C:\T\log".
      /// </summary>
      public string ExpandVariables(string value)
      {
         int varStartIdx = 0;

         // The loop stops at the last "$(" match when that match is the final two characters, so a
         // trailing "$(" is left as text and does not throw.
         while ((varStartIdx = value.IndexOf("$(", varStartIdx)) != -1 && varStartIdx != value.Length - 2)
         {
            int varEndIdx = value.IndexOf(')', varStartIdx + 2);
            if (varEndIdx == -1)
            {
               throw new ArgumentException("Path does contain \"$(\", but closing \")\" is missing.", nameof(value));
            }

            string variable = value.Substring(varStartIdx + 2, varEndIdx - varStartIdx - 2);
            string varvalue;

            if (TryGetVariable(variable, out varvalue))
            {
               value = value.Substring(0, varStartIdx) + varvalue + value.Substring(varEndIdx + 1);
               // Scanning resumes after the inserted value, so a value that itself contains "$("
               // is not expanded again. A null variable value expands to an empty string.
               varStartIdx += varvalue?.Length ?? 0;
            }
            else
            {
               // An unresolved reference is skipped as a whole, and scanning resumes after its
               // closing parenthesis.
               varStartIdx = varEndIdx + 1;
            }
         }

         return value;
      }

      /// <summary>
      /// Environment references are expanded first, then $(...) variables. Path.GetFullPath runs
      /// only if ExpandVariables replaced something, detected by reference inequality. Example:
      /// "$(AppDir)\data" becomes an absolute path, while "data" stays relative.
      /// </summary>
      public string ExpandPath(string path)
      {
         path = ExpandEnvironmentVariables(path);

         string expandedPath = ExpandVariables(path);

         return ReferenceEquals(expandedPath, path) ? path : Path.GetFullPath(expandedPath);
      }

      /// <summary>
      /// Copies one GlobalMemoryStatusEx snapshot into the out parameters. The memory load is a
      /// percentage, so it fits in a byte.
      /// </summary>
      public void GetGlobalMemoryStatus(out byte usedMemoryPercent, out ulong totalPhysBytes, out ulong availPhysBytes, out ulong totalPageFileBytes, out ulong availPageFileBytes, out ulong totalVirtualBytes, out ulong availVirtualBytes)
      {
         Kernel32Lib.MEMORYSTATUSEX lk_MemoryStatus = new Kernel32Lib.MEMORYSTATUSEX();

         Kernel32Lib.GlobalMemoryStatusEx(lk_MemoryStatus);

         usedMemoryPercent = (byte) lk_MemoryStatus.dwMemoryLoad;
         totalPhysBytes = lk_MemoryStatus.ullTotalPhys;
         availPhysBytes = lk_MemoryStatus.ullAvailPhys;
         totalPageFileBytes = lk_MemoryStatus.ullTotalPageFile;
         availPageFileBytes = lk_MemoryStatus.ullAvailPageFile;
         totalVirtualBytes = lk_MemoryStatus.ullTotalVirtual;
         availVirtualBytes = lk_MemoryStatus.ullAvailVirtual;
      }

      public string AppCommandLine
      {
         get
         {
            return Environment.CommandLine;
         }
      }

      public string[] AppCommandLineArguments
      {
         get
         {
            return Environment.GetCommandLineArgs();
         }
      }

      public string AppFileName
      {
         get
         {
            return Path.GetFileName(AppFilePath);
         }
      }

      public string AppFilePath
      {
         get
         {
            return _appAssembly.Location;
         }
      }

      public Version AppVersion
      {
         get
         {
            return _appAssembly.GetName().Version;
         }
      }

      public string CompanyName
      {
         get
         {
            AssemblyCompanyAttribute companyAttr;

            // The lookup repeats on each read as long as no value was set and the attribute is
            // absent, and the getter then returns null.
            if (_companyName == null && TryFindAssemblyAttribute(_appAssembly, out companyAttr))
            {
               _companyName = companyAttr.Company;
            }
            return _companyName;
         }
         set
         {
            _companyName = value;
         }
      }

      public string ProductName
      {
         get
         {
            AssemblyProductAttribute productAttr;

            if (_productName == null && TryFindAssemblyAttribute(_appAssembly, out productAttr))
            {
               _productName = productAttr.Product;
            }
            return _productName;
         }
         set
         {
            _productName = value;
         }
      }

      public Version ProductVersion
      {
         get
         {
            if (_productVersion == null)
            {
               AssemblyProductVersionAttribute verAttr;

               if (TryFindAssemblyAttribute(_appAssembly, out verAttr))
               {
                  // The attribute's version text is parsed by the Version constructor, which
                  // throws on malformed text. Without the attribute, the assembly version is used
                  // instead.
                  _productVersion = new Version(verAttr.Version);
               }
               else
               {
                  _productVersion = AppVersion;
               }
            }
            return _productVersion;
         }
         set
         {
            _productVersion = value;
         }
      }

      public string AppName
      {
         get
         {
            return _appDomainSetup.ApplicationName;
         }
         set
         {
            _appDomainSetup.ApplicationName = value;
         }
      }

      public string AppDirectory
      {
         get
         {
            // Computed on every read: the stored base, without a trailing separator, is passed
            // through ExpandPath, so $(...) references in it are resolved and made absolute.
            return ExpandPath(_appDomainSetup.ApplicationBase.RemoveEnd(Path.DirectorySeparatorChar));
         }
         set
         {
            _appDomainSetup.ApplicationBase = value;
         }
      }

      public string AppConfigurationFilePath
      {
         get
         {
            // The configuration file path is expanded on every read, which lets a value set with
            // $(...) references resolve against current variables.
            return ExpandPath(_appDomainSetup.ConfigurationFile);
         }
         set
         {
            _appDomainSetup.ConfigurationFile = value;
         }
      }

      public string AppLicenseFilePath
      {
         get
         {
            return ExpandPath(_appDomainSetup.LicenseFile);
         }
         set
         {
            _appDomainSetup.LicenseFile = value;
         }
      }

      public string AppCommonDataDirectory
      {
         get
         {
            // Without an explicit value the default is
            // "$(CommonApplicationData)\$(CompanyName)\$(ProductName)". The first part resolves as
            // a special-folder name, so company "X" and product "Y" give "<common data
            // folder>\X\Y".
            return _appCommonDataDirectory == null ? 
               ExpandPath(@"$(CommonApplicationData)\$(CompanyName)\$(ProductName)") :
               ExpandPath(_appCommonDataDirectory.RemoveEnd(Path.DirectorySeparatorChar));
         }
         set
         {
            _appCommonDataDirectory = value;
         }
      }
      #endregion
   }
   #endregion
}
