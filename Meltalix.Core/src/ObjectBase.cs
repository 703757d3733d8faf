using System;
using System.ComponentModel;
using System.Reflection;

namespace Meltalix
{
    public class ObjectBase
    {
        /// <summary>
        /// The [Description] text of an enum value; without one, its name when nameIfEmpty is set,
        /// else an empty string.
        /// </summary>
        public static string GetEnumDescription(Enum value, bool nameIfEmpty)
        {
            FieldInfo field = value.GetType().GetField(value.ToString());
            DescriptionAttribute attribute = field == null ? null : field.GetCustomAttribute<DescriptionAttribute>();
            if (attribute != null)
            {
                return attribute.Description;
            }
            return nameIfEmpty ? value.ToString() : string.Empty;
        }
    }
}
