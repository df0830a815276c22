/*
 * Formats a DateTime as "HH:mm:ss" for display and parses text back into a nullable DateTime.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows;

namespace PELBEZA.Controls.TextBox.DNF4
{
    /// <summary>
    /// This class convert the bounded DateTime? object
    /// to a string used for showing.
    /// </summary>
    [ValueConversion(typeof(DateTime), typeof(string))]
    public class TimeValueConverter
        : IValueConverter
    {
        #region IValueConverter Member

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value yields null; any other non-DateTime value makes this cast throw
            // InvalidCastException.
            DateTime? date = (DateTime?)value;

            if(date != null)
                return date.Value.ToString("HH:mm:ss");
            else
                return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if(value is string)
            {
                string str = (string)(value);

                if(!String.IsNullOrEmpty(str))
                {
                    DateTime date;
                    // Parsing uses the current culture, and time-only text such as "08:15" gets
                    // the current date. Empty, non-string or unparsable input ends as null.
                    if (DateTime.TryParse(str, out date))
                        return (DateTime?)date;
                }
            }

            return (DateTime?)null;
        }

        #endregion
    }
}
