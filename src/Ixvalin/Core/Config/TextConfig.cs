using System;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace IxvaLin.Core.Config
{
    /// <summary>
    /// Settings read from a text of "name=value" lines: each name is a field of the derived class, the value is
    /// converted to the field's type (string, number, bool or enum). Empty lines and lines starting with '#' are
    /// skipped; a field without a line keeps its initial value.
    /// </summary>
    public abstract class TextConfig
    {
        public void FromText(string text)
        {
            using (StringReader reader = new StringReader(text))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    line = line.Trim();
                    int separator = line.IndexOf('=');
                    if (line.Length == 0 || line[0] == '#' || separator < 0)
                    {
                        continue;
                    }

                    Set(line.Substring(0, separator).Trim(), line.Substring(separator + 1).Trim());
                }
            }
        }

        private void Set(string name, string value)
        {
            FieldInfo field = GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (field == null)
            {
                Debug.LogWarningFormat("configuration: unknown setting {0}", name);
                return;
            }

            field.SetValue(this, field.FieldType.IsEnum
                ? Enum.Parse(field.FieldType, value, true)
                : Convert.ChangeType(value, field.FieldType, CultureInfo.InvariantCulture));
        }
    }
}
