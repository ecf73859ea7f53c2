/*
 * Creates a logger for the given name.
 */
namespace Dralevio.Longinus.Common.Loggers
{
  public interface ILoggerFactory
  {
    ILogger Create(string name);
  }
}
