using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows.Data;
using System.Windows;
using System.Reflection;

namespace Views
{
    public sealed class EnumDescriptionConverter : IValueConverter
    {
        /// <summary>
        /// Any non-null value that is neither a string nor an enum throws NotSupportedException via
        /// GetDescription.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is String)
                return value;                //need to support a string for default text.
            else
                return GetDescription(value);  //returns enumerator description
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public static string GetDescription(object e)
        {
            //This function gets the Description value stored in the Enumerator

            //check for null first
            if (e == null) return null;

            Type enumType = e.GetType();

            // can't use type constraints on value types, so have to do check like this
            if (enumType.IsEnum == false)
                throw new NotSupportedException();

            return GetDescription(enumType, e);
        }

        static string GetDescription(Type enumType, object e)
        {
            // The field is found by the name ToString returns; a value that names no member shows
            // that text.
            FieldInfo fd = enumType.GetField(e.ToString());
            if (fd == null)
                return e.ToString();

            DescriptionAttribute attribute = (DescriptionAttribute)Attribute.GetCustomAttribute(fd, typeof(DescriptionAttribute));

            // Members without a Description attribute fall back to their declared name.
            if (attribute == null)
                return fd.Name;
            else
                return attribute.Description;
        }

        /// <summary>
        /// Converts an enumeration type to an IEnumerable
        /// </summary>
        /// <typeparam name="TEnum">type of the enum</typeparam>
        /// <returns>enumeration yielding key-value-pairs</returns>
        public static IList<KeyValuePair<TEnum, string>> GetEnumItems<TEnum>() where TEnum : struct
        {
            Type enumType = typeof(TEnum);

            // can't use type constraints on value types, so have to do check like this
            if (enumType.IsEnum == false)
                throw new NotSupportedException();

            // Items follow Enum.GetValues order, sorted by underlying value rather than
            // declaration order.
            return Enum.GetValues(typeof(TEnum)).Cast<TEnum>().Select(e => new KeyValuePair<TEnum, string>(e, GetDescription(enumType, e))).ToList();
        }
        public static IList<KeyValuePair<TEnum, string>> CreateItems<TEnum>(IEnumerable<TEnum> enums) where TEnum : struct
        {
            Type enumType = typeof(TEnum);

            // can't use type constraints on value types, so have to do check like this
            if (enumType.IsEnum == false)
                throw new NotSupportedException();

            // Keeps the caller's order and duplicates; enums is enumerated once, into a new list.
            return enums.Select(e => new KeyValuePair<TEnum, string>(e, GetDescription(enumType, e))).ToList();
        }
    }
}
