using ConvertImage;
using System;
using System.Globalization;
using System.Windows.Data;

namespace ConvertImageConfig
{
    /// <summary>
    /// Represents the NameConverter
    /// </summary>
    public class NameConverter : IValueConverter
    {
        /// <summary>
        /// Converts the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>The Converter</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Each supported enum type gets its own branch so the binding shows a sentence instead
            // of the raw member name; any other value passes through unchanged.
            if (value is ConvertImage.interp_t)
            {
                var valueEnum = (interp_t)value;
                switch (valueEnum)
                {
                    case interp_t.ALWAYS: return "Always Invert";
                    case interp_t.AUTO: return "Automatic (default)";
                    case interp_t.NEVER: return "Never Invert";
                    // Members without a label here fall back to their enum name, so a newly added
                    // member still displays something.
                    default: return valueEnum.ToString();
                }
            }
            else if (value is ConvertImage.rgb_t)
            {
                var valueEnum = (rgb_t)value;
                switch (valueEnum)
                {
                    // Only NO and YES have readable labels; other rgb_t values show their enum
                    // name.
                    case rgb_t.NO: return "Reduce image into single greyscale channel";
                    case rgb_t.YES: return "Produce multiplex image";
                    default: return valueEnum.ToString();
                }
            }
            else return value;
        }

        /// <summary>
        /// Converts BackValue
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>Not implemented Exception</returns>
        /// <exception cref="NotImplementedException"></exception>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Binding is one-way: a label text cannot be mapped back to an enum, so a two-way
            // binding on this converter throws.
            throw new NotImplementedException();
        }
    }
}
