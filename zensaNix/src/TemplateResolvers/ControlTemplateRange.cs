/*
 * Picks a ControlTemplate for a bound value by walking the ranges in list order and returning the
 * template of the first range whose bounds contain the value. If no range matches, it returns
 * OtherwiseTemplate. Ranges are added as XAML content through TemplateRanges.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

namespace zensaNix.TemplateResolvers
{
    internal sealed class ControlTemplateRange
    {
        public ValueRange Range { get; set; }

        public ControlTemplate Template { get; set; }
    }

    [ContentProperty("TemplateRanges")]
    internal sealed class RangeTemplateResolver : IValueConverter
    {
        public List<ControlTemplateRange> TemplateRanges => templateRanges;

        public ControlTemplate OtherwiseTemplate { get; set; }

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The first match wins, so with ranges 0–10 and 5–20, a value of 7.0 gets the first
            // range's template.
            foreach (var controlTemplateRange in templateRanges)
            {
                // Entries without a Range are skipped rather than treated as matching everything.
                if (controlTemplateRange.Range != null && controlTemplateRange.Range.Contains(value))
                {
                    return controlTemplateRange.Template;
                }
            }

            return OtherwiseTemplate;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion

        private readonly List<ControlTemplateRange> templateRanges = new List<ControlTemplateRange>();
    }
}
