/*
 * Addresses blackboards by numeric id plus key prefix. GetUsedIds lists the ids between a minimum
 * and a maximum bound, and GetId maps a blackboard back to its id. GetMulti returns one view that
 * spans many ids for a prefix, and change handlers are registered per prefix and change-type mask.
 */
using System.Collections.Generic;



namespace Dralevio.Collections.SpecializedT
{
public interface IMultiBlackboardManager
{

IEnumerable <int> GetUsedIds(int ai_MinId, int ai_MaxId);

IBlackboard Get (int ai_Id, string as_KeyPrefix);

IMultiBlackboard GetMulti (string as_KeyPrefix);

ITrackedBlackboard GetTracked (int ai_Id, string as_KeyPrefix);

int GetId (IBlackboard ak_Blackboard);

void AddChangeHandler (string as_KeyPrefix, e_BlackboardChangeType ae_ChangeTypes, BlackboardChangeHandler ak_Handler);

void RemoveChangeHandler (string as_KeyPrefix, e_BlackboardChangeType ae_ChangeTypes, BlackboardChangeHandler ak_Handler);

void RemoveChangeHandler (BlackboardChangeHandler ak_Handler);

} // interface IMultiBlackboardManager



} // namespace Dralevio.Collections.SpecializedT
