/*
 * Flag values that select which kinds of blackboard change a handler receives.
 */
namespace Dralevio.Collections.SpecializedT
{



[System.Serializable]
[System.Flags]
public enum e_BlackboardChangeType : byte
{
Remove = 1,
Add = 2,
/// <summary>
/// Set is Add | Modify = 6, and All is 1 | 6 | 8 = 15.
/// </summary>
Set = Add | Modify,
Modify = 4,
Expired = 8,
All = Remove | Set | Expired
}



} // namespace	Dralevio.Collections.SpecializedT
