/*
 * Hands out blackboards by key prefix, either plain or change-tracked. It also routes change
 * notifications to handlers, which are registered per prefix and per set of e_BlackboardChangeType
 * flags.
 */
namespace Dralevio.Collections.SpecializedT
{
public interface IBlackboardManager
{

IBlackboard Get (string as_KeyPrefix);

ITrackedBlackboard GetTracked (string as_KeyPrefix);

void AddChangeHandler (string as_KeyPrefix, e_BlackboardChangeType ae_ChangeTypes, BlackboardChangeHandler ak_Handler);

void RemoveChangeHandler (string as_KeyPrefix, e_BlackboardChangeType ae_ChangeTypes, BlackboardChangeHandler ak_Handler);

void RemoveChangeHandler (BlackboardChangeHandler ak_Handler);

} // interface IBlackboardManager



} // namespace Dralevio.Collections.SpecializedT
