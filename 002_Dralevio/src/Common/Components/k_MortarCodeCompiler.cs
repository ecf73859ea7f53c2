using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml.Serialization;
using System.CodeDom.Compiler;
using Microsoft.CSharp;
using Dralevio.Common.Collections.Generic;
using Dralevio.Common.Text;

namespace Dralevio.Common.Components
{
  [ComponentConfigurationType (typeof (k_MortarCodeCompiler.k_Arguments))]
  public partial class k_MortarCodeCompiler : k_Component <k_MortarCodeCompiler.k_Arguments>
  {
    //------------------------------------------------------------------------------------------------
    // Data Members
    //------------------------------------------------------------------------------------------------

    Assembly mk_OutputAssembly;
    IEventBroker mk_EventBroker;

    //------------------------------------------------------------------------------------------------
    // Constructor
    //------------------------------------------------------------------------------------------------

    public k_MortarCodeCompiler ()
    : base ()
    {
    }

    //------------------------------------------------------------------------------------------------
    // Component Methods
    //------------------------------------------------------------------------------------------------

    public override void Initialize (IServiceLocator ak_SvLocator, object ak_Arguments)
    {
      if (ak_Arguments == null) { throw new ArgumentNullException ("ak_Arguments"); }

      base.Initialize (ak_SvLocator, ak_Arguments);
      // GetEventBroker throws k_ServiceMissingException when no broker is registered, so a missing
      // broker stops initialization before any compile. The lines below read mk_SvLocator and
      // mk_Settings as left by base.Initialize.
      mk_EventBroker = ak_SvLocator.GetEventBroker ();

      IStringMacroMap lk_StringMacroMap;

      // The macro map is optional here: without it, the directory and output name are used as
      // written, macros and all.
      if (mk_SvLocator.TryFind (out lk_StringMacroMap))
      {
        mk_Settings.ms_CodeDirectory = lk_StringMacroMap.Expand (mk_Settings.ms_CodeDirectory, true);
        mk_Settings.ms_OutputName = lk_StringMacroMap.Expand (mk_Settings.ms_OutputName, true);
      }

      // Compiling or loading happens before subscribing, so a compile error thrown here leaves no
      // handler registered.
      mk_OutputAssembly = CompileAndLoadAssembly (false);
      mk_EventBroker.AddHandler ("ActivateSet", OnAfterActivateSet);
    }

    //------------------------------------------------------------------------------------------------

    public override void Dispose ()
    {
      // Without this, an ActivateSet after disposal would call the handler on cleared fields.
      if (mk_EventBroker != null)
      {
        mk_EventBroker.RemoveHandler ("ActivateSet", OnAfterActivateSet);
      }
      mk_OutputAssembly = null;
      mk_EventBroker = null;
      mk_Settings = null;
      mk_SvLocator = null;
    }

    //------------------------------------------------------------------------------------------------

    static bool CheckUpToDate (String as_OutputFilePath, FileInfo[] ak_InputFileInfos)
    {
      // A missing output counts as out of date, which forces a build.
      if (!File.Exists (as_OutputFilePath))
      {
        return false;
      }
      
      var lk_OutputTime = File.GetLastWriteTimeUtc (as_OutputFilePath);
      
      foreach (var lk_FileInfos in ak_InputFileInfos)
      {
        // Only a strictly later input marks the output stale; an input stamped at the same instant
        // does not. Example: output written at 10:00 and one source saved at 10:05 means a
        // rebuild.
        if (lk_FileInfos.LastWriteTimeUtc > lk_OutputTime)
        {
          return false;
        }
      }
      
      return true;
    }

    //------------------------------------------------------------------------------------------------
    // Event Handlers 
    //------------------------------------------------------------------------------------------------

    void OnAfterActivateSet (object ak_Sender, EventArgs ar_Args)
    {
      // Removed before anything else, so the entry point is attempted only once, even if it
      // throws.
      mk_EventBroker.RemoveHandler("ActivateSet", OnAfterActivateSet);
      if (mk_OutputAssembly == null)
      {
        return;
      }

      // Without EntryPointType nothing is invoked; the assembly simply stays loaded.
      if (mk_Settings.ms_EntryPointType != null)
      {
        // The entry-point name is matched case-insensitively among the type's public static
        // members.
        var lk_MethodInfos = mk_OutputAssembly.GetType (mk_Settings.ms_EntryPointType, false).GetMember (mk_Settings.ms_EntryPointName, BindingFlags.IgnoreCase | BindingFlags.Static | BindingFlags.Public | BindingFlags.InvokeMethod);
        if (lk_MethodInfos.Length == 0)
        {
          throw new k_MortarCodeCompileException (string.Format ("Specified entry point '{0}.{1}' was not found in dynamically compiled mortar code assembly '{2}'.", mk_Settings.ms_EntryPointType, mk_Settings.ms_EntryPointName, mk_OutputAssembly.FullName));
        }

        foreach (MethodInfo lk_MethodInfo in lk_MethodInfos)
        {
          var lk_ParameterInfos = lk_MethodInfo.GetParameters ();

          // An overload that takes exactly one IServiceLocator is preferred. Example: with both
          // Activate() and Activate(IServiceLocator) present, only the second runs.
          if ((lk_ParameterInfos.Length == 1) && (lk_ParameterInfos[0].ParameterType == typeof (IServiceLocator)))
          {
            lk_MethodInfo.Invoke (null, new object[] { mk_SvLocator });
            return;
          }
        }
        // A parameterless overload runs only when no IServiceLocator overload exists. If neither
        // kind exists, nothing runs and no error is raised.
        foreach (MethodInfo lk_MethodInfo in lk_MethodInfos)
        {
          if (lk_MethodInfo.GetParameters ().Length == 0)
          {
            lk_MethodInfo.Invoke (null, new object[] { });
            return;
          }
        }
      }
    }

