/*
 * String constants for reserved set ids; because they are const, their values are copied into
 * callers at compile time.
 */
using Dralevio.Common;



namespace Dralevio.Common.Components
{



public struct r_WellKnownSetId
{

public const string Null = "WellKnownSet::Null";
public const string Undefined = "WellKnownSet::Undefined";

} // struct r_WellKnownSetId



} // namespace Dralevio.Common.Components
