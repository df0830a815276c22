/*
 * Turns the seconds part of a date-time value into a clock-hand angle in degrees; ConvertBack
 * always yields null.
 */
using System;
using System.Windows.Data;

namespace PELBEZA.Controls.TextBox.DNF4.Converter
{
    [ValueConversion(typeof(int), typeof(string))]
    public class SecoundToAngle : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            DateTime dv = System.Convert.ToDateTime(value);

            // Six degrees per second: 15 seconds gives 90, and 59 gives 354.
            double grad = dv.Second * 6;

            return grad;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
