using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace TelbeRen.WpfUtilities.Converters
{
    /// <summary>
    /// This value converter will take the value of a boolean and return the negative/opposite
    /// of that boolean
    /// </summary>
    public class NegateBooleanConverter : MarkupExtension, IValueConverter
    {
        /// <summary>
        /// This function will do the conversion from a boolean to the opposite/negative
        /// of that boolean
        /// </summary>
        /// <param name="value">original boolean value</param>
        /// <param name="targetType">target type of the value convresion, always boolean</param>
        /// <param name="parameter">not used</param>
        /// <param name="culture">not used</param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null or non-bool input throws an invalid cast; there is no fallback value.
            return !(bool)value;
        }

        /// <summary>
        /// This function is the inverse of convert. It converts from a negtive boolean back to 
        /// the positive boolean
        /// </summary>
        /// <param name="value">original negative boolean</param>
        /// <param name="targetType">target type of the boolean, always boolean</param>
        /// <param name="parameter">not used</param>
        /// <param name="culture">not used</param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Negation is its own inverse, so two-way bindings round-trip without extra state.
            return !(bool)value;
        }

        /// <summary>
        /// This function allows the value converter to be used and referenced in XAML directly without
        /// further instantiation
        /// </summary>
        /// <param name="serviceProvider">service provider</param>
        /// <returns>this converter</returns>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Returning itself lets XAML use the converter inline as a markup extension instead of
            // a declared resource.
            return this;
        }
    }
}
