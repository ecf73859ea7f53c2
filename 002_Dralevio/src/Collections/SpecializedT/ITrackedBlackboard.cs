/*
 * Adds versioned change tracking to a blackboard that is also a string-keyed dictionary of
 * r_Expirable values.
 */
using System.Collections.Generic;



namespace Dralevio.Collections.SpecializedT
{



public interface ITrackedBlackboard :
IBlackboard, 
IDictionary<string, Dralevio.Common.r_Expirable>
{

/// <summary>
/// al_MinVersion is nullable, so a call may give no lower bound; the version and the changed pairs
/// come back through out parameters beside the bool result.
/// </summary>
bool TryGetChanges (
long? al_MinVersion, 
out long al_Version, 
out IEnumerable <KeyValuePair <string, Dralevio.Common.r_Expirable>> ak_ChangedPairs);

int RemoveDeletionChanges (long? al_MaxVersion);

} // interface ITrackedBlackboard



} // namespace Dralevio.Collections.SpecializedT
