/*
 * A templated WPF control that holds a time as a nullable DateTime in SelectedTime. Each set
 * clamps the value into the optional MinimumTime to MaximumTime range, and each change raises the
 * bubbling TimeChanged routed event. OnApplyTemplate wires the PART_InputTime text box and the two
 * repeat buttons, so the private handlers act only after it has run. The buttons step the hour,
 * minute or second picked by the caret position, wrapping within that field; the text box commits
 * parsed text on Enter, on losing focus and on a text drop. All these paths write through
 * SelectedTime, so coercion and the event apply to each.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace PELBEZA.Controls.TextBox.DNF4
{
    [TemplatePart(Name = ElementIncrementButton, Type = typeof(RepeatButton))]
    [TemplatePart(Name = ElementInputTime, Type = typeof(System.Windows.Controls.TextBox))]
    [TemplatePart(Name = ElementDecrementButton, Type = typeof(RepeatButton))]
    public class TimePicker 
        : Control
    {
        #region Const

        /// <summary>Der Name des Elementes in der CodeBehind-Datei</summary>
        protected const string ElementInputTime = "PART_InputTime";
        /// <summary>Der Name des Elementes in der CodeBehind-Datei</summary>
        protected const string ElementIncrementButton = "PART_IncrementButton";
        /// <summary>Der Name des Elementes in der CodeBehind-Datei</summary>
        protected const string ElementDecrementButton = "PART_DecrementButton";

        #endregion Const

        #region DependencyProperty

        #region UpDownWidth

        /// <summary>
        /// Default width is 30; nothing in this class reads it, so its effect comes only from the
        /// control template.
        /// </summary>
        public static readonly DependencyProperty UpDownWidthProperty =
        DependencyProperty.Register(
        "UpDownWidth",
        typeof(double),
        typeof(TimePicker),
        new PropertyMetadata(30d)
        );

        public double UpDownWidth
        {
            get { return (double)this.GetValue(UpDownWidthProperty); }
            set { this.SetValue(UpDownWidthProperty, value); }
        }

        #endregion

        #region SelectedTime

        /// <summary>Die aktuell ausgewählte Zeit.</summary>
        [Category("Value")]
        [Description("Die aktuell ausgewählte Zeit.")]
        public DateTime? SelectedTime
        {
            get
            {
                return (DateTime?)this.GetValue(SelectedTime_Property);
            }
            set
            {
                this.SetValue(SelectedTime_Property, value);
            }
        }
        /// <summary>Die aktuell ausgewählte Zeit.</summary>
        public static readonly DependencyProperty SelectedTime_Property =
            DependencyProperty.Register(
                "SelectedTime",
                typeof(DateTime?),
                typeof(TimePicker),
                new PropertyMetadata(
                    null,
                    OnSelectedTimeChanged,
                    OnCoerceSelectedTime
                ),
                OnSelectedTimeValidate
        );

        /// <summary>
        /// WPF calls this only when the coerced value differs from the old one, so setting the same
        /// time again raises no TimeChanged.
        /// </summary>
        private static void OnSelectedTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TimePicker timePicker = (TimePicker)d;

            timePicker.OnTimeChanged();
        }
        /// <summary>
        /// Clamps against MaximumTime first and MinimumTime second, comparing full DateTime values
        /// including the date. If the bounds cross, the minimum wins: with Max 10:00 and Min 12:00
        /// on the same day, 11:00 becomes 10:00 and then 12:00. Null passes through unchanged.
        /// </summary>
        private static object OnCoerceSelectedTime(DependencyObject d, object value)
        {
            TimePicker timePicker = (TimePicker)d;
            DateTime? objValue = (DateTime?)value;

            if (timePicker.MaximumTime != null)
                if (objValue != null & timePicker.MaximumTime != null)
                    if (objValue > timePicker.MaximumTime)
                        objValue = timePicker.MaximumTime;

            if (timePicker.MinimumTime != null)
                if (objValue != null & timePicker.MinimumTime != null)
                    if (objValue < timePicker.MinimumTime)
                        objValue = timePicker.MinimumTime;

            return objValue;
        }
        /// <summary>
        /// Casting null or a boxed DateTime succeeds; any other type throws here, which returns
        /// false and makes SetValue throw ArgumentException.
        /// </summary>
        private static bool OnSelectedTimeValidate(object value)
        {
            try
            {
                DateTime? objValue = (DateTime?)value;
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        #endregion

        #region MaximumTime

        /// <summary>Die maximal auswählbare Zeit.</summary>
        [Category("Value")]
        [Description("Die größte Zeit, welche eingegeben werden darf.")]
        public DateTime? MaximumTime
        {
            get
            {
                return (DateTime?)GetValue(MaximumTime_Property);
            }
            set
            {
                this.SetValue(MaximumTime_Property, value);
            }
        }
        /// <summary>Die maximal auswählbare Zeit.</summary>
        public static readonly DependencyProperty MaximumTime_Property =
            DependencyProperty.Register(
                "MaximumTime",
                typeof(DateTime?),
                typeof(TimePicker),
                new PropertyMetadata(
                    null,
                    OnMaximumTimeChanged,
                    OnCoerceMaximumTime
                ),
                OnMaximumTimeValidate
        );

        /// <summary>
        /// Setting SelectedTime here sends the current value back through OnCoerceSelectedTime and
        /// raises TimeChanged. A null new maximum leaves the selection alone; a selection of 18:00
        /// with a new maximum of 17:00 on the same day becomes 17:00.
        /// </summary>
        private static void OnMaximumTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TimePicker timePicker = (TimePicker)d;
            DateTime? propertyValue = (DateTime?)e.NewValue;

            if (timePicker.SelectedTime != null && propertyValue != null)
            {
                if (timePicker.SelectedTime.Value > propertyValue.Value)
                    timePicker.SelectedTime = propertyValue;
            }
        }
        /// <summary>
        /// Returns the value unchanged, so nothing orders MaximumTime against MinimumTime.
        /// </summary>
        private static object OnCoerceMaximumTime(DependencyObject d, object value)
        {
            return (DateTime?)value;
        }
        /// <summary>
        /// Accepts only null or DateTime values, the same check as OnSelectedTimeValidate.
        /// </summary>
        private static bool OnMaximumTimeValidate(object value)
        {
            try
            {
                DateTime? date = (DateTime?)value;
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        #endregion

        #region MinimumTime

        /// <summary>Die minimale auswählbare Zeit.</summary>
        [Category("Value")]
        [Description("Die kleinste Zeit, welche eingegeben werden darf.")]
        public DateTime? MinimumTime
        {
            get
            {
                return (DateTime?)GetValue(MinimumTime_Property);
            }
            set
            {
                this.SetValue(MinimumTime_Property, value);
            }
        }
        /// <summary>Die minimale auswählbare Zeit.</summary>
        public static readonly DependencyProperty MinimumTime_Property =
            DependencyProperty.Register(
                "MinimumTime",
                typeof(DateTime?),
                typeof(TimePicker),
                new PropertyMetadata(
                    null,
                    OnMinimumTimeChanged,
                    OnCoerceMinimumTime
                ),
                OnMinimumTimeValidate
        );

        /// <summary>
        /// Works like OnMaximumTimeChanged in reverse: a selection earlier than the new minimum is
        /// raised to it, which also raises TimeChanged.
        /// </summary>
        private static void OnMinimumTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TimePicker timePicker = (TimePicker)d;
            DateTime? propertyValue = (DateTime?)e.NewValue;

            if (timePicker.SelectedTime != null && propertyValue != null)
            {
                if (timePicker.SelectedTime.Value < propertyValue.Value)
                    timePicker.SelectedTime = propertyValue;
            }
        }
        private static object OnCoerceMinimumTime(DependencyObject d, object value)
        {
            return (DateTime?)value;
        }
        private static bool OnMinimumTimeValidate(object value)
        {
            try
            {
                DateTime? date = (DateTime?)value;
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        #endregion

        #endregion DependencyProperty

        #region RoutedEvent =========================================================================

        /// <summary>TimeChanged Event</summary>
        public static readonly RoutedEvent TimeChangedEvent =
            EventManager.RegisterRoutedEvent(
                "TimeChanged",
                RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(TimePicker)
            );

        /// <summary>TimeChanged Event</summary>
        public event RoutedEventHandler TimeChanged
        {
            // Because the event bubbles, ancestors of this control can also listen for it through
            // AddHandler.
            add { this.AddHandler(TimeChangedEvent, value); }
            remove { this.RemoveHandler(TimeChangedEvent, value); }
        }

        #endregion RoutedEvent =========================================================================

        #region Member

        /// <summary>
        /// Template parts, assigned in OnApplyTemplate and null before it runs; the button handlers
        /// return early while TextBox_Input is null.
        /// </summary>
        private System.Windows.Controls.TextBox TextBox_Input;
        private RepeatButton buttonIncrement;
        private RepeatButton buttonDecrement;

        #endregion Member

        #region Constructor
        
        /// <summary>
        /// Makes WPF look up the default style keyed by TimePicker, whose template must provide the
        /// three named parts.
        /// </summary>
        static TimePicker()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(TimePicker), new FrameworkPropertyMetadata(typeof(TimePicker)));
        }

        #endregion Constructor

        #region override

        /// <summary>
        /// The parts are cast directly. A part of the wrong type throws InvalidCastException, and a
        /// missing part yields null from GetTemplateChild, so the subscription after it throws
        /// NullReferenceException. Preview events let these handlers run before the text box's own
        /// key, focus and drag handling.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            TextBox_Input = (System.Windows.Controls.TextBox)base.GetTemplateChild(ElementInputTime);
            TextBox_Input.PreviewDragOver += TextBox_Input_PreviewDragOver;
            TextBox_Input.PreviewDrop += TextBox_Input_Drop;
            TextBox_Input.PreviewKeyDown += TextBox_Input_PreviewKeyDown;
            TextBox_Input.PreviewLostKeyboardFocus += TextBox_Input_PreviewLostKeyboardFocus;

            buttonIncrement = (RepeatButton)GetTemplateChild(ElementIncrementButton);
            buttonDecrement = (RepeatButton)GetTemplateChild(ElementDecrementButton);
            
            buttonIncrement.Click += buttonIncrement_Click;
            buttonDecrement.Click += buttonDecrement_Click;
        }
        
        #endregion override

        #region public

        /// <summary>
        /// Hour is 0 to 23, so the conversion to byte cannot overflow; an empty selection gives
        /// null.
        /// </summary>
        public byte? GetSelectedHour()
        {
            if (SelectedTime == null) return null;
            return Convert.ToByte(SelectedTime.Value.Hour);
        }
        public byte? GetSelectedMinute()
        {
            if (SelectedTime == null) return null;
            return Convert.ToByte(SelectedTime.Value.Minute);
        }
        public byte? GetSelectedSecond()
        {
            if (SelectedTime == null) return null;
            return Convert.ToByte(SelectedTime.Value.Second);
        }

        /// <summary>Löscht das ausgwählte Datum</summary>
        public void Clear()
        {
            // Goes through coercion, which passes null unchanged, and raises TimeChanged only if a
            // value was set.
            SelectedTime = null;
        }

        #endregion public

        #region protected

        /// <summary>Die größte Stunde, welche im Control ausgwählt werden kann.</summary>
        protected int MaximumHour
        {
            // Fixed field bounds that the button handlers use for wrap-around; they do not follow
            // MinimumTime or MaximumTime.
            get { return 23; }
        }
        /// <summary>Die kleinste Stunde, welche im Control ausgwählt werden kann.</summary>
        protected int MinimumHour
        {
            get { return 0; }
        }
        /// <summary>Die größte Minute, welche im Control ausgwählt werden kann.</summary>
        protected int MaximumMinute
        {
            get { return 59; }
        }
        /// <summary>Die kleinste Minute, welche im Control ausgwählt werden kann.</summary>
        protected int MinimumMinute
        {
            get { return 0; }
        }
        /// <summary>Die größte Sekunde, welche im Control ausgwählt werden kann.</summary>
        protected int MaximumSecound
        {
            get { return 59; }
        }
        /// <summary>Die kleinste Sekunde, welche im Control ausgwählt werden kann.</summary>
        protected int MinimumSecound
        {
            get { return 0; }
        }

        /// <summary>
        /// Called from OnSelectedTimeChanged after each real value change; an override that skips
        /// this base call suppresses TimeChanged.
        /// </summary>
        protected virtual void OnTimeChanged()
        {
            // Call RaiseEvent.
            RaiseEvent(new RoutedEventArgs(TimeChangedEvent));
        }

        #endregion protected

        #region private

        void buttonIncrement_Click(object sender, RoutedEventArgs e)
        {
            if (TextBox_Input == null)
                return;

            // With nothing selected, the first click only sets a start value, MinimumTime when set
            // or midnight on the first day of 2000, and does not step a field.
            if (SelectedTime == null)
            {
                if (MinimumTime != null)
                {
                    this.SelectedTime = MinimumTime;
                    return;
                }

                this.SelectedTime = new DateTime(
                    2000, 1, 1,
                    MinimumHour, MinimumMinute, MinimumSecound
                );

                return;
            }

            // The caret offset picks the field, assuming text laid out as HH:mm:ss: offsets 0 to 2
            // pick the hour, 3 to 5 the minute and 6 onwards the second. A field wraps without
            // carrying, so hour 23 becomes 0 while minutes and seconds stay. The new value still
            // passes coercion: with MaximumTime at 10:30 on the same day, stepping the hour from
            // 10:15 ends at 10:30, not 11:15.
            if (TextBox_Input.SelectionStart >= 0 && TextBox_Input.SelectionStart <= 2)
            {
                int int_value = SelectedTime.Value.Hour;

                int_value++;

                if (int_value > MaximumHour)
                    int_value = MinimumHour;

                this.SelectedTime = new DateTime(
                    SelectedTime.Value.Year,
                    SelectedTime.Value.Month,
                    SelectedTime.Value.Day,
                    int_value,
                    SelectedTime.Value.Minute,
                    SelectedTime.Value.Second
                );

                // Selects the two characters of the stepped field again, so repeated clicks keep
                // stepping the same field.
                TextBox_Input.SelectionStart = 0;
                TextBox_Input.SelectionLength = 2;
            }
            else if (TextBox_Input.SelectionStart >= 3 && TextBox_Input.SelectionStart <= 5)
            {
                // Example: caret at offset 4 with minute 59 gives minute 0 and keeps the hour, so
                // 08:59:10 becomes 08:00:10.
                int int_value = SelectedTime.Value.Minute;

                int_value++;

                if (int_value > MaximumMinute)
                    int_value = MinimumMinute;

                this.SelectedTime = new DateTime(
                    SelectedTime.Value.Year,
                    SelectedTime.Value.Month,
                    SelectedTime.Value.Day,
                    SelectedTime.Value.Hour,
                    int_value,
                    SelectedTime.Value.Second
                );

                TextBox_Input.SelectionStart = 3;
                TextBox_Input.SelectionLength = 2;
            }
            else if (TextBox_Input.SelectionStart >= 6)
            {
                // Any offset from 6 on, including one past the end of the text, steps the seconds.
                int int_value = SelectedTime.Value.Second;

                int_value++;

                if (int_value > MaximumSecound)
                    int_value = MinimumSecound;

                this.SelectedTime = new DateTime(
                    SelectedTime.Value.Year,
                    SelectedTime.Value.Month,
                    SelectedTime.Value.Day,
                    SelectedTime.Value.Hour,
                    SelectedTime.Value.Minute,
                    int_value
                );

                TextBox_Input.SelectionStart = 6;
                TextBox_Input.SelectionLength = 2;
            }
        }


        /// <summary>
        /// Works like buttonIncrement_Click: an empty selection gets the same start value, and a
        /// field stepped below its lower bound wraps to the top, so hour 0 becomes 23.
        /// </summary>
        void buttonDecrement_Click(object sender, RoutedEventArgs e)
        {
            if (TextBox_Input == null)
                return;

            if (SelectedTime == null)
            {
                if (MinimumTime != null)
                {
                    this.SelectedTime = MinimumTime;
                    return;
                }

                this.SelectedTime = new DateTime(
                    2000, 1, 1,
                    MinimumHour, MinimumMinute, MinimumSecound
                );

                return;
            }

            if (TextBox_Input.SelectionStart >= 0 && TextBox_Input.SelectionStart <= 2)
            {
                int int_value = SelectedTime.Value.Hour;

                int_value--;

                if (int_value < MinimumHour)
                    int_value = MaximumHour;

                this.SelectedTime = new DateTime(
                    SelectedTime.Value.Year,
                    SelectedTime.Value.Month,
                    SelectedTime.Value.Day,
                    int_value,
                    SelectedTime.Value.Minute,
                    SelectedTime.Value.Second
                );

                TextBox_Input.SelectionStart = 0;
                TextBox_Input.SelectionLength = 2;
            }
            else if (TextBox_Input.SelectionStart >= 3 && TextBox_Input.SelectionStart <= 5)
            {
                // Minute 0 steps to 59 with the hour unchanged, so 09:00:00 becomes 09:59:00.
                int int_value = SelectedTime.Value.Minute;

                int_value--;

                if (int_value < MinimumMinute)
                    int_value = MaximumMinute;

                this.SelectedTime = new DateTime(
                    SelectedTime.Value.Year,
                    SelectedTime.Value.Month,
                    SelectedTime.Value.Day,
                    SelectedTime.Value.Hour,
                    int_value,
                    SelectedTime.Value.Second
                );

                TextBox_Input.SelectionStart = 3;
                TextBox_Input.SelectionLength = 2;
            }
            else if (TextBox_Input.SelectionStart >= 6)
            {
                int int_value = SelectedTime.Value.Second;

                int_value--;

                if (int_value < MinimumSecound)
                    int_value = MaximumSecound;

                this.SelectedTime = new DateTime(
                    SelectedTime.Value.Year,
                    SelectedTime.Value.Month,
                    SelectedTime.Value.Day,
                    SelectedTime.Value.Hour,
                    SelectedTime.Value.Minute,
                    int_value
                );

                TextBox_Input.SelectionStart = 6;
                TextBox_Input.SelectionLength = 2;
            }
        }

        /// <summary>
        /// Enter commits the text at once by running the focus-loss handler, which does not read
        /// its null event args. The key is not marked handled, so the text box still receives it.
        /// </summary>
        private void TextBox_Input_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Enter:
                    TextBox_Input_PreviewLostKeyboardFocus(TextBox_Input, null);
                    break;
            }
        }
        /// <summary>
        /// Parses with the current culture and replaces the whole value, date included; time-only
        /// text such as "14:30" gets the current date. Unparsable text leaves SelectedTime
        /// unchanged. Any exception from the assignment is swallowed, including one thrown by a
        /// TimeChanged handler.
        /// </summary>
        private void TextBox_Input_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            try
            {
                DateTime dateTime;
                if (DateTime.TryParse(TextBox_Input.Text, out dateTime))
                {
                    SelectedTime = dateTime;
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Effects start at None; when AllowDrop is false the event is handled, so no drop is
        /// offered. Only string data that parses as a DateTime is offered as copy or move and
        /// marked handled; other data leaves the event unhandled.
        /// </summary>
        private void TextBox_Input_PreviewDragOver(object sender, DragEventArgs e)
        {
            try
            {
                e.Effects = DragDropEffects.None;

                if (this.AllowDrop == false)
                {
                    e.Handled = true;
                    return;
                }

                if (e.Data.GetDataPresent(DataFormats.StringFormat))
                {
                    string dragText = (string)e.Data.GetData(DataFormats.StringFormat);

                    DateTime dateTime;
                    if (DateTime.TryParse(dragText, out dateTime))
                    {
                        e.Effects = DragDropEffects.Copy | DragDropEffects.Move;
                        e.Handled = true;
                    }
                }
            }
            catch (Exception)
            { }
        }
        /// <summary>
        /// A parsable string becomes SelectedTime and the drop is marked handled, so the raw text
        /// is not inserted. Unparsable data is left unhandled, and exceptions are swallowed as in
        /// the focus handler.
        /// </summary>
        private void TextBox_Input_Drop(object sender, DragEventArgs e)
        {
            try
            {
                if (this.AllowDrop == false)
                {
                    e.Handled = true;
                    return;
                }

                if (e.Data.GetDataPresent(DataFormats.StringFormat))
                {
                    string dragText = (string)e.Data.GetData(DataFormats.StringFormat);

                    DateTime dateTime;
                    if (DateTime.TryParse(dragText, out dateTime))
                    {
                        SelectedTime = dateTime;
                        e.Handled = true;
                    }
                }
            }
            catch (Exception)
            { }
        }

        #endregion private
    }
}
