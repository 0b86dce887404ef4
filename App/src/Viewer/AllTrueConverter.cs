/*
 * Combines several bound values into one bool that is true only when every value is a boxed true;
 * converting back is not supported.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Viewer
{
    public sealed class AllTrueConverter : IMultiValueConverter
    {
        public object Convert(object[] a, Type b, object c, CultureInfo e)
        {
            if (a == null)
            {
                return null;
            }
            // An empty array yields true; null, strings and other non-bool values count as false.
            bool allTrue = a.All(IsTrue);
            return allTrue;
        }

        public object[] ConvertBack(object a, Type[] b, object c, CultureInfo e)
        {
            throw new NotSupportedException();
        }

        static bool IsTrue(object a)
        {
            return Object.Equals(a, true);
        }
    }
}
