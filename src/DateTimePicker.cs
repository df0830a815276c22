/*
 * A WPF control that edits a nullable date-time through a templated text box and a popup opened by
 * a button. Value is a dependency property that binds two-way by default. The text box's Text is
 * bound to Value through a DateTimeConverter that gets this control as its Source. Typed text is
 * written back explicitly on Enter or on losing keyboard focus. Opening the popup copies Value
 * into its DateTimePickerPopupContent, whose date and time events write back to Value. Drag and
 * drop accepts only strings that DateTime.TryParse can read.
 */
using System;

using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Data;
using System.ComponentModel;
using System.Windows.Controls.Primitives;

using PELBEZA.Controls.TextBox.DNF4.Converter;
using DateTimeConverter = PELBEZA.Controls.TextBox.DNF4.Converter.DateTimeConverter;

namespace PELBEZA.Controls.TextBox.DNF4
{
    /// <summary>
    /// DateTimePicker, including a Textbox and a DropDown to choose a date.
    /// </summary>
    [TemplatePart(Name = Element_TextBox, Type = typeof(System.Windows.Controls.TextBox))]
    [TemplatePart(Name = Element_Button, Type = typeof(RepeatButton))]
    [DefaultBindingProperty("Value")]
    public class DateTimePicker : Control
    {
        #region Members

        /// <summary>
        /// Reference to the TextBox-Element
        /// </summary>
        public const string Element_TextBox = "PART_TextBox";

        /// <summary>
        /// Reference to the "Calendar"-Button
        /// </summary>
        public const string Element_Button = "PART_Button";

        /// <summary>
        /// Dependency Property for the Value of the DateTimePicker
        /// </summary>
        public static readonly DependencyProperty ValueProperty;

        /// <summary>
        /// Dependency Property for the Format which is used in the DateTimePicker
        /// </summary>
        public static readonly DependencyProperty FormatStringProperty;

        /// <summary>
        /// Visibility of the calendar button, kept in pShowDropDown so it can be set before the
        /// template exists.
        /// </summary>
        [Category("DateTimePicker")]
        public bool ShowDropDown
        {
            get
            {
                return this.pShowDropDown;
            }
            set
            {
                this.pShowDropDown = value;

                // Before OnApplyTemplate finds the button only the flag is stored; the assignment
                // in OnApplyTemplate applies it later.
                if (pButton_OpenCalender == null)
                    return;

                // Collapsed rather than Hidden, so a hidden button takes no layout space.
                if (value)
                    pButton_OpenCalender.Visibility = Visibility.Visible;
                else
                    pButton_OpenCalender.Visibility = Visibility.Collapsed;
            }
        }
        #endregion

        #region Constructors/Initializers

        /// <summary>
        /// Constructor
        /// </summary>
        static DateTimePicker()
        {
            // The DateTime.Now default is evaluated once, when the type is first used, so every
            // instance would share that moment; the instance constructor overrides it per control.
            // The metadata also forbids animation and makes PropertyChanged the default update
            // trigger for bindings to Value.
            ValueProperty = DependencyProperty.Register("Value", typeof(DateTime?), typeof(DateTimePicker), new FrameworkPropertyMetadata(DateTime.Now, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, CoerceValue, true, System.Windows.Data.UpdateSourceTrigger.PropertyChanged));
            // The default pattern is day.month.year with 24-hour hours, minutes and seconds;
            // ToString uses whatever FormatString holds.
            FormatStringProperty = DependencyProperty.Register("FormatString", typeof(string), typeof(DateTimePicker), new FrameworkPropertyMetadata("dd.MM.yyyy HH:mm:ss"));            

            // Makes WPF look up the default style, and so the template with PART_TextBox and
            // PART_Button, keyed by this type.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(DateTimePicker), new FrameworkPropertyMetadata(typeof(DateTimePicker)));            
        }

        /// <summary>
        /// Converter for the Binding in DateTime.
        /// </summary>
        private DateTimeConverter dtConv = new DateTimeConverter();

        /// <summary>
        /// Contructor
        /// </summary>
        public DateTimePicker()
            : base()
        {
            // SetCurrentValue gives each instance its own creation time without replacing a
            // binding or style value that is set later.
            this.SetCurrentValue(ValueProperty, DateTime.Now);
            // Builds the popup; it must run after Value is set but needs nothing else from the
            // constructor.
            this.Initialize();
        }

        /// <summary>
        /// OnValueChanged-Event for the Value in DateTime. Is fired when the value is changed.
        /// </summary>
        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Coercion of a value
        /// </summary>
        /// <param name="d"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private static object CoerceValue(DependencyObject d, object value)
        {
            // A pass-through: every value, including null, is accepted unchanged.
            return value;
        }

        /// <summary>
        /// Format-String of the DateTimePicker
        /// </summary>
        [Category("DateTimePicker")]
        public string FormatString
        {
            get { return (string)GetValue(FormatStringProperty); }
            set { SetValue(FormatStringProperty, value); }
        }

