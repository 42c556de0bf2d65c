using TelbeRen.ValiFrame.Base;
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace TelbeRen.WpfUtilities.Converters
{
    /// <summary>
    /// This converter will return a true or false based on the current
    /// AccessRightsE of a VFParameter
    /// </summary>
    public class AccessRightsToBoolean : MarkupExtension, IValueConverter
    {
		/// <summary>
		/// Only ever set to false here, so Expert values convert to false unless this field is
		/// changed.
		/// </summary>
		private bool isInExpertMode;

		/// <summary>
		/// Constructor to create a converter
		/// </summary>
		public AccessRightsToBoolean()
		{
			isInExpertMode = false;
		}

		/// <summary>
        /// This will take the value given for an access right and return whether it's to be Enabled
        /// or Disabled
        /// </summary>
        /// <returns>True or False based on the access level given in value</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null and non-AccessRightE values give false, so an unbound or wrong-typed binding
            // disables the control.
            if (!(value is AccessRightE))
            {
                return false;
            }

            // A boxed AccessRightE always matches this nullable test, so the branch always runs
            // for any value past the previous check.
            if (value is AccessRightE?)
            {
                if (((AccessRightE?)value == AccessRightE.Normal))
                {
                    // Normal is enabled regardless of mode; Expert needs expert mode; any other
                    // value gives false.
                    return true;
                }
                else if (((AccessRightE?)value == AccessRightE.Expert) && isInExpertMode)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// This function is not supported because there is no way to go back to VFParameter
        /// from boolean
        /// </summary>
        /// <returns>Not supported</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("Cannot convert back from Boolean to " + targetType.ToString() + " on the same VFParameter");
        }

        /// <summary>
        /// This function is part of default WPF that when attached to an XAML file, it will allow the converter
        /// to be and used as a resource key
        /// </summary>
        /// <param name="serviceProvider">the service privider</param>
        /// <returns></returns>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
