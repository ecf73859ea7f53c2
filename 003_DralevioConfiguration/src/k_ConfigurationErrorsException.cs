namespace Dralevio.Configuration
{
    using System;

    /// <summary>
    /// A configuration that cannot be used as given, such as a name that is already taken or a
    /// required reader that fails.
    /// </summary>
    public class k_ConfigurationErrorsException : Exception
    {
        public k_ConfigurationErrorsException(string as_Message)
            : base(as_Message)
        {
        }

        public k_ConfigurationErrorsException(string as_Message, Exception ak_Inner)
            : base(as_Message, ak_Inner)
        {
        }
    }
}
