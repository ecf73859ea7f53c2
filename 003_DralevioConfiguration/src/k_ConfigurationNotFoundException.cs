namespace Dralevio.Configuration
{
    using System;

    /// <summary>
    /// A configuration, or an element at a path in it, that cannot be found. Create returns the
    /// exception; the caller throws it.
    /// </summary>
    public class k_ConfigurationNotFoundException : Exception
    {
        public k_ConfigurationNotFoundException(string as_Message, Exception ak_Inner)
            : base(as_Message, ak_Inner)
        {
        }

        public static k_ConfigurationNotFoundException Create(string as_ConfigurationName)
        {
            return new k_ConfigurationNotFoundException("Configuration \"" + as_ConfigurationName + "\" not found.", null);
        }

        public static k_ConfigurationNotFoundException Create(string as_ConfigurationName, string as_ElementPath)
        {
            return Create(as_ConfigurationName, as_ElementPath, null);
        }

        public static k_ConfigurationNotFoundException Create(string as_ConfigurationName, string as_ElementPath, Exception ak_Inner)
        {
            return new k_ConfigurationNotFoundException("Element \"" + as_ElementPath + "\" not found in configuration \"" + as_ConfigurationName + "\".", ak_Inner);
        }
    }
}
