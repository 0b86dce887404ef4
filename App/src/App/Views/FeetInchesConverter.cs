/*
 * Formats a float length for display, pairing the plain value with a feet, inches and quarter-inch
 * form; converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace App.Views
{
	public sealed class FeetInchesConverter : IValueConverter
	{
		private static readonly string[] InchFractions = new string[4] { "", ResourceStrings4.GetString(-194583819), ResourceStrings4.GetString(-194577139), ResourceStrings4.GetString(-194577147) };

		private static string Format(float value)
		{
			string text = string.Format(ResourceStrings4.GetString(-194577123), value);
			int num = InchFractions.Length;
			float num2 = 0.0254f / num;
			// The value is treated as metres (0.0254 per inch) and rounded to whole quarter
			// inches, then split. For example, 1.0 gives 158 quarters: 3 feet, 3 inches and
			// fraction index 2.
			int num3 = (int)Math.Round(value / num2);
			int num4 = num3 / (12 * num);
			num3 -= num4 * 12 * num;
			int num5 = num3 / num;
			num3 -= num5 * num;
			string text2 = InchFractions[num3];
			string text3 = string.Format(ResourceStrings4.GetString(-194577108), num4, num5, text2);
			return string.Format(ResourceStrings4.GetString(-194577101), text, text3);
		}

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value == null)
			{
				return null;
			}
			return Format((float)value);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
