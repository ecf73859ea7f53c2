/*
 * Selects what happens when a machine is added: add it, replace, or return an error.
 */
namespace Dralevio.Longinus.Common.Net
{
  public enum e_AddMachineBehaviour
  {
    AddMachine = 0,
    ReplaceMachine,
    ReturnError
  }
}
