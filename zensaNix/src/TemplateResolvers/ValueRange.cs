/*
 * Tests whether a value lies within optional inclusive bounds; a bound that is not set places no
 * limit.
 */
using System;

namespace zensaNix.TemplateResolvers
{
    internal sealed class ValueRange
    {
        public double? Minimum { get; set; }

        public double? Maximum { get; set; }

        public bool Contains(object value)
        {
            // The value must be a boxed double or null; with Minimum 0, a value of 0.0 passes and
            // null fails.
            if (Minimum != null && Minimum.Value.CompareTo(value) > 0)
            {
                return false;
            }

            if (Maximum != null && Maximum.Value.CompareTo(value) < 0)
            {
                return false;
            }

            return true;
        }
    }
}
