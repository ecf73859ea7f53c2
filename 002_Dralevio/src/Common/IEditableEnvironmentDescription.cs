/*
 * Re-declares several IEnvironmentDescription properties with setters. These hide the getter-only
 * base members, so the setters can be reached only through this interface.
 */
using System;



namespace Dralevio.Common
{



public interface IEditableEnvironmentDescription : IEnvironmentDescription
{

string CompanyName { get; set; }

string ProductName { get; set; }

Version ProductVersion { get; set; }

string AppName { get; set; }

string AppDirectory { get; set; }

string AppConfigurationFilePath { get; set; }

string AppLicenseFilePath { get; set; }

string AppCommonDataDirectory { get; set; }

} // interface IEditableEnvironmentDescription



} // namespace Dralevio.Common
