/*
 * Constants for one application: display name, executable, default install and config locations, a
 * log facility name and a config method name. The paths keep $(...) placeholders unexpanded.
 * DefConfigFullPath repeats DefConfigDirectory plus DefConfigFileName as a literal and does not
 * follow either one if it is edited.
 */
namespace Dralevio.Longinus.Common
{
  public static class SiteCasterTools
  {
    public const string ApplicationName = "SiteCaster";

    public const string DefProductDirectory = @"$(AppDirectory)\SiteCaster";
    public const string AppFileName = "SiteCaster.exe";

    public const string DefConfigDirectory = @"$(CommonApplicationData)\DRALEVIO\SiteCaster";

    public const string DefConfigFileName = "SiteCaster.config";
    public const string DefConfigFullPath = @"$(CommonApplicationData)\DRALEVIO\SiteCaster\SiteCaster.config";

    public const string SiteCasterPOPAIFacility = @"SiteCaster POPAI";

    public const string ConfigSetMethodName = "SiteCaster.SetConfig";
  }
}
