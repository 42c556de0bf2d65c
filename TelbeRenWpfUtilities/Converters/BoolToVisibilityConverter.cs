using System;
using System.Windows;
using System.Windows.Data;

namespace TelbeRen.WpfUtilities.Converters
{
    /// <summary>
    /// Declares bool to Visibility for designers and tools; the conversion itself is enforced by
    /// the checks in Convert.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class BoolToVisibilityConverter : IValueConverter
    {
        #region Public methods

        /// <summary>
        /// Data conversion with boolean being true making the visibility visible 
        /// </summary>
        /// <param name="value">value to convert</param>
        /// <param name="targetType">target type of the conversion</param>
        /// <param name="parameter">parameter</param>
        /// <param name="culture">culture</param>
        /// <returns>converted strong</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any target other than Visibility throws.
            if (targetType != typeof(Visibility))
                throw new InvalidOperationException("The target must be a boolean");

            // A null or non-bool value throws an invalid cast here; false collapses the element so
            // it takes no layout space.
            return (bool)value ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Converting back is not supported
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion //Public methods
    }
}
