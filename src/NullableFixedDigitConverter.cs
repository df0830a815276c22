/*
 * Shows a value as a zero-padded whole number and turns entered text back into the binding's
 * numeric or Boolean target type. Convert reads the digit count from the converter parameter,
 * falling back to the shared DefaultDigitCount. ConvertBack treats null and empty text as null for
 * every supported target type. It parses any other text with that type's Parse method and throws
 * for types it does not handle.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace PELBEZA.Controls.TextBox.DNF4
{
    public class NullableFixedDigitConverter : IValueConverter
    {

        /// <summary>
        /// Static and writable, so a change affects every instance of this converter and any later
        /// conversion that has no parameter.
        /// </summary>
        public static ushort DefaultDigitCount = 2;

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            ushort digitCount = DefaultDigitCount;

            #region Parameter Check
            // Null is shown as an empty box rather than as zeros.
            if (value == null)
            {
                return string.Empty;
            }
            #endregion

            if (parameter != null)
            {
                // The parameter may be a number or numeric text such as "3"; anything that is not
                // a valid unsigned 16-bit number makes Convert.ToUInt16 throw.
                digitCount = System.Convert.ToUInt16(parameter);
            }

            // The D format pads with leading zeros and works on integral values only: 7 with 3
            // digits gives "007", -7 gives "-007", and longer values are not cut.
            return string.Format("{0:D" + digitCount + "}", value);
            
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {

            #region Parameter Check
            // Anything other than text or null is rejected before the target type is checked.
            if (!(value is string) && !(value == null))
            {
                throw new ArgumentException("Es muß ein String oder null übergeben werden.", "value");
            }
            #endregion

            // Each branch accepts both the plain and the nullable form of one type. Parse uses the
            // current culture, not the culture argument, and throws on text it cannot read or on
            // values out of range. Leading zeros from Convert parse fine, so "007" returns 7.
            if (targetType == typeof(decimal) || targetType == typeof(decimal?))
            {
                if (value == null || string.IsNullOrEmpty((string)value))
                {
                    return null;
                }
                else
                {
                    return decimal.Parse((string)value);
                }
            }

            if (targetType == typeof(double) || targetType == typeof(double?))
            {
                if (value == null || string.IsNullOrEmpty((string)value))
                {
                    return null;
                }
                else
                {
                    return double.Parse((string)value);
                }
            }
            if (targetType == typeof(float) || targetType == typeof(float?))
            {
                if (value == null || string.IsNullOrEmpty((string)value))
                {
                    return null;
                }
                else
                {
                    return float.Parse((string)value);
                }
            }
            if (targetType == typeof(short) || targetType == typeof(short?))
            {
                if (value == null || string.IsNullOrEmpty((string)value))
                {

                    return null;
                }
                else
                {
                    return short.Parse((string)value);
                }
            }

            if (targetType == typeof(int) || targetType == typeof(int?))
            {
                if (value == null || string.IsNullOrEmpty((string)value))
                {
                    return null;
                }
                else
                {
                    return int.Parse((string)value);
                }

            }

            if (targetType == typeof(long) || targetType == typeof(long?))
            {
                if (value == null || string.IsNullOrEmpty((string)value))
                {
                    return null;
                }
                else
                {
                    return long.Parse((string)value);
                }
            }

            if (targetType == typeof(ushort) || targetType == typeof(ushort?))
            {
                if (value == null || string.IsNullOrEmpty((string)value))
                {
                    return null;
                }
                else
                {
                    return ushort.Parse((string)value);
                }
            }

            if (targetType == typeof(uint) || targetType == typeof(uint?))
            {
                if (value == null || string.IsNullOrEmpty((string)value))
                {
                    return null;
                }
                else
                {
                    return uint.Parse((string)value);
                }
            }

            if (targetType == typeof(ulong) || targetType == typeof(ulong?))
            {
                if (value == null || string.IsNullOrEmpty((string)value))
                {
                    return null;
                }
                else
                {
                    return ulong.Parse((string)value);
                }
            }

            if (targetType == typeof(byte) || targetType == typeof(byte?))
            {
                if (value == null || string.IsNullOrEmpty((string)value))
                {
                    return null;
                }
                else
                {
                    return byte.Parse((string)value);
                }
            }
            if (targetType == typeof(sbyte) || targetType == typeof(sbyte?))
            {
                if (value == null || string.IsNullOrEmpty((string)value))
                {
                    return null;
                }
                else
                {
                    return sbyte.Parse((string)value);
                }
            }
            // Boolean text must read "True" or "False", in any letter case.
            if (targetType == typeof(bool) || targetType == typeof(bool?))
            {
                if (value == null || string.IsNullOrEmpty((string)value))
                {
                    return null;
                }
                else
                {
                    return bool.Parse((string)value);
                }
            }


            // Reached for any target type not listed above, such as string or DateTime.
            throw new NotSupportedException(
                string.Format("NullableInt32Converter.ConvertBack der Typ {0} wird nicht unterstützt.", targetType)
                );
        }

        #endregion
    }
}
