/*
 * A numeric up/down input control: a templated WPF Control whose template supplies a TextBox and
 * two RepeatButtons around a nullable double Value. The TextBox's Text is two-way bound to Value
 * through a converter. The repeat buttons step Value by IncrementValue or DecrementValue, limited
 * by MinimumValue and MaximumValue. Dropping text that parses as a number replaces Value. Every
 * property registered with a change callback goes through a static callback that builds typed
 * RoutedPropertyChangedEventArgs and calls a protected virtual, which raises a bubbling routed
 * event exposed as a CLR event. Nothing reacts to keys, drags or clicks until OnApplyTemplate has
 * wired the parts.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace PELBEZA.Controls.TextBox.DNF4
{
    /// <summary>
    /// The attributes only declare the part names and types the template should contain.
    /// OnApplyTemplate casts and subscribes to each part directly, so a template lacking one of
    /// them, or giving it another type, fails there with an exception.
    /// </summary>
    [TemplatePart(Name = Element_Down, Type = typeof (RepeatButton)),
     TemplatePart(Name = Element_TextBox, Type = typeof (System.Windows.Controls.TextBox)),
     TemplatePart(Name = Element_Up, Type = typeof (RepeatButton))]
    public class NumericTextBox : System.Windows.Controls.Control
    {
        /// <summary>
        /// A custom template must use these exact names for the input box and the two step buttons,
        /// because OnApplyTemplate looks the parts up by these strings.
        /// </summary>
        public const string Element_TextBox = "PART_Input";
        public const string Element_Up = "PART_IncrementButton";
        public const string Element_Down = "PART_DecrementButton";
        /// <summary>
        /// These are handed to the property metadata in the static constructor. A Value default of
        /// 0 means a new control starts at zero rather than empty. Null minimum and maximum leave
        /// stepping unbounded in both directions.
        /// </summary>
        public static readonly double? DefaultValue;
        public static readonly double? DefaultMinimumValue;
        public static readonly double? DefaultMaximumValue;
        public static readonly int? DefaultFixedLength;
        public static readonly bool DefaultAllowFloat;
        public static readonly int? DefaultDecimalPleaces;
        /// <summary>
        /// IncrementValue, DecrementValue and DecimalSeparator are registered without a change
        /// callback, so unlike the other properties they raise no routed event when they change.
        /// </summary>
        public static readonly DependencyProperty Value_Property;
        public static readonly DependencyProperty MinimumValue_Property;
        public static readonly DependencyProperty MaximumValue_Property;
        public static readonly DependencyProperty FixedDigitLength_Property;
        public static readonly DependencyProperty AllowFloatValue_Property;
        public static readonly DependencyProperty UpDownVisible_Property;
        public static readonly DependencyProperty DecimalPleaces_Property;
        public static readonly DependencyProperty IncrementValue_Property;
        public static readonly DependencyProperty DecrementValue_Property;
        public static readonly DependencyProperty ValueUnit_Property;
        public static readonly DependencyProperty DecimalSeparator_Property;
        /// <summary>
        /// All these events bubble, so handlers attached on ancestor elements also receive a change
        /// raised by this control.
        /// </summary>
        public static readonly RoutedEvent ValueChangedEvent;
        public static readonly RoutedEvent MinimumValueChangedEvent;
        public static readonly RoutedEvent MaximumValueChangedEvent;
        public static readonly RoutedEvent FixedDigitLengthChangedEvent;
        public static readonly RoutedEvent AllowFloatValueChangedEvent;
        public static readonly RoutedEvent UpDownVisibleValueChangedEvent;
        public static readonly RoutedEvent DecimalPleacesChangedEvent;
        public static readonly RoutedEvent ValueUnitChangedEvent;

        /// <summary>
        /// The default fields are assigned before the Register calls because each registration
        /// copies the current field value into its metadata at that moment.
        /// </summary>
        static NumericTextBox()
        {
            DefaultValue = 0;
            DefaultMinimumValue = null;
            DefaultMaximumValue = null;
            DefaultFixedLength = null;
            DefaultAllowFloat = false;
            DefaultDecimalPleaces = null;
            // Value is nullable, so the control can hold no number at all; both step handlers
            // treat null as a separate starting case.
            Value_Property = DependencyProperty.Register("Value", typeof (double?), 
                                                         typeof (NumericTextBox),
                                                         new FrameworkPropertyMetadata(DefaultValue, OnValueChanged));
            MinimumValue_Property = DependencyProperty.Register("MinimumValue", typeof (double?),
                                                                typeof (NumericTextBox),
                                                                new FrameworkPropertyMetadata(DefaultMinimumValue, OnMinimumValueChanged));
            MaximumValue_Property = DependencyProperty.Register("MaximumValue", typeof (double?),
                                                                typeof (NumericTextBox),
                                                                new FrameworkPropertyMetadata(DefaultMaximumValue, OnMaximumValueChanged));
            FixedDigitLength_Property = DependencyProperty.Register("FixedDigitLength", typeof (int?),
                                                                    typeof (NumericTextBox),
                                                                    new FrameworkPropertyMetadata(DefaultFixedLength, OnFixedDigitLengthChanged));
            AllowFloatValue_Property = DependencyProperty.Register("AllowFloatValue", typeof (bool),
                                                                   typeof (NumericTextBox),
                                                                   new FrameworkPropertyMetadata(DefaultAllowFloat, OnAllowFloatValueChanged));
            UpDownVisible_Property = DependencyProperty.Register("UpDownVisible", typeof (bool),
                                                                 typeof (NumericTextBox),
                                                                 new FrameworkPropertyMetadata(true, OnUpDownVisibleValueChanged));
            DecimalPleaces_Property = DependencyProperty.Register("DecimalPleaces", typeof (int?),
                                                                  typeof (NumericTextBox),
                                                                  new FrameworkPropertyMetadata(DefaultDecimalPleaces,
                                                                                                OnDecimalPleacesPropertyChanged));
            // The step sizes default to 1.0 and have no callback. The click handlers read them at
            // click time, so a change applies from the next click. A negative step would make the
            // button move the other way, still capped by the same limit.
            IncrementValue_Property = DependencyProperty.Register("IncrementValue", typeof(double),
                                                                  typeof(NumericTextBox),
                                                                  new FrameworkPropertyMetadata(1.0));

            DecrementValue_Property = DependencyProperty.Register("DecrementValue", typeof(double),
                                                                  typeof(NumericTextBox),
                                                                  new FrameworkPropertyMetadata(1.0));


            ValueUnit_Property = DependencyProperty.Register("ValueUnit", typeof (string),
                                                             typeof (NumericTextBox),
                                                             new FrameworkPropertyMetadata(String.Empty, OnValueUnitPropertyChanged));
            // The separator default is read from the culture that is current when the static
            // constructor runs, once per application domain. That single string is the shared
            // default for every instance; setting the property on an instance overrides it.
            DecimalSeparator_Property = DependencyProperty.Register("DecimalSeparator", typeof (string),
                                                                    typeof (NumericTextBox),
                                                                    new FrameworkPropertyMetadata(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator));
            ValueChangedEvent = EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble, typeof (RoutedPropertyChangedEventHandler<double?>), typeof (NumericTextBox));
            MinimumValueChangedEvent = EventManager.RegisterRoutedEvent("MinimumValueChanged", RoutingStrategy.Bubble, typeof (RoutedPropertyChangedEventHandler<double?>), typeof (NumericTextBox));
            MaximumValueChangedEvent = EventManager.RegisterRoutedEvent("MaximumValueChanged", RoutingStrategy.Bubble, typeof (RoutedPropertyChangedEventHandler<double?>), typeof (NumericTextBox));
            FixedDigitLengthChangedEvent = EventManager.RegisterRoutedEvent("FixedDigitLengthChanged", RoutingStrategy.Bubble, typeof (RoutedPropertyChangedEventHandler<int?>), typeof (NumericTextBox));
            AllowFloatValueChangedEvent = EventManager.RegisterRoutedEvent("AllowFloatValueChanged", RoutingStrategy.Bubble, typeof (RoutedPropertyChangedEventHandler<bool>), typeof (NumericTextBox));
            UpDownVisibleValueChangedEvent = EventManager.RegisterRoutedEvent("UpDownVisibleValueChanged", RoutingStrategy.Bubble, typeof (RoutedPropertyChangedEventHandler<bool>), typeof (NumericTextBox));
            DecimalPleacesChangedEvent = EventManager.RegisterRoutedEvent("DecimalPleacesChanged", RoutingStrategy.Bubble, typeof (RoutedPropertyChangedEventHandler<int?>), typeof (NumericTextBox));
            ValueUnitChangedEvent = EventManager.RegisterRoutedEvent("ValueUnitChanged", RoutingStrategy.Bubble, typeof (RoutedPropertyChangedEventHandler<string>), typeof (NumericTextBox));
            // Makes WPF look up the default style keyed by the NumericTextBox type instead of
            // Control's, so the control takes its template from that style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof (NumericTextBox), new FrameworkPropertyMetadata(typeof (NumericTextBox)));
        }


        /// <summary>
        /// Every static callback below follows the same path. WPF calls it after the stored value
        /// changes. It casts the boxed old and new values back to the property type and wraps them
        /// in typed args tagged with the matching routed event. It then hands them to the
        /// instance's protected virtual, which raises the event. Unboxing a null to double? yields
        /// null, so clearing Value is reported with a null NewValue.
        /// </summary>
        private static void OnValueChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            NumericTextBox numTextBox = (NumericTextBox) obj;

            var rpceArgs = new RoutedPropertyChangedEventArgs<double?>((double?) args.OldValue,
                                                                        (double?) args.NewValue, ValueChangedEvent);

            numTextBox.OnValueChanged(rpceArgs);
        }

        private static void OnMinimumValueChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            NumericTextBox numTextBox = (NumericTextBox) obj;

            var rpceArgs = new RoutedPropertyChangedEventArgs<double?>((double?) args.OldValue,
                                                                        (double?) args.NewValue, MinimumValueChangedEvent);

            numTextBox.OnMinimumValueChanged(rpceArgs);
        }


        private static void OnMaximumValueChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            NumericTextBox numTextBox = (NumericTextBox)obj;

            var rpceArgs = new RoutedPropertyChangedEventArgs<double?>((double?)args.OldValue,
                                                                        (double?)args.NewValue, MaximumValueChangedEvent);

            numTextBox.OnMaximumValueChanged(rpceArgs);
        }

        private static void OnFixedDigitLengthChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args) 
        {
            NumericTextBox numTextBox = (NumericTextBox)obj;

            var rpceArgs = new RoutedPropertyChangedEventArgs<int?>((int?)args.OldValue,
                                                                    (int?)args.NewValue, FixedDigitLengthChangedEvent);

            numTextBox.OnFixedDigitLengthChanged(rpceArgs);
        }

        private static void OnAllowFloatValueChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args) 
        {
            NumericTextBox numTextBox = (NumericTextBox)obj;

            var rpceArgs = new RoutedPropertyChangedEventArgs<bool>((bool)args.OldValue,
                                                                    (bool)args.NewValue, AllowFloatValueChangedEvent);

            numTextBox.OnAllowFloatValueChanged(rpceArgs);
        }

        private static void OnUpDownVisibleValueChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            NumericTextBox numTextBox = (NumericTextBox)obj;

            var rpceArgs = new RoutedPropertyChangedEventArgs<bool>((bool)args.OldValue,
                                                                    (bool)args.NewValue, UpDownVisibleValueChangedEvent);

            numTextBox.OnUpDownVisibleValueChanged(rpceArgs);
        }

        private static void OnDecimalPleacesPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            NumericTextBox numTextBox = (NumericTextBox)obj;

            var rpceArgs = new RoutedPropertyChangedEventArgs<int?>((int?)args.OldValue,
                                                                    (int?)args.NewValue, DecimalPleacesChangedEvent);

            numTextBox.OnDecimalPleacesPropertyChanged(rpceArgs);
        }

        private static void OnValueUnitPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            NumericTextBox numTextBox = (NumericTextBox)obj;

            var rpceArgs = new RoutedPropertyChangedEventArgs<string>((string)args.OldValue,
                                                                    (string)args.NewValue, ValueUnitChangedEvent);

            // This forwards to the virtual spelled OnValueUintPropertyChanged, which is the one a
            // derived class must override to intercept unit changes.
            numTextBox.OnValueUintPropertyChanged(rpceArgs);
        }

        /// <summary>
        /// These CLR wrappers only read and write the dependency properties. Bindings, styles and
        /// XAML set the dependency property directly without calling these setters, so extra logic
        /// placed in a setter would be skipped for them.
        /// </summary>
        public double? MinimumValue
        {
            get { return (double?) GetValue(MinimumValue_Property); }
            set { SetValue(MinimumValue_Property, value); }
        }

        public double? MaximumValue
        {
            get { return (double?) GetValue(MaximumValue_Property); }
            set { SetValue(MaximumValue_Property, value); }
        }

        public int? FixedDigitLength
        {
            get { return (int?) GetValue(FixedDigitLength_Property); }
            set { SetValue(FixedDigitLength_Property, value); }
        }

        public bool AllowFloatValue
        {
            get { return (bool) GetValue(AllowFloatValue_Property); }
            set { SetValue(AllowFloatValue_Property, value); }
        }

        public bool UpDownVisible
        {
            get { return (bool)GetValue(UpDownVisible_Property); }
            set { SetValue(UpDownVisible_Property, value); }
        }

        public int? DecimalPleaces
        {
            get { return (int?) GetValue(DecimalPleaces_Property); }
            set { SetValue(DecimalPleaces_Property, value); }
        }

        public double? Value 
        {
            get { return (double?) GetValue(Value_Property); }
            set { SetValue(Value_Property, value); }
        }

        public double IncrementValue
        {
            get { return (double)GetValue(IncrementValue_Property); }
            set { SetValue(IncrementValue_Property, value); }
        }

        public double DecrementValue
        {
            get { return (double)GetValue(DecrementValue_Property); }
            set { SetValue(DecrementValue_Property, value); }
        }

        public string ValueUnit
        {
            get { return (string) GetValue(ValueUnit_Property); }
            set { SetValue(ValueUnit_Property, value); }
        }

        public string DecimalSeparator
        {
            get { return (string) GetValue(DecimalSeparator_Property); }
            set { SetValue(DecimalSeparator_Property, value); }
        }

        /// <summary>
        /// The accessors store handlers in the element's routed-event handler store rather than in
        /// a delegate field. Subscribing here, with AddHandler, or in XAML therefore reaches the
        /// same handler list.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<double?> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        public event RoutedPropertyChangedEventHandler<double?> MinimumValueChanged 
        {
            add { AddHandler(MinimumValueChangedEvent, value); }
            remove { RemoveHandler(MinimumValueChangedEvent, value); }
        }

        public event RoutedPropertyChangedEventHandler<double?> MaximumValueChanged
        {
            add { AddHandler(MaximumValueChangedEvent, value); }
            remove { RemoveHandler(MaximumValueChangedEvent, value); }
        }

        public event RoutedPropertyChangedEventHandler<int?> FixedDigitLengthChanged
        {
            add { AddHandler(FixedDigitLengthChangedEvent, value); }
            remove { RemoveHandler(FixedDigitLengthChangedEvent, value); }
        }

        public event RoutedPropertyChangedEventHandler<bool> AllowFloatValueChanged
        {
            add { AddHandler(AllowFloatValueChangedEvent, value); }
            remove { RemoveHandler(AllowFloatValueChangedEvent, value); }
        }

        public event RoutedPropertyChangedEventHandler<bool> UpDownVisibleValueChanged
        {
            add { AddHandler(UpDownVisibleValueChangedEvent, value); }
            remove { RemoveHandler(UpDownVisibleValueChangedEvent, value); }
        }

        public event RoutedPropertyChangedEventHandler<int?> DecimalPleacesChanged
        {
            add { AddHandler(DecimalPleacesChangedEvent, value); }
            remove { RemoveHandler(DecimalPleacesChangedEvent, value); }
        }

        public event RoutedPropertyChangedEventHandler<string> ValueUnitChanged
        {
            add { AddHandler(ValueUnitChangedEvent, value); }
            remove { RemoveHandler(ValueUnitChangedEvent, value); }
        }

        /// <summary>
        /// This runs each time a template is applied. It fetches the three parts and hooks the
        /// preview drag, drop and key handlers on the input box, so they run before the TextBox's
        /// own handling of the same input. It then binds Text to Value and wires the buttons.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            TextBox_Input = (System.Windows.Controls.TextBox) GetTemplateChild(Element_TextBox);
            TextBox_Input.PreviewDragOver += TextBox_Input_PreviewDragOver;
            TextBox_Input.PreviewDrop += TextBox_Input_Drop;
            TextBox_Input.PreviewKeyDown += TextBox_Input_PreviewKeyDown;
            RepeatButton_Up = (RepeatButton) GetTemplateChild(Element_Up);
            RepeatButton_Down = (RepeatButton) GetTemplateChild(Element_Down);

            // The binding uses this control as source. A change to Value refreshes the text
            // through the converter. Edits to the text are converted back and written to Value,
            // which in turn fires OnValueChanged and the ValueChanged event. The control instance
            // itself is the converter parameter, so the converter receives this object alongside
            // each value.
            var binding = new Binding
            {
                Mode = BindingMode.TwoWay,
                Converter = new Converter.NumericTextBoxConverter(),
                ConverterParameter = this,
                Path = new PropertyPath("Value"),
                Source = this
            };

           

            // By default TextBox.Text updates its source on lost focus, so typed text reaches
            // Value only when the box loses keyboard focus; the Return handler relies on this.
            TextBox_Input.SetBinding(System.Windows.Controls.TextBox.TextProperty, binding);

            RepeatButton_Up.Click += RepeatButton_Up_Click;
            RepeatButton_Down.Click += RepeatButton_Down_Click;
        }

        /// <summary>
        /// These are set only in OnApplyTemplate and are exposed to derived classes. They stay null
        /// until a template has been applied.
        /// </summary>
        protected System.Windows.Controls.TextBox TextBox_Input { get; private set; }

        protected RepeatButton RepeatButton_Up { get; private set; }

        protected RepeatButton RepeatButton_Down { get; private set; }

        /// <summary>
        /// With no current Value, the first click does not step: it starts at MinimumValue, or at 0
        /// when there is no minimum. Otherwise the step is capped at MaximumValue. With Value 8,
        /// IncrementValue 1 and maximum 10, Value becomes 9. From 9.5 the sum 10.5 is not below 10,
        /// so Value becomes exactly 10. A Value already above the maximum is pulled down to it by
        /// the next click.
        /// </summary>
        private void RepeatButton_Up_Click(object sender, RoutedEventArgs e)
        {
            if (!Value.HasValue)
            {

                if (MinimumValue.HasValue)
                {
                    Value = MinimumValue;
                    return;
                }
                Value = 0;
                return;
            }


            if (MaximumValue.HasValue)
            {
                // The comparison is strict, so a sum exactly equal to the maximum takes the else
                // branch, which assigns the same number anyway.
                if (Value.Value + IncrementValue < MaximumValue.Value)
                    Value = Value.Value + IncrementValue;
                else Value = MaximumValue;
            }
            else {Value = Value.Value + IncrementValue;}
        }

        /// <summary>
        /// This mirrors the up handler. An empty Value starts at MaximumValue, or at 0 when there
        /// is no maximum. Steps are floored at MinimumValue. With minimum 0, DecrementValue 1 and
        /// Value 0.4, the difference -0.6 is not above 0, so Value becomes 0. A Value already below
        /// the minimum is raised to it by the next click.
        /// </summary>
        private void RepeatButton_Down_Click(object sender, RoutedEventArgs e)
        {
            if (!Value.HasValue)
            {

                if (MaximumValue.HasValue)
                {
                    Value = MaximumValue;
                    return;
                }
                Value = 0;
                return;
            }



            if (MinimumValue.HasValue)
            {
                if (Value.Value - DecrementValue > MinimumValue.Value)
                    Value = Value.Value - DecrementValue;
                else Value = MinimumValue;
            }
            else { Value = Value.Value - DecrementValue; }
        }

        /// <summary>
        /// These virtuals sit between the static callbacks and RaiseEvent. An override can run its
        /// own logic before raising. Leaving out the base call suppresses the routed event for that
        /// property.
        /// </summary>
        protected virtual void OnValueChanged(RoutedPropertyChangedEventArgs<double?> args)
        {
            RaiseEvent(args);
        }

        protected virtual void OnMinimumValueChanged(RoutedPropertyChangedEventArgs<double?> args)
        {
            RaiseEvent(args);
        }

        protected virtual void OnMaximumValueChanged(RoutedPropertyChangedEventArgs<double?> args)
        {
            RaiseEvent(args);
        }

        protected virtual void OnFixedDigitLengthChanged(RoutedPropertyChangedEventArgs<int?> args) 
        {
            RaiseEvent(args);
        }

        protected virtual void OnAllowFloatValueChanged(RoutedPropertyChangedEventArgs<bool> args) 
        {
            RaiseEvent(args);
        }

        protected virtual void OnUpDownVisibleValueChanged(RoutedPropertyChangedEventArgs<bool> args)
        {
            RaiseEvent(args);
        }

        protected virtual void OnDecimalPleacesPropertyChanged(RoutedPropertyChangedEventArgs<int?> args)
        {
            RaiseEvent(args);
        }

        protected virtual void OnValueUintPropertyChanged(RoutedPropertyChangedEventArgs<string> args)
        {
            RaiseEvent(args);
        }

        /// <summary>
        /// Only Return is acted on. Every other key passes through untouched to the TextBox.
        /// </summary>
        private void TextBox_Input_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Return:
                    {
                        // If the control can take focus, keyboard focus leaves the inner TextBox.
                        // Its lost-focus update then pushes the typed text through the converter
                        // into Value. The key is not marked handled, so the TextBox still receives
                        // it.
                        Focus();
                    }break;
            }
        }


        /// <summary>
        /// The handler starts by refusing the drop. When AllowDrop is false, the event is marked
        /// handled with no effect. A string that double.TryParse accepts under the current culture
        /// switches the effect to Copy or Move and marks the event handled. Other data is left
        /// unhandled, with Effects still None at this point.
        /// </summary>
        private void TextBox_Input_PreviewDragOver(object sender, DragEventArgs e)
        {
            // Any exception while reading the drag data is caught and discarded, leaving the event
            // in whatever state it had reached.
            try
            {
                e.Effects = DragDropEffects.None;

                if (!AllowDrop)
                {
                    e.Handled = true;
                    return;
                }

                if (e.Data.GetDataPresent(DataFormats.StringFormat))
                {
                    var data = (string)e.Data.GetData(DataFormats.StringFormat);
                    double number;
                    if ( double.TryParse(data, out number))
                    {
                        e.Effects = DragDropEffects.Copy | DragDropEffects.Move;
                        e.Handled = true;
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// A parseable string replaces Value outright instead of being inserted at the drop point.
        /// The event is marked handled, so the TextBox does not also insert the raw text. The
        /// binding then rebuilds the displayed text from the new Value.
        /// </summary>
        private void TextBox_Input_Drop(object sender, DragEventArgs e)
        {
            try
            {
                if (!AllowDrop)
                {
                    e.Handled = true;
                    return;
                }

                if (e.Data.GetDataPresent(DataFormats.StringFormat))
                {
                    var data = (string)e.Data.GetData(DataFormats.StringFormat);

                    double number;
                    // TryParse without a format provider uses the current culture's number format
                    // and does not consult the DecimalSeparator property.
                    if (double.TryParse(data, out number))
                    {

                        // The dropped number is assigned as is. The MinimumValue and MaximumValue
                        // limits that the buttons apply are not checked here.
                        Value = number;
                        e.Handled = true;
                    }

                }
            }
            catch (Exception) { }

        }
    }
}
