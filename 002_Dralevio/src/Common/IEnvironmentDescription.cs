/*
 * Reports facts about the machine, operating system, current user, memory and running application.
 * It exposes environment variables and user variables, each with its own has, add, set and remove
 * calls.
 */
using System;



namespace Dralevio.Common
{



public interface IEnvironmentDescription
{
string ComputerName { get; }
k_OperatingSystem OperatingSystem { get; }
bool IsUACEnabled { get; }
bool IsRunning64 { get; }
bool IsRunning32on64 { get; }
string WindowsDirectory { get; }
string SystemDirectory { get; }
string TempDirectory { get; }

string GetDirectory(Environment.SpecialFolder specialFolder);
/// <summary>
/// SpecialFolder here resolves to Dralevio.Common.SpecialFolder, not
/// System.Environment.SpecialFolder, because name lookup checks the enclosing namespace first. That
/// enum goes past 255; for example, Downloads is 256.
/// </summary>
string GetDirectory(SpecialFolder specialFolder, SpecialFolderOption folderOption);

string CurrentUserDomainName { get; }
string CurrentUserName { get; }

bool HasEnvironmentVariable(string name);
void AddEnvironmentVariable(string name, string value);
void SetEnvironmentVariable(string name, string value);
void RemoveEnvironmentVariable(string name);
string GetEnvironmentVariable(string name);
/// <summary>
/// EnvironmentVariableTarget selects process, user or machine scope; the one-argument overload
/// names no scope.
/// </summary>
string GetEnvironmentVariable(string name, EnvironmentVariableTarget variableTarget);

string ExpandEnvironmentVariables(string value);

bool HasUserVariable(string name);
void AddUserVariable(string name, string value);
void SetUserVariable(string name, string value);
void RemoveUserVariable(string name);

bool TryGetVariable(string name, out string value);
string GetVariable(string name);
string ExpandVariables(string value);
string ExpandPath(string path);

/// <summary>
/// All figures come back through out parameters in one call: the six sizes are ulong byte counts,
/// and the used share is a byte.
/// </summary>
void GetGlobalMemoryStatus(out byte usedMemoryPercent, out ulong totalPhysBytes, out ulong availPhysBytes, out ulong totalPageFileBytes, out ulong availPageFileBytes, out ulong totalVirtualBytes, out ulong availVirtualBytes);

string CompanyName { get; }
string ProductName { get; }
Version ProductVersion { get; }
string AppCommandLine { get; }
string[] AppCommandLineArguments { get; }
string AppDirectory { get; }
string AppFilePath { get; }
string AppFileName { get; }
string AppName { get; }
string AppConfigurationFilePath { get; }
string AppLicenseFilePath { get; }
string AppCommonDataDirectory { get; }
Version AppVersion { get; }
} // interface IEnvironmentDescription



} // namespace Dralevio.Common
