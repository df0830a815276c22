/*
 * Turns a nullable DateTime into display text and back, using the FormatString of the optional
 * Source control when it is set and "dd.MM.yyyy HH:mm:ss" otherwise. Null or non-date input shows
 * as an empty string, and text that cannot be parsed converts back to null.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Controls;

namespace PELBEZA.Controls.TextBox.DNF4.Converter
{
    /// <summary>
    /// This class convert the bounded DateTime? object
    /// to a string used for showing.
    /// </summary>
    [ValueConversion(typeof(DateTime?), typeof(string))]
    class DateTimeConverter
        : IValueConverter
    {
        /// <summary>
        /// Optional; while it is null, both directions use the built-in format.
        /// </summary>
        public DateTimePicker Source { get; set; }

        #region IValueConverter Member

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            DateTime? dateTime = default(DateTime?);

            string displayText = string.Empty;

            string formatStr = "dd.MM.yyyy HH:mm:ss";

            if (value is DateTime?)
                dateTime = (DateTime?)value;
            else if (value is DateTime)
                dateTime = (DateTime)value;

            if (Source != null)
                formatStr = Source.FormatString;
            
            if (dateTime.HasValue)
                displayText = dateTime.Value.ToString(formatStr);

            return displayText;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string)
            {
                string str = (string)value;
                
                string formatStr = "dd.MM.yyyy HH:mm:ss";

                if (Source != null)
                    formatStr = Source.FormatString;

                DateTime dateTime;
                // The exact pattern is tried first with the current culture. If that fails, a
                // general parse still accepts other layouts, so time-only text such as "14:07"
                // also succeeds.
                if (DateTime.TryParseExact(str, formatStr, CultureInfo.CurrentCulture, DateTimeStyles.None, out dateTime) ||
                    DateTime.TryParse(str, out dateTime))
                {
                    return dateTime;
                }
            }

            return default(DateTime?);
        }

        #endregion
    }
}
