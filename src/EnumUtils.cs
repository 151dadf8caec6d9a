using System;
using System.ComponentModel;

namespace NationalInstruments.VeriStand.Internal
{
    class EnumUtils
    {
        public EnumUtils()
        {
        }

        /// <summary>
        /// Works like ToString(), but gets the contents of [Description("")] instead of the enum name
        /// </summary>
        /// <param name="value">Enum value to convert</param>
        /// <returns>[Description("")]</returns>
        public static string StringValueOf(Enum value)
        {
            // GetField takes the enum member name; a value with no named member, such as a
            // combination of flags, makes GetField return null and the call throw.
            DescriptionAttribute[] attributes = (DescriptionAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);
            // Only the first DescriptionAttribute is used; a member without one falls back to its
            // name.
            if (attributes.Length > 0)
                return attributes[0].Description;
            else
                return value.ToString();
        }

        /// <summary>
        /// Reverse operation of StringValueOf.  Takes the Description of the enum and returns the absolute value of it
        /// </summary>
        public static object EnumValueOf(string value, Type enumType)
        {
            // The comparison ignores case and works for both descriptions and plain member names;
            // the first matching member wins when descriptions repeat.
            foreach (string name in Enum.GetNames(enumType))
            {
                if (StringValueOf((Enum)Enum.Parse(enumType, name)).Equals(value, StringComparison.InvariantCultureIgnoreCase))
                    return Enum.Parse(enumType, name);
            }
            throw new Exception("The requested string is not a description of the specified enum");
        }

        /// <summary>
        /// Every failure, including a null type or a type that is not an enum, returns
        /// defaultValue.
        /// </summary>
        public static object EnumValueOf(string value, Type enumType, object defaultValue)
        {
            try
            {
                return EnumValueOf(value, enumType);
            }
            catch
            {
                return defaultValue;
            }
        }
    }
}
