/*
 * Turns enum values into display text for WPF bindings and builds value/text pairs for lists.
 * Convert passes strings through and sends anything else to GetEnumDescription. The list builders
 * and that method all end in GetDescription, which reads a DescriptionAttribute from the matching
 * enum field. It falls back to the field name, or to the value's own text when no field matches.
 */
using System;

namespace App.Dialogs
{
    using System.Collections.Generic;
    using System.Globalization;
    using System.Reflection;
    using System.Windows.Data;
    using System.ComponentModel;
    using System.Linq;

    public sealed class EnumDescriptionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Strings pass through unchanged, so a source that already holds text needs no
            // separate converter.
            if (value is string)
                return value;
            else
                return GetEnumDescription(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Conversion is one-way, so a TwoWay binding through this converter throws when it
            // writes back.
            throw new NotSupportedException();
        }

        public static IList<KeyValuePair<TEnum, string>> GetEnumList<TEnum>()
            where TEnum : struct
        {
            Type enumType = typeof(TEnum);

            // The struct constraint still admits non-enum structs such as int, so the enum check
            // has to happen at runtime.
            if (!enumType.IsEnum)
                throw new NotSupportedException();

            // Pairs follow the order of Enum.GetValues, which sorts by underlying value rather
            // than by declaration.
            return Enum.GetValues(typeof(TEnum))
                .Cast<TEnum>()
                .Select((item) => new KeyValuePair<TEnum, string>(item, GetDescription(enumType, item)))
                .ToList();
        }

        public static IList<KeyValuePair<TEnum, string>> GetEnumListFrom<TEnum>(IEnumerable<TEnum> values)
            where TEnum : struct
        {
            Type enumType = typeof(TEnum);

            if (!enumType.IsEnum)
                throw new NotSupportedException();

            // Values keep the caller's order, duplicates included, and each one is looked up on
            // its own.
            return values.Select((item) => new KeyValuePair<TEnum, string>(item, GetDescription(enumType, item)))
                .ToList();
        }

        public static string GetEnumDescription(object value)
        {
            // A null value yields null, so an unset binding shows nothing; a non-null value that
            // is not an enum throws.
            if (value == null)
                return null;

            Type enumType = value.GetType();

            if (!enumType.IsEnum)
                throw new NotSupportedException();

            return GetDescription(enumType, value);
        }

        private static string GetDescription(Type enumType, object value)
        {
            // A combined flags value or an unnamed number finds no field and shows its own text.
            FieldInfo field = enumType.GetField(value.ToString());
            if (field == null)
                return value.ToString();
            DescriptionAttribute attribute = (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));

            // A member without a Description falls back to its field name, so a member Red with no
            // attribute shows "Red".
            if (attribute == null)
                return field.Name;

            return attribute.Description;
        }
    }
}
