/*
 * Hands out IStringMacroMap instances through its single Create method.
 */
namespace Dralevio.Common.Text
{
    public interface IStringMacroMapFactory
    {
        IStringMacroMap Create();
    }
}
