/*
 * Applies to classes only, at most once per class. Inherited = true lets a subclass be found
 * carrying its base class's attribute when inherited attributes are requested.
 */
using System;

//--------------------------------------------------------------------------------------------------

namespace Dralevio.Common.Components
{
  /// <summary>
  /// Names the type that k_ComponentLoader deserializes a component's &lt;Arguments&gt; into.
  /// </summary>
  [AttributeUsage (AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
  public class ComponentConfigurationTypeAttribute : Attribute
  {
    //------------------------------------------------------------------------------------------------

    public readonly Type Type;

    //------------------------------------------------------------------------------------------------
    // Constructor
    //------------------------------------------------------------------------------------------------

    public ComponentConfigurationTypeAttribute (Type ak_Type)
    {
      // Kept as given, with no null or type check.
      Type = ak_Type;
    }
  }
}
