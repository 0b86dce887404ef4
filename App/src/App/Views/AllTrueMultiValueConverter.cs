using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;


namespace App.Views
{
    public sealed class AllTrueMultiValueConverter : IMultiValueConverter
    {
        /// <summary>
        /// True only when every value is the boxed bool true; an empty array gives true and a null
        /// array gives null.
        /// </summary>
        public object Convert(object[] a, Type b, object c, CultureInfo e)
        {
            if (a == null) return null;

            return a.All(value => object.Equals(value, true));
        }

        public object[] ConvertBack(object a, Type[] b, object c, CultureInfo e)
        {
            throw new NotSupportedException();
        }
    }
}
