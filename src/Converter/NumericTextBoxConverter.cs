/*
 * Formats a double for a NumericTextBox and parses text back into a double. Convert expects the
 * NumericTextBox itself as the converter parameter. It clamps the value to the control's optional
 * MinimumValue and MaximumValue. It then writes the value either as a zero-padded whole number or
 * through a composite format built from FixedDigitLength and DecimalPleaces, and appends
 * ValueUnit. ConvertBack pulls the first run of digits out of the text, with an optional minus
 * sign and one decimal separator, and parses it with the control's DecimalSeparator, so a trailing
 * unit is dropped.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Data;
using System.Globalization;
using System.Text.RegularExpressions;

namespace PELBEZA.Controls.TextBox.DNF4.Converter
{
    [ValueConversion(typeof(double), typeof(string))]
    class NumericTextBoxConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            // Any value that is not a double, null included, is shown as an empty string.
            if (value is double)
            {
                StringBuilder lSb = new StringBuilder();
                double d_value = (double)value;


                if (parameter is NumericTextBox)
                {
                    NumericTextBox pNumTextBox = (NumericTextBox)parameter;

                    #region Build MinimumValue

                    // Minimum is applied before maximum, so if MinimumValue exceeds MaximumValue
                    // the result ends up at MaximumValue.
                    if (pNumTextBox.MinimumValue != null)
                    {
                        if (d_value < pNumTextBox.MinimumValue.Value)
                        {
                            d_value = pNumTextBox.MinimumValue.Value;
                        }
                    }
                    #endregion

                    #region Build MaximumValue
                    if (pNumTextBox.MaximumValue != null)
                    {
                        if (d_value > pNumTextBox.MaximumValue.Value)
                        {
                            d_value = pNumTextBox.MaximumValue.Value;
                        }
                    }
                    #endregion

                    #region Build IntegerValue

                    if (!pNumTextBox.AllowFloatValue)
                    {
                        // Convert.ToInt64 rounds to the nearest whole number, with halves going to
                        // the even neighbour, so 2.5 becomes 2 and 3.5 becomes 4.
                        long lInt = System.Convert.ToInt64(d_value);

                        lSb.AppendFormat("{0}", lInt);
                        if (pNumTextBox.FixedDigitLength != null)
                        {
                            // The minus sign does not count toward the digit length, so zeros go
                            // in after it: -7 with FixedDigitLength 3 grows from "-7" to "-07" to
                            // "-007".
                            while (lSb.Length < pNumTextBox.FixedDigitLength.Value + ((lInt < 0) ? 1 : 0))
                            {
                                lSb.Insert((lInt < 0) ? 1 : 0, '0');
                            }
                        }
                    }
                    else
                    {
                        // Builds a composite format string. FixedDigitLength 2 and DecimalPleaces
                        // 3 give {0:00.000}, so 3.14159 shows as 03.142. No digit length with 2
                        // places gives {0:0.00}, and neither setting leaves plain {0}.
                        StringBuilder lFormatBuilder = new StringBuilder();
                        lFormatBuilder.Append("{0");
                        if (pNumTextBox.FixedDigitLength != null)
                        {
                            lFormatBuilder.Append(":");
                            for (int i = 0; i < pNumTextBox.FixedDigitLength.Value; i++)
                            {
                                lFormatBuilder.Append('0');
                            }

                        }

                        if (pNumTextBox.DecimalPleaces != null)
                        {
                            //:09.03 / :.09 => :0.09
                            if (pNumTextBox.FixedDigitLength == null)
                            {
                                lFormatBuilder.Append(":0");
                            }
                            else if (lFormatBuilder.Length < 3)
                                lFormatBuilder.Append(":");

                            lFormatBuilder.Append(".");

                            for (int i = 0; i < pNumTextBox.DecimalPleaces.Value; i++)
                            {
                                lFormatBuilder.Append('0');
                            }
                        }

                        lFormatBuilder.Append("}");

                        // AppendFormat without a provider uses the current culture's decimal
                        // separator, not the culture argument.
                        lSb.AppendFormat(lFormatBuilder.ToString(), d_value);
                    }

                    # endregion

                    # region Append ValueUnit
                    // The unit is appended directly, with no space before it.
                    if (lSb.Length != 0 && !string.IsNullOrEmpty(pNumTextBox.ValueUnit))
                    {
                        lSb.Append(pNumTextBox.ValueUnit);
                    }
                    #endregion
                }
                else
                {
                    // Without a NumericTextBox parameter the double is shown unformatted.
                    lSb.AppendFormat("{0}", value);
                }

                return lSb.ToString();
            }
            else
                return string.Empty;

        }

        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {

            if (value is string)
            {
                string lString = (string)value;


                if (parameter is NumericTextBox)
                {
                    NumericTextBox pNumTextBox = (NumericTextBox)parameter;
                    //An optional minus sign, then only 0-9 split by the decimal separator
                    string lRegExTemplate = "-?[0-9]+" + "\\" + pNumTextBox.DecimalSeparator + "?" + "[0-9]*";
                    Match lMatch;

                    // A copy of the current culture's number format is changed, so the shared
                    // culture object stays as it is, and only the decimal separator comes from the
                    // control.
                    NumberFormatInfo lCurInfo = (NumberFormatInfo)System.Globalization.CultureInfo.CurrentCulture.NumberFormat.Clone();
                    lCurInfo.NumberDecimalSeparator = pNumTextBox.DecimalSeparator;

                    // Regex.Match takes the first match anywhere in the text, so "12,5 kg" with
                    // separator "," yields "12,5" and "abc-3" yields "-3".
                    lMatch = Regex.Match(lString, lRegExTemplate, RegexOptions.IgnorePatternWhitespace);
                    if (lMatch.Success)
                    {
                        return System.Convert.ToDouble(lMatch.Value, lCurInfo);
                    }
                }
            }

            // Non-string input, a missing NumericTextBox parameter and text without digits all
            // come back as 0.0.
            return 0.0;
            #endregion
        }
    }
}
