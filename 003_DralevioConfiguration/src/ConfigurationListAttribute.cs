namespace Dralevio.Configuration
{
    using System;

    /// <summary>
    /// Marks an array property whose items are child elements with the given item name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ConfigurationListAttribute : Attribute
    {
        private string  ms_ItemName;

        public ConfigurationListAttribute(string as_ItemName)
        {
            ms_ItemName = as_ItemName;
        }

        public string ItemName
        {
            get {return ms_ItemName;}
        }
    }
}
