namespace Dralevio.Configuration
{
    using System;

    /// <summary>
    /// Marks a property that is read and written as a value of its element. Without a name
    /// the property's own name is used; DefaultValue is taken when the source holds no value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ConfigurationPropertyAttribute : Attribute
    {
        private string  ms_Name;
        private object  mk_DefaultValue;

        public ConfigurationPropertyAttribute()
        {
        }

        public ConfigurationPropertyAttribute(string as_Name)
        {
            ms_Name = as_Name;
        }

        public string Name
        {
            get {return ms_Name;}
        }

        public object DefaultValue
        {
            get {return mk_DefaultValue;}
            set {mk_DefaultValue = value;}
        }
    }
}
