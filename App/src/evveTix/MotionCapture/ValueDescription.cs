using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace evveTix.MotionCapture
{
    /// <summary>
    /// An enum value with the text of its Description attribute (the value's name when it has
    /// none), for lists that views offer to pick from.
    /// </summary>
    public sealed class ValueDescription
    {
        public ValueDescription(object value, string description)
        {
            Value = value;
            Description = description;
        }

        public object Value { get; private set; }

        public string Description { get; private set; }

        /// <summary>
        /// Every value of the enum, in declaration order.
        /// </summary>
        public static IList<ValueDescription> GetAllForEnum<T>() where T : struct
        {
            var list = new List<ValueDescription>();
            foreach (FieldInfo field in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                DescriptionAttribute attribute = field.GetCustomAttribute<DescriptionAttribute>();
                list.Add(new ValueDescription(field.GetValue(null), attribute != null ? attribute.Description : field.Name));
            }
            return list.AsReadOnly();
        }
    }
}
