namespace Dralevio.Configuration
{
    using System;

    /// <summary>
    /// Marks a class whose instances k_Configuration builds from the members marked with
    /// ConfigurationPropertyAttribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public class ConfigurationElementAttribute : Attribute
    {
    }
}