        /// <summary>
        /// Date of the Textbox in DateFormat
        /// </summary>
        [Category("DateTimePicker")]
        public DateTime? Value
        {
            // Null means no date; ToString then returns an empty string.
            get { return (DateTime?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }         
        }
        #endregion 

        /// <summary>
        /// On Application load overrides the base methodes and references desing-elements
        /// </summary>
        public override void OnApplyTemplate()
        {
            // The converter gets this control before the binding below is created, so the first
            // conversion already has its source.
            this.dtConv.Source = this; // Add Source-Class to the converter

            base.OnApplyTemplate();

            // Member-Initializer for Textbox and Calendar-Button

            this.DragOver += new DragEventHandler(TextBox_Input_PreviewDragOver);
            // Drag handlers sit on the control itself as well as on the inner text box.
            this.Drop += new DragEventHandler(TextBox_Input_Drop);

            // A template without PART_TextBox leaves this null, and the next line then throws.
            this.pTextBox_Input = (System.Windows.Controls.TextBox)this.GetTemplateChild(DateTimePicker.Element_TextBox);
            this.pTextBox_Input.Cursor = System.Windows.Input.Cursors.Arrow;
            this.pTextBox_Input.AllowDrop = true;

            // Preview handlers run before the TextBox's own drag handling, so a parsable date
            // string sets Value instead of being inserted as text.
            this.pTextBox_Input.PreviewDragOver += new DragEventHandler(TextBox_Input_PreviewDragOver);
            this.pTextBox_Input.PreviewDrop += new DragEventHandler(TextBox_Input_Drop);
            // Leaving the text box parses its text back into Value.
            this.pTextBox_Input.PreviewLostKeyboardFocus += new KeyboardFocusChangedEventHandler(TextBox_Input_PreviewLostKeyboardFocus);
            this.pTextBox_Input.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(TextBox_Input_PreviewKeyDown);
            // Removing the context menu leaves no built-in cut, copy or paste menu.
            this.pTextBox_Input.ContextMenu = null;
            this.pTextBox_Input.IsReadOnly = false;
            this.pTextBox_Input.IsReadOnlyCaretVisible = false;
            this.pTextBox_Input.IsHitTestVisible = true;

            // No UpdateSourceTrigger is set, so the TextBox.Text default applies; explicit writes
            // on Enter and on focus loss cover typing.
            System.Windows.Data.Binding tValueBinding = new System.Windows.Data.Binding();
            tValueBinding.Source = this;
            tValueBinding.Path = new PropertyPath("Value");
            tValueBinding.Converter = dtConv;
            tValueBinding.Mode = System.Windows.Data.BindingMode.TwoWay;
            this.pTextBox_Input.SetBinding(System.Windows.Controls.TextBox.TextProperty, tValueBinding);

            // Cast to ButtonBase, so any button type in the template works.
            this.pButton_OpenCalender = (ButtonBase)this.GetTemplateChild(DateTimePicker.Element_Button);
            this.pButton_OpenCalender.Click += new RoutedEventHandler(pButton_OpenCalender_Click);
            // Reapplies the stored visibility now that the button exists.
            this.ShowDropDown = this.pShowDropDown;
        }

        public override string ToString()
        {
            if (this.Value != null)
                return ((DateTime)this.Value).ToString(FormatString);

            return String.Empty;
        }

        #region Members
        private ButtonBase pButton_OpenCalender;
        private bool pShowDropDown = true;
        private Popup pPopup;
        private System.Windows.Controls.TextBox pTextBox_Input;
        #endregion

        #region private methods
        /// <summary>
        /// Initializes the control
        /// </summary>
        private void Initialize()
        {
            // Applying the template first lets pTextBox_Input be available as the popup's
            // placement target where the template is ready.
            this.ApplyTemplate();

            // Initializes the popup
            DateTimePickerPopupContent tDateTimePickerPopupContent = new DateTimePickerPopupContent();
            // Both popup events write back to Value; only the date event closes the popup.
            tDateTimePickerPopupContent.SelectedDatesChanged += new System.EventHandler(content_SelectedDatesChanged);
            tDateTimePickerPopupContent.SelectedTimesChanged += new System.EventHandler(content_SelectedTimesChanged);
            pPopup = new Popup();
            pPopup.PlacementTarget = pTextBox_Input;
            pPopup.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            pPopup.Child = tDateTimePickerPopupContent;


            // Keyboard focus goes to the inner text box, not the control.
            this.Focusable = false;
        }

        /// <summary>
        /// Click-Event on the "Calendar"-Button
        /// </summary>
        private void pButton_OpenCalender_Click(object sender, RoutedEventArgs e)
        {
            // Only on opening is the content seeded from Value; a null Value leaves the content's
            // earlier selection in place.
            if (!pPopup.IsOpen)
            {
                DateTimePickerPopupContent tDateTimePickerPopupContent = (DateTimePickerPopupContent)pPopup.Child;

                if (this.Value != null)
                {
                    DateTime tValue = (DateTime)Value;
                    tDateTimePickerPopupContent.TimeValue = tValue;
                    tDateTimePickerPopupContent.DateValue = tValue;
                }
            }

            // Reassigned on each click so the popup follows the text box found by the latest
            // OnApplyTemplate.
            pPopup.PlacementTarget = pTextBox_Input;
            // Toggles, so a second click closes the popup.
            pPopup.IsOpen = !pPopup.IsOpen;
        }

        /// <summary>
        /// SelectedDatesChanged-Event
        /// </summary>
        private void content_SelectedDatesChanged(object sender, EventArgs e)
        {
            // Any exception skips the write to Value and also the closing of the popup.
            try
            {
                DateTimePickerPopupContent myDateTimePickerPopupContent = (DateTimePickerPopupContent)sender;

                if (myDateTimePickerPopupContent.DateValue != null)
                {
                    DateTime myDate = (DateTime)myDateTimePickerPopupContent.DateValue;
                    // The time starts as DateValue's own time and is used when TimeValue is null.
                    DateTime myTime = (DateTime)myDateTimePickerPopupContent.DateValue;

                    if (myDateTimePickerPopupContent.TimeValue != null)
                        myTime = (DateTime)myDateTimePickerPopupContent.TimeValue;

                    // Takes the date from DateValue and the time from TimeValue. For example, a
                    // day at 00:00:00 with a TimeValue of 14:30:15 gives that day at 14:30:15.
                    // Milliseconds are dropped, and the result has DateTimeKind.Unspecified.
                    myDate = new DateTime(myDate.Year, myDate.Month, myDate.Day, myTime.Hour, myTime.Minute, myTime.Second);
                    this.Value = myDate;
                }

                pPopup.IsOpen = false;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Time to Selection of the Content-Datepicker
        /// </summary>
        private void content_SelectedTimesChanged(object sender, EventArgs e)
        {
            try
            {
                DateTimePickerPopupContent myDateTimePickerPopupContent = (DateTimePickerPopupContent)sender;
                // Unlike a date pick, a time change writes the content's combined value directly
                // and leaves the popup open.
                this.Value = myDateTimePickerPopupContent.SelectedDateTimeValue;
            }
            catch (Exception)
            {                
            }
        }

        /// <summary>
        /// Catch "Enter" on Keyboard
        /// </summary>
        private void TextBox_Input_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Only Return is handled. It commits the text the same way as losing focus, and the
            // key still reaches the text box.
            switch (e.Key)
            {
                case System.Windows.Input.Key.Return:
                    // Null event args are fine because the handler never reads them.
                    TextBox_Input_PreviewLostKeyboardFocus(pTextBox_Input, null);
                    break;
            }
        }

        /// <summary>
        /// Lost Focus
        /// </summary>
        private void TextBox_Input_PreviewLostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            try
            {
                // A failed parse or a non-DateTime result is caught, leaving Value, and so the
                // bound text, unchanged.
                this.Value = (DateTime?)this.dtConv.ConvertBack(this.pTextBox_Input.Text, typeof(DateTime?), null, null);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        ///  Drag & Drop - DragOver
        /// </summary>
        private void TextBox_Input_PreviewDragOver(object sender, DragEventArgs e)
        {
            try
            {
                // Refuses the drag unless the data below proves to be a parsable date string.
                e.Effects = DragDropEffects.None;

                // Gated on the control's AllowDrop; the inner text box always has AllowDrop set.
                if (!this.AllowDrop)
                {
                    e.Handled = true;
                    return;
                }

                if (e.Data.GetDataPresent(System.Windows.DataFormats.StringFormat))
                {
                    string tmp = (string)e.Data.GetData(System.Windows.DataFormats.StringFormat);
                    DateTime tmpDate;

                    // TryParse uses the current culture, so it may accept formats other than
                    // FormatString.
                    if (DateTime.TryParse(tmp, out tmpDate))
                    {
                        // Marking the event handled stops the text box from applying its own drag
                        // effects.
                        e.Effects = DragDropEffects.Copy | DragDropEffects.Move;
                        e.Handled = true;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        ///  Drag & Drop - Drop
        /// </summary>
        private void TextBox_Input_Drop(object sender, DragEventArgs e)
        {
            try
            {
                // Same AllowDrop gate as the drag-over handler, so a disallowed drop is swallowed.
                if (!this.AllowDrop)
                {
                    e.Handled = true;
                    return;
                }

                if (e.Data.GetDataPresent(System.Windows.DataFormats.StringFormat))
                {
                    string tmp = (string)e.Data.GetData(System.Windows.DataFormats.StringFormat);
                    DateTime tmpDate;

                    if (DateTime.TryParse(tmp, out tmpDate))
                    {
                        // Only a parsable string changes Value. Other data is left unhandled for
                        // the text box to process.
                        this.Value = tmpDate;
                        e.Handled = true;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion
    }
}
