namespace App.CharacterEditor
{
  using System;
  using System.Windows;
  using System.Windows.Data;

  /// <summary>
  /// A type converter.
  /// </summary>
  public sealed class BoolToIntConverter : IValueConverter
  {
    /// <summary>
    /// Converter method.
    /// </summary>
    /// <param name="value">Value to convert.</param>
    /// <param name="targetType">Target type.</param>
    /// <param name="parameter">Converter parameter.</param>
    /// <param name="culture">Locale culture.</param>
    /// <returns>Converted value.</returns>
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // Throws on null or non-bool input, since the value is cast directly; true maps to 1 and
      // false to 0.
      return ((bool)value) ? 1 : 0;
    }

    /// <summary>
    /// Backward converter method.
    /// </summary>
    /// <param name="value">Value to convert.</param>
    /// <param name="targetType">Target type.</param>
    /// <param name="parameter">Converter parameter.</param>
    /// <param name="culture">Locale culture.</param>
    /// <returns>Converted value.</returns>
    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // Any non-zero integer converts back to true; a non-int value throws on the cast.
      return (int)value != 0;
    }
  }
}
