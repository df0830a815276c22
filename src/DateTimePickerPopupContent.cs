/*
 * Popup content that pairs a templated TimePicker with a Calendar and exposes their selections as
 * the nullable TimeValue and DateValue properties. OnApplyTemplate finds both parts by name and
 * binds their selected time and date two-way to these properties, so edits on either side flow
 * through them. The change callbacks also push TimeValue into the picker and move the calendar's
 * shown month to DateValue. SelectedDateTimeValue joins the two into one value, and the parts' own
 * change notifications are passed on as SelectedTimesChanged and SelectedDatesChanged.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace PELBEZA.Controls.TextBox.DNF4
{
    [TemplatePart(Name = Element_TimeInput, Type = typeof(TimePicker))]
    [TemplatePart(Name = Element_Calender, Type = typeof(Calendar))]
    internal class DateTimePickerPopupContent : ContentControl
    {
        #region PartNames
        /// <summary>
        /// Template part names are matched exactly, including letter case, so a template must use
        /// these strings as written.
        /// </summary>
        public const string Element_TimeInput = "Part_TimeInput";
        public const string Element_Calender = "PART_Calender";
        #endregion

        #region Construction
        public DateTimePickerPopupContent() : base()
        {
            // Applying the template here lets the parts and their bindings exist as soon as the
            // control is built, provided a template is already available.
            ApplyTemplate();
        }
        #endregion

        #region DependencyProperty TimeValue
        /// <summary>
        /// TimeValue binds two-way by default and pushes to its source on every change rather than
        /// on focus loss; the metadata also prohibits animating it.
        /// </summary>
        public static readonly DependencyProperty TimeValueProperty =
            DependencyProperty.Register("TimeValue", typeof(DateTime?), typeof(DateTimePickerPopupContent),
                new FrameworkPropertyMetadata(
                    null,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    OnTimeValueChanged,
                    CoerceTimeValue,
                    true,
                    System.Windows.Data.UpdateSourceTrigger.PropertyChanged));


        /// <summary>
        /// Copies the new value into the picker once the template part exists; any exception thrown
        /// in the process is swallowed.
        /// </summary>
        private static void OnTimeValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                DateTimePickerPopupContent lPopContent = (DateTimePickerPopupContent)d;

                if (lPopContent.pTimePicker != null)
                {
                    lPopContent.pTimePicker.SelectedTime = lPopContent.TimeValue;
                }

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns the value unchanged; no clamping or rounding takes place.
        /// </summary>
        private static object CoerceTimeValue(DependencyObject d, object value)
        {
            return value;
        }

        public DateTime? TimeValue
        {
            get { return (DateTime?)GetValue(TimeValueProperty); }
            set { SetValue(TimeValueProperty, value); }
        }
        #endregion

        #region DependencyProperty DateValue
        public static readonly DependencyProperty DateValueProperty =
            DependencyProperty.Register("DateValue", typeof(DateTime?), typeof(DateTimePickerPopupContent),
                new FrameworkPropertyMetadata(null,
                    OnDateValueChanged,
                    CoerceDateValue));

        /// <summary>
        /// When a date is set, the calendar's display date follows so the selected month is
        /// visible; clearing the date leaves the shown month alone.
        /// </summary>
        private static void OnDateValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                DateTimePickerPopupContent lPopContent = (DateTimePickerPopupContent)d;

                if (lPopContent.pCalendar != null)
                {
                    if (lPopContent.DateValue != null)
                        lPopContent.RefreshCalendarDisplay();
                }

            }
            catch (Exception)
            {
            }
        }
        private static object CoerceDateValue(DependencyObject d, object value)
        {
            return value;
        }

        public DateTime? DateValue
        {
            get { return (DateTime?)GetValue(DateValueProperty); }
            set { SetValue(DateValueProperty, value); }
        }
        #endregion

        /// <summary>
        /// Takes year, month and day from DateValue and hour, minute and second from TimeValue.
        /// Milliseconds are dropped, and null comes back if either part is null.
        /// </summary>
        public DateTime? SelectedDateTimeValue
        {
            get
            {
                if (DateValue != null && TimeValue != null)
                {
                    return new DateTime(DateValue.Value.Year, DateValue.Value.Month, DateValue.Value.Day, TimeValue.Value.Hour, TimeValue.Value.Minute, TimeValue.Value.Second);
                }
                else
                {
                    return null;
                }
            }
        }


        static DateTimePickerPopupContent()
        {
            // Points the default style key at this type so the style defined for it in the theme
            // is picked up.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DateTimePickerPopupContent), new FrameworkPropertyMetadata(typeof(DateTimePickerPopupContent)));
        }

        #region Selected Dates&Times changed events
        /// <summary>
        /// Raised from the handlers below when the calendar selection or the picker time changes,
        /// for code that listens on this content instead of on the parts.
        /// </summary>
        public event EventHandler SelectedDatesChanged;
        public event EventHandler SelectedTimesChanged;
        #endregion

        #region References to Template Controls
        TimePicker pTimePicker;
        Calendar pCalendar;
        #endregion

        #region OnApplyTemplate
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();



            // Both parts are cast and used without a null check, so the template must contain them
            // with the expected types.
            pTimePicker = (TimePicker)this.GetTemplateChild(Element_TimeInput);

            pTimePicker.TimeChanged += pTimePicker_TimeChanged;

            // The binding's source is this control, linking the picker's SelectedTime_Property to
            // TimeValue.
            System.Windows.Data.Binding lTimeBinding = new System.Windows.Data.Binding();
            lTimeBinding.Source = this;
            lTimeBinding.Path = new PropertyPath("TimeValue");
            lTimeBinding.Mode = System.Windows.Data.BindingMode.TwoWay;

            pTimePicker.SetBinding(TimePicker.SelectedTime_Property, lTimeBinding);

            pCalendar = (Calendar)this.GetTemplateChild(Element_Calender);

            // Shows DateValue's month before the date binding is attached.
            RefreshCalendarDisplay();
            System.Windows.Data.Binding lDateBinding = new System.Windows.Data.Binding();
            lDateBinding.Source = this;
            lDateBinding.Path = new PropertyPath("DateValue");
            lDateBinding.Mode = System.Windows.Data.BindingMode.TwoWay;

            pCalendar.SetBinding(Calendar.SelectedDateProperty, lDateBinding);
            pCalendar.SelectedDatesChanged += pCalendar_SelectedDatesChanged;

        }

        private void RefreshCalendarDisplay()
        {
            if (pCalendar != null)
            {
                if (DateValue != null)
                {
                    pCalendar.DisplayDate = DateValue.Value;
                }
            }
        }
        #endregion

        #region Events
        protected virtual void OnSelectedDatesChanged(EventArgs args)
        {
            if (this.SelectedDatesChanged != null)
            {
                SelectedDatesChanged(this, args);
            }
        }



        protected virtual void OnSelectedTimesChanged(EventArgs args)
        {
            if (this.SelectedTimesChanged != null)
            {
                SelectedTimesChanged(this, args);
            }
        }

        void pCalendar_SelectedDatesChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs args)
        {
            // The calendar's SelectionChangedEventArgs are passed on as the event arguments.
            OnSelectedDatesChanged(args);
        }

        void pTimePicker_TimeChanged(object sender, RoutedEventArgs e)
        {
            // No details of the time change are passed on.
            OnSelectedTimesChanged(EventArgs.Empty);
        }
        #endregion


    }
}
