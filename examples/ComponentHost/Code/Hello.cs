// Compiled at start-up by the script compiler component; Activate runs on "ActivateSet".
using System;
using Dralevio.Common.Components;
using Dralevio.Common.Text;

public static class Hello
{
    public static void Activate(IServiceLocator ak_SvLocator)
    {
        IStringMacroMap lk_Macros = (IStringMacroMap)ak_SvLocator.FindService(typeof(IStringMacroMap));

        Console.WriteLine(lk_Macros.Expand("Script: activated on $(Date:yyyy-MM-dd)"));
    }
}
