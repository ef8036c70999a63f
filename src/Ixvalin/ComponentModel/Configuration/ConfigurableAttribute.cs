using System;

namespace Ixvalin.ComponentModel.Configuration
{
    /// <summary>
    /// Marks a field to be filled from the settings under the given dotted key.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ConfigurableAttribute : Attribute
    {
        public ConfigurableAttribute(string key)
        {
            Key = key;
        }

        public string Key { get; private set; }
    }
}