    //------------------------------------------------------------------------------------------------
    // Private Methods
    //------------------------------------------------------------------------------------------------

    private Assembly CompileAndLoadAssembly (bool ab_Rebuild)
    {
      DirectoryInfo lk_CodeDirInfo = new DirectoryInfo (mk_Settings.ms_CodeDirectory);
      // SearchOption.AllDirectories includes subdirectories, and the default filter '*' takes
      // every file found.
      FileInfo[] lk_InputFileInfos = lk_CodeDirInfo.GetFiles (mk_Settings.ms_SourceFileFilter, SearchOption.AllDirectories);

      // The output goes to the application directory, not the code directory.
      // EnsureEnvironmentDescription supplies a fresh description when none is registered.
      var ls_OutPath = Path.Combine (mk_SvLocator.EnsureEnvironmentDescription ().AppDirectory, mk_Settings.ms_OutputName);

      // A true ab_Rebuild skips the timestamp check and always compiles; Initialize passes false.
      if (!ab_Rebuild && CheckUpToDate (ls_OutPath, lk_InputFileInfos))
      {
        return Assembly.LoadFrom (ls_OutPath);
      }

      var ls_Files = new string[lk_InputFileInfos.Length];

      for (var i = 0; i < ls_Files.Length; i++)
      {
        ls_Files[i] = lk_InputFileInfos[i].FullName;
      }

      // The old output is deleted before compiling, so after a failed build no earlier assembly is
      // left for the next timestamp check to accept.
      File.Delete (ls_OutPath);
      // The provider is chosen by language name; CSharp is the default set in k_Arguments.
      var lk_CodeProvider = CodeDomProvider.CreateProvider (mk_Settings.ms_Language);

      var lk_Parameters = new CompilerParameters ();

      foreach (var ls_Reference in mk_Settings.mk_References)
      {
        lk_Parameters.ReferencedAssemblies.Add (ls_Reference);
      }

      // System.dll and Dralevio.Common.dll are added unless already listed, so scripts can always
      // use the core types and this library.
      if (lk_Parameters.ReferencedAssemblies.IndexOf ("System.dll") < 0)
      {
        lk_Parameters.ReferencedAssemblies.Add ("System.dll");
      }

      if (lk_Parameters.ReferencedAssemblies.IndexOf ("Dralevio.Common.dll") < 0)
      {
        lk_Parameters.ReferencedAssemblies.Add ("Dralevio.Common.dll");
      }

      lk_Parameters.CompilerOptions = mk_Settings.ms_CompileSwitches;
      // The assembly is written to disk at OutputAssembly, so a later start can reuse it through
      // CheckUpToDate.
      lk_Parameters.GenerateInMemory = false;
      lk_Parameters.GenerateExecutable = false;
      lk_Parameters.OutputAssembly = ls_OutPath;

      var lk_Results = lk_CodeProvider.CompileAssemblyFromFile (lk_Parameters, ls_Files);
      var lk_StringBuilder = new StringBuilder ();

      // The log starts with the build settings, followed by one line per compiler message,
      // warnings included, in file(line,column) form.
      lk_StringBuilder.AppendFormat ("Build: Directory: {0}, Switches: {1}, OutputName: {2}, CodeProvider: {3}\n", mk_Settings.ms_CodeDirectory, mk_Settings.ms_CompileSwitches, ls_OutPath, lk_CodeProvider);

      foreach (CompilerError lk_Err in lk_Results.Errors)
      {
        var ls_Type = lk_Err.IsWarning ? "warning" : "error";

        lk_StringBuilder.AppendFormat ("{0}({1},{2}): {3} {4}: {5}\n", lk_Err.FileName, lk_Err.Line, lk_Err.Column, ls_Type, lk_Err.ErrorNumber, lk_Err.ErrorText);
      }
      
      if (mk_Settings.ms_Log != null)
      {
        // The log path is expanded through the macro map, which must be registered whenever Log is
        // set; otherwise GetStringMacroMap throws.
        File.WriteAllText (mk_SvLocator.GetStringMacroMap ().Expand(mk_Settings.ms_Log), lk_StringBuilder.ToString ());
      }

      // Warnings alone do not stop the build. When there are errors, the whole log, warnings
      // included, becomes the exception message.
      if (lk_Results.Errors.HasErrors)
      {
        throw new k_MortarCodeCompileException (lk_StringBuilder.ToString ());
      }

      return lk_Results.CompiledAssembly;
    }

    //------------------------------------------------------------------------------------------------
  }

  //------------------------------------------------------------------------------------------------

  public class k_MortarCodeCompileException : Exception
  {
    public k_MortarCodeCompileException (string as_CompileLog)
    : base (as_CompileLog)
    {
    }
  }
}
