using System;
using System.ComponentModel;
using System.Reflection;

namespace FSG.Util
{
    public static class EnumHelpers
    {
        public static int GetLength(Type enumType)
        {
            return Enum.GetNames(enumType).Length;
        }

        /// <summary>
        /// The value's [Description] text, or its name when it has none.
        /// </summary>
        public static string Description(this Enum value)
        {
            FieldInfo field = value.GetType().GetField(value.ToString());
            DescriptionAttribute attribute = field == null ? null : field.GetCustomAttribute<DescriptionAttribute>();
            return attribute == null ? value.ToString() : attribute.Description;
        }
    }
}

namespace TORBENIA.Util
{
    /// <summary>
    /// The TORBENIA.Util name of FSG.Util.EnumHelpers.Description.
    /// </summary>
    public static class EnumHelpers
    {
        public static string Description(this Enum value)
        {
            return FSG.Util.EnumHelpers.Description(value);
        }
    }
}
