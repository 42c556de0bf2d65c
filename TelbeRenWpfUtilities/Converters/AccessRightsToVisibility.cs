using TelbeRen.ValiFrame.Base;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace TelbeRen.WpfUtilities.Converters
{
    /// <summary>
    /// This converter will return a visibility based on the current AccessRightsE
    /// of a VFParameter
    /// </summary>
    public class AccessRightsToVisibility : MarkupExtension, IValueConverter
    {
		/// <summary>
		/// Only ever set to false here, so Expert values stay collapsed unless this field is
		/// changed.
		/// </summary>
		private bool isInExpertMode;

		/// <summary>
		/// Constructor to initialize the converter
		/// </summary>
		public AccessRightsToVisibility()
		{
			isInExpertMode = false;
		}

		/// <summary>
        /// This will take the value given for an access right and return whether it's to be Visible
        /// or Hidden
        /// </summary>
        /// <returns>Visible or Hidden visibility based on the access level given in value</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Wrong-typed or null input gives Hidden, which keeps layout space, while the
            // fall-through gives Collapsed, which does not.
            if (!(value is AccessRightE))
            {
                return Visibility.Hidden;
            }

            if (value is AccessRightE?)
            {
                // Normal is always visible; Expert is visible only in expert mode; other values
                // fall through to Collapsed.
                if (((AccessRightE?)value == AccessRightE.Normal))
                {
                    return Visibility.Visible;
                }
                else if (((AccessRightE?)value == AccessRightE.Expert) && isInExpertMode)
                {
                    return Visibility.Visible;
                }
            }


            return Visibility.Collapsed;
        }

        /// <summary>
        /// This function is not supported because there is no way to go back to VFParameter
        /// from visibility
        /// </summary>
        /// <returns>Not supported</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("Cannot convert back from Visibility to " + targetType.ToString() + " on the same VFParameter");
        }

        /// <summary>
        /// This function is part of the default WPF that when attached to an XAML file, 
        /// it will allow the converter to be and used as a resource key
        /// </summary>
        /// <param name="serviceProvider">the service provider</param>
        /// <returns></returns>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
