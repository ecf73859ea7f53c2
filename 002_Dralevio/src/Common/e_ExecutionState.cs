namespace Dralevio.Common
{



/// <summary>
/// The order of the members sets their values from 0, so reordering them changes what serialized
/// data means.
/// </summary>
[System.Serializable]
public enum e_ExecutionState
{
NotRunning,
Running,
Paused,
Aborted,
Completed,
Failed,
} // enum e_ExecutionState



} // namespace Dralevio.Common
