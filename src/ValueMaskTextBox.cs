/*
 * Implements a WPF control that shows a text mask with numeric input fields inside a templated
 * TextBox and keeps the typed numbers as one value per field. ParseMask turns each brace section
 * of Mask whose Type is Int or Float into a block. CreateActualTextFromMask, fed by
 * ParseValuesFromText, builds the displayed text by copying the literal mask text and putting a
 * value, a default or '_' placeholders in place of each section, and records every field's
 * position in that text. A change to Mask or Text reruns this rebuild and writes the result back
 * to Text, which is bound two-way to the inner box. Key, caret and focus handlers then edit
 * integer fields in place, shift the positions of later fields when one grows or shrinks, clamp a
 * field to Min/Max when it is left, and raise EnterInputs; a counter mutes the caret handler while
 * the code moves the caret itself.
 */
using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace PELBEZA.Controls.TextBox.DNF4
{
    /// <summary>
    /// The template must supply a TextBox under this part name; OnApplyTemplate looks it up and
    /// casts it directly, and all editing goes through that box.
    /// </summary>
    [TemplatePart(Name = ValueMaskTextBox.Element_Input, Type = typeof(System.Windows.Controls.TextBox))]
    public class ValueMaskTextBox : System.Windows.Controls.Control
    {
        #region Parsing-Masken-Definition
        /// <summary>
        ///   Der Name des Template-Elements für den Input-Bereich
        /// </summary>
        public const String Element_Input = "PART_Input";
        /// <summary>
        /// Finds each field section of a mask: the shortest run enclosed in braces, with group 1
        /// holding the comma-separated parameter list. For "A{Type=Int}B" the match starts at 1,
        /// has length 10, and group 1 is "Type=Int".
        /// </summary>
        private const String Expression_InputBlock = "{(.+?)}";
        /// <summary>
        /// Finds an integer in the displayed text: at most one leading sign, then one or more
        /// digits. In "x-42y" it matches "-42".
        /// </summary>
        private const String Expression_IntegerValue = @"[\+\-]{0,1}[0-9]+";
        /// <summary>
        /// Finds a decimal number for cultures whose separator is a comma: an optional sign,
        /// digits, an optional comma and more digits, e.g. "-3,25".
        /// </summary>
        private const String Expression_DoubleValueComma = @"[+-]??[0-9]+[\,]?[0-9]*";
        /// <summary>
        /// Same pattern as the comma version but with a point as separator, e.g. "3.25".
        /// </summary>
        private const String Expression_DoubleValuePoint = @"[+-]??[0-9]+[\.]?[0-9]*";
        /// <summary>
        ///   Der Name des Parameters für den Typ der Eingabe
        /// </summary>
        public const String Parameter_Type = "Type";
        /// <summary>
        ///   Der Name des Parameters für die Minimum
        /// </summary>
        public const String Parameter_Minimum = "Min";
        /// <summary>
        ///   Der Name des Parameters für die Maximum
        /// </summary>
        public const String Parameter_Maximum = "Max";
        /// <summary>
        ///   Der Name des Parameters für den Standardwert
        /// </summary>
        public const String Parameter_DefaultValue = "Default";
        /// <summary>
        ///   Der Name des Parameters für die feste Länge
        /// </summary>
        public const String Parameter_FixedLength = "FixedLength";
        /// <summary>
        ///   Der Name des Parameters für die Vorkommastellen
        /// </summary>
        public const String Parameter_Digits = "Digits";
        /// <summary>
        ///   Der Name des Parameters für die Nachkommastellen
        /// </summary>
        public const String Parameter_DecimalPlaces = "DecimalPlaces";
        /// <summary>
        ///   Der Name des Typ's für einen Ganzzahlwert
        /// </summary>
        public const String InputType_Integer = "Int";
        /// <summary>
        ///   Der Name des Typ's für eine Fliesskommazahl
        /// </summary>
        public const String InputType_Float = "Float";
        #endregion // Parsing-Masken-Definition
        #region Maskierung-Konstanten-Member
        /// <summary>
        ///   Das Zeichen für eine Eingabestelle im aktuellen Text
        /// </summary>
        private const Char EmptyChar = '_';
        #endregion // Maskierung-Konstanten-Member
        #region Properties
        /// <summary>
        /// Holds the decimal-number pattern chosen from the current culture in
        /// ValueMaskTextBox_Loaded; the rebuild in CreateActualTextFromMask picks its own pattern
        /// the same way.
        /// </summary>
        protected String Expression_DoubleValue { get; set; }
        #endregion Properties
        #region Dependency-Properties
        /// <summary>
        ///   Die Abhängigkeitseigenschaft der Textmaske 'Mask'
        /// </summary>
        public static readonly DependencyProperty MaskProperty;
        /// <summary>
        ///   Die Abhängigkeitseigenschaft für den aktuellen reinen Eingabetext 'Text'
        /// </summary>
        public static readonly DependencyProperty TextProperty;
        /// <summary>
        ///   Das ausgeworfene Event wenn die Eigenschaft <see cref="ValueMaskTextBox.Mask"/> geändert wurde
        /// </summary>
        public static readonly RoutedEvent MaskChangedEvent;
        /// <summary>
        ///   Das ausgeworfene Event wenn die Eigenschaft <see cref="ValueMaskTextBox.Text"/> geändert wurde
        /// </summary>
        public static readonly RoutedEvent TextChangedEvent;
        #endregion Dependency-Properties
        #region Events
        /// <summary>
        /// Backing delegate for EnterInputs; unlike MaskChanged and TextChanged this is a plain CLR
        /// event, so it does not route through the element tree.
        /// </summary>
        private event EventHandler ehEnterInputs;
        /// <summary>
        ///   Das ausgeworfene Event wenn die Eigenschaft <see cref="ValueMaskTextBox.Mask"/> geändert wurde
        /// </summary>
        public event RoutedPropertyChangedEventHandler<String> MaskChanged
        {
            // The handler is stored in WPF's routed event store, so it fires when RaiseEvent is
            // called with MaskChangedEvent in OnMaskChanged.
            add { AddHandler(MaskChangedEvent, value); }
            remove { RemoveHandler(MaskChangedEvent, value); }
        }
        /// <summary>
        ///   Das ausgeworfene Event wenn die Eigenschaft <see cref="ValueMaskTextBox.Text"/> geändert wurde
        /// </summary>
        public event RoutedPropertyChangedEventHandler<String> TextChanged
        {
            // Stored in the routed event store as well; OnTextChanged raises it before rebuilding
            // the text.
            add { AddHandler(TextChangedEvent, value); }
            remove { RemoveHandler(TextChangedEvent, value); }
        }
        /// <summary>
        ///   Das ausgeworfene Event wenn alle Eingaben mit 'Enter' abgeschlossen wurden
        /// </summary>
        public event EventHandler EnterInputs
        {
            // Adds to the private delegate that OnEnterInputs invokes.
            add { ehEnterInputs += value; }
            remove { ehEnterInputs -= value; }
        }
        #endregion Events
        #region Member
        /// <summary>
        /// Last text written to Text by OnTextPropertyChanged; comparing against it keeps that
        /// method from setting Text again with the same string.
        /// </summary>
        private String pLastText = String.Empty;
        /// <summary>
        /// Fields parsed from Mask, in mask order; Index and Length refer to the brace section in
        /// the mask string. Refilled by ParseMask on each mask change.
        /// </summary>
        private List<InputBlock> pMaskBlocks = new List<InputBlock>();
        /// <summary>
        /// One entry per mask field, same order as pMaskBlocks, with Index and Length in the
        /// displayed text; editing methods keep these positions in step with the InputBox text
        /// through SetBlockPosition and InsertBlockPosition.
        /// </summary>
        private List<ActualInputBlock> pActualTextBlocks = new List<ActualInputBlock>();
        /// <summary>
        /// The displayed text produced by the last rebuild; OnTextPropertyChanged publishes it to
        /// Text.
        /// </summary>
        private StringBuilder pActualText = new StringBuilder();
        /// <summary>
        /// Position in pActualTextBlocks of the field holding the caret, or -1 when none is chosen;
        /// every rebuild resets it to -1.
        /// </summary>
        private Int32 pSelectedInputBlock = -1;
        /// <summary>
        /// Nesting counter: while above zero, SelectionChanged from the inner box is ignored, so
        /// caret moves made by the editing code do not trigger field switching.
        /// </summary>
        private Int32 pLockInputBoxSelectionChanged = 0;
        #endregion // Member
        #region Maskierung-Nested-Classes
        /// <summary>
        ///   Basisklasse eines Eingabeblocks die im Muster benutzt wird
        /// </summary>
        protected abstract class InputBlock
        {
            /// <summary>
            ///   Der Konstruktor der Basisklasse
            /// </summary>
            /// <param name="Index">der Index im Muster-Text, Beginn des Block's</param>
            /// <param name="Length">die Länge im Muster-Text</param>
            public InputBlock(Int32 Index, Int32 Length)
            {
                // Index and Length mean the brace section's place in the mask for mask blocks, but
                // the field's place in the displayed text for ActualInputBlock, where SetPosition
                // can move them.
                this.Index = Index;
                this.Length = Length;
            }
            /// <summary>
            ///   Der Index im Muster-Text, Beginn des Block's
            /// </summary>
            public Int32 Index { get; protected set; }
            /// <summary>
            ///   Die Länge im Muster-Text
            /// </summary>
            public Int32 Length { get; protected set; }
        }
        /// <summary>
        ///   Repräsentiert einen Ganzzahl-Eingabeblock der in als Muster benutzt wird
        /// </summary>
        protected class IntegerInputBlock : InputBlock
        {
            /// <summary>
            ///   Der Konstruktor
            /// </summary>
            /// <param name="Index">der Index im Muster-Text, Beginn des Block's</param>
            /// <param name="Length">die Länge im Muster-Text</param>
            /// <param name="DefaultValue">ein optionaler Stadrt-Vorgabewert</param>
            /// <param name="Minimum">ein optionaler Minimum-Wert der für diese Eingabe zugelässig ist</param>
            /// <param name="Maximum">ein optionaler Maximum-Wert der für diese Eingabe zugelässig ist</param>
            /// <param name="FixedLength">ein optionaler wert der für die feste Länge des Eingabewertes angewendet werden kann</param>
            public IntegerInputBlock(Int32 Index, Int32 Length, Int32? DefaultValue, Int32? Minimum, Int32? Maximum, Int32? FixedLength)
                : base(Index, Length)
            {
                // Every limit is optional; a null Minimum, Maximum or DefaultValue means no bound
                // or no default, and a null FixedLength lets the field grow and shrink with its
                // digits.
                this.DefaultValue = DefaultValue;
                this.Maximum = Maximum;
                this.Minimum = Minimum;
                this.FixedLength = FixedLength;
            }
            /// <summary>
            ///   Der Vorgabe-Wert, wenn kein eigenen Wert
            /// </summary>
            public Int32? DefaultValue { get; private set; }
            /// <summary>
            ///   Der Maximale zulässige Wert
            /// </summary>
            public Int32? Maximum { get; private set; }
            /// <summary>
            ///   Der Minimale-zulässige Wert
            /// </summary>
            public Int32? Minimum { get; private set; }
            /// <summary>
            ///   Die feste Länge des Eingabewertes
            /// </summary>
            public Int32? FixedLength { get; private set; }
            /// <summary>
            ///   Wert ob eine Feste Länge eingestellt und größer 0 ist.
            /// </summary>
            public Boolean IsEnabledFixedLength
            {
                // A FixedLength of zero or below counts as off, so e.g. FixedLength=0 behaves like
                // no FixedLength for editing; only values above zero switch on the fixed-width
                // overwrite behaviour.
                get
                {
                    if (this.FixedLength != null)
                    {
                        return (this.FixedLength > 0);
                    }
                    return false;
                }
            }
        }
        /// <summary>
        ///   Repräsentiert einen Fliesskommazahl-Eingabeblock der in als Muster benutzt wird
        /// </summary>
        protected class FloatInputBlock : InputBlock
        {
            /// <summary>
            ///   Der Konstruktor
            /// </summary>
            /// <param name="Index">der Index im Muster-Text, Beginn des Block's</param>
            /// <param name="Length">die Länge im Muster-Text</param>
            /// <param name="DefaultValue">ein optionaler Stadrt-Vorgabewert</param>
            /// <param name="Minimum">ein optionaler Minimum-Wert der für diese Eingabe zugelässig ist</param>
            /// <param name="Maximum">ein optionaler Maximum-Wert der für diese Eingabe zugelässig ist</param>
            /// <param name="Digits">ein optionaler Wert, die Anzahl der Stellen vor dem Dezimalkomma</param>
            /// <param name="DecimalPlaces">ein optionaler Wert, die Anzahl der Stellen nach dem Dezimalkomma</param>
            public FloatInputBlock(Int32 Index, Int32 Length, Double? DefaultValue, Double? Minimum, Double? Maximum, Int32? Digits, Int32? DecimalPlaces)
                : base(Index, Length)
            {
                // Digits is a minimum count of places before the separator, filled with leading
                // zeros when rendered; DecimalPlaces chooses the "F" format with that many
                // decimals, otherwise "G" is used.
                this.DefaultValue = DefaultValue;
                this.Minimum = Minimum;
                this.Maximum = Maximum;
                this.Digits = Digits;
                this.DecimalPlaces = DecimalPlaces;
            }
            /// <summary>
            ///   Der Vorgabe-Wert, wenn kein eigenen Wert
            /// </summary>
            public Double? DefaultValue { get; private set; }
            /// <summary>
            ///   Der Maximale zulässige Wert
            /// </summary>
            public Double? Maximum { get; private set; }
            /// <summary>
            ///   Der Minimale-zulässige Wert
            /// </summary>
            public Double? Minimum { get; private set; }
            /// <summary>
            ///   Die Anzahl der Stellen vor den Dezimalkomma
            /// </summary>
            public Int32? Digits { get; private set; }
            /// <summary>
            ///   Die Anzahl der Stellen nach dem Dezimalkomma
            /// </summary>
            public Int32? DecimalPlaces { get; private set; }
        }
        /// <summary>
        ///   Basisklasse eines konkreten Eingabeblocks im aktuellen Text
        /// </summary>
        protected class ActualInputBlock : InputBlock
        {
            /// <summary>
            ///   Der Konstruktor
            /// </summary>
            /// <param name="Index">der Index im aktuellen Text</param>
            /// <param name="Length">die Länge im aktuellen Text</param>
            /// <param name="MaskData">die Referenz auf den Eingabeblock im Muster-Text</param>
            /// <param name="Value">ein optionaler Wert, das interne Format passend zum Typ des <paramref name="MaskData"/></param>
            public ActualInputBlock(Int32 Index, Int32 Length, InputBlock MaskData, Object Value)
                : base(Index, Length)
            {
                // MaskData links the displayed field back to its parsed definition; Value holds a
                // boxed Int32 for integer fields, a Double for float fields, or null when the
                // field is empty.
                this.MaskData = MaskData;
                this.Value = Value;
            }
            /// <summary>
            ///   die Referenz auf den Eingabeblock im Muster-Text
            /// </summary>
            public InputBlock MaskData { get; private set; }
            /// <summary>
            ///   Der innerer Wert der dem <see cref="ValueMaskTextBox.ActualInputBlock.MaskData"/>-Eingabeblock entspricht
            /// </summary>
            public Object Value { get; set; }
            /// <summary>
            ///   Setzt die neuen Positionswerte für diesen Block
            /// </summary>
            /// <param name="Index">der neue Wert für den Beginn dieses Block's im aktuellen Text</param>
            /// <param name="Length">die neue Länge im aktuellen Text</param>
            public void SetPosition(Int32 Index, Int32 Length)
            {
                // Called only through SetBlockPosition and InsertBlockPosition, which also move
                // the following fields so positions stay consistent.
                this.Index = Index;
                this.Length = Length;
            }
        }
        #endregion // Maskierung-Nested-Classes
        #region Construction
        /// <summary>
        ///   Der Konstruktor der Eingabemaske
        /// </summary>
        public ValueMaskTextBox()
            : base()
        {
            // The inner box is unknown until OnApplyTemplate runs; the handlers that use it check
            // for null first.
            this.InputBox = null;
            // On load the culture-dependent decimal pattern is chosen; see
            // ValueMaskTextBox_Loaded.
            this.Loaded += new RoutedEventHandler(this.ValueMaskTextBox_Loaded);
        }

        /// <summary>
        ///   Der statische Konstruktor für die Eingabemaske
        /// </summary>
        static ValueMaskTextBox()
        {
            // Both string properties default to String.Empty and call a static callback on change,
            // which forwards to the virtual instance methods.
            ValueMaskTextBox.MaskProperty = DependencyProperty.Register("Mask",
                                                                         typeof(System.String),
                                                                         typeof(ValueMaskTextBox),
                                                                         new FrameworkPropertyMetadata(System.String.Empty,
                                                                                                       new PropertyChangedCallback(OnMaskChanged)));
            ValueMaskTextBox.TextProperty = DependencyProperty.Register("Text",
                                                                         typeof(System.String),
                                                                         typeof(ValueMaskTextBox),
                                                                         new FrameworkPropertyMetadata(System.String.Empty,
                                                                                                       new PropertyChangedCallback(OnTextChanged)));
            // Both routed events bubble and carry the old and new string values.
            ValueMaskTextBox.MaskChangedEvent = EventManager.RegisterRoutedEvent(
                    "MaskChanged",
                    RoutingStrategy.Bubble,
                    typeof(RoutedPropertyChangedEventHandler<String>),
                    typeof(ValueMaskTextBox));
            ValueMaskTextBox.TextChangedEvent = EventManager.RegisterRoutedEvent(
                    "TextChanged",
                    RoutingStrategy.Bubble,
                    typeof(RoutedPropertyChangedEventHandler<String>),
                    typeof(ValueMaskTextBox));
            // Makes WPF look up the default style, and so the template with PART_Input, by this
            // control's own type.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ValueMaskTextBox),
                new FrameworkPropertyMetadata(typeof(ValueMaskTextBox)));
        }
        #endregion // Construction
        #region public-Properties
        /// <summary>
        ///   Die Eingabemaske im diesen Stuerelement
        /// </summary>
        public System.String Mask
        {
            // Setting this to a different value reparses the mask and rebuilds the displayed text
            // in OnMaskChanged.
            get { return (System.String)GetValue(MaskProperty); }
            set { SetValue(MaskProperty, value); }
        }
        /// <summary>
        ///   Der aktuelle ungefilterte, vom Benutzer eingegebene Text wird auf den passenden Maskentyp reduziert
        /// </summary>
        public System.String Text
        {
            // Setting this to a different value rebuilds it through the mask in OnTextChanged, so
            // the stored value ends up in masked form.
            get { return (System.String)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
        #endregion // public-Properties
        #region protected-Properties
        /// <summary>
        ///   Die interne 'TextBox' Steuerelement Eigenschaft
        /// </summary>
        protected System.Windows.Controls.TextBox InputBox { get; private set; }
        /// <summary>
        ///   Der aktuelle ausgewählte Eingabeblock im aktuellen Text
        /// </summary>
        protected ActualInputBlock SelectedInputBlock
        {
            get
            {
                // Without a box, without fields or with an empty mask there is no current field;
                // otherwise pSelectedInputBlock picks it, and -1 or any out-of-range index also
                // yields null.
                if ((this.InputBox == null) ||
                    (this.pActualTextBlocks.Count == 0) ||
                    this.IsMaskValid == false)
                {
                    return null;
                }

                if ((this.pSelectedInputBlock >= 0) &&
                    (this.pSelectedInputBlock < this.pActualTextBlocks.Count))
                {
                    return this.pActualTextBlocks[this.pSelectedInputBlock];
                }

                return null;
            }
        }
        /// <summary>
        ///   Die Eigenschaft prüft ob die Eingabemaske gültig ist
        /// </summary>
        protected Boolean IsMaskValid
        {
            // A null or empty mask switches off all field handling; key presses then go to the
            // TextBox unchanged.
            get { return !String.IsNullOrEmpty(this.Mask); }
        }
        #endregion // protected-Properties
        #region public-Member
        #endregion // public-Member
        #region protected-Member
        /// <summary>
        ///   Reargiert wenn sich die aktuelle Eingabemaske geändert hat
        /// </summary>
        /// <param name="obj">Der Sender</param>
        /// <param name="args">Die Parameter des Ereignis</param>
        private static void OnMaskChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            // Bridges the dependency property callback to the instance by wrapping old and new
            // values in routed event args and calling the virtual OnMaskChanged.
            ValueMaskTextBox Target = (ValueMaskTextBox)obj;
            RoutedPropertyChangedEventArgs<String> e = new RoutedPropertyChangedEventArgs<String>(
                    (String)args.OldValue,
                    (String)args.NewValue,
                    ValueMaskTextBox.MaskChangedEvent);
            Target.OnMaskChanged(e);
        }
        /// <summary>
        ///   Reargiert wenn sich der aktuelle Eingabetext geändert hat
        /// </summary>
        /// <param name="obj">Der Sender</param>
        /// <param name="args">Die Parameter des Ereignis</param>
        private static void OnTextChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            // Same bridge as for Mask, for changes of Text.
            ValueMaskTextBox Target = (ValueMaskTextBox)obj;
            RoutedPropertyChangedEventArgs<String> e = new RoutedPropertyChangedEventArgs<String>(
                    (String)args.OldValue,
                    (String)args.NewValue,
                    ValueMaskTextBox.TextChangedEvent);
            Target.OnTextChanged(e);
        }
        /// <summary>
        /// Publishes the text of the last rebuild; because pLastText is compared first, Text is
        /// only set, and OnTextChanged only triggered, when that string differs from what was last
        /// published here.
        /// </summary>
        private void OnTextPropertyChanged()
        {
            String NewText = this.pActualText.ToString();

            if (this.pLastText.Equals(NewText) == false)
            {
                this.Text = NewText;
                this.pLastText = NewText;
            }
        }
        #endregion // protected-Member
        #region private-Methods
        /// <summary>
        ///   Das Ereignis wenn sich die aktuelle Eingabemaske geändert hat
        /// </summary>
        /// <param name="args">Die Parameter des Ereignis</param>
        protected virtual void OnMaskChanged(RoutedPropertyChangedEventArgs<String> args)
        {
            // Listeners run before the mask is applied; a handler that marks the event handled
            // stops the reparse and rebuild below.
            base.RaiseEvent(args);

            if (args.Handled == false)
            {
                // The new mask is parsed first, then the current Text is read against it, so
                // values already shown are carried over where the integer or decimal patterns find
                // them.
                ParseMask(args.NewValue, this.pMaskBlocks);
                CreateActualTextFromMask(this.Mask, this.pMaskBlocks, this.Text, this.pActualText, this.pActualTextBlocks);
                // Writing Text runs OnTextChanged again, which rebuilds once more; WPF only calls
                // the change callback for a differing value, so the loop stops as soon as the
                // rebuilt text equals the stored one.
                this.Text = this.pActualText.ToString();
                // Field positions were recomputed, so no field is current until focus or a caret
                // move selects one again.
                this.pSelectedInputBlock = -1;
            }
        }
        /// <summary>
        ///   Das Ereignis wenn sich der aktuelle Eingabetext geändert hat
        /// </summary>
        /// <param name="args">Die Parameter des Ereignis</param>
        protected virtual void OnTextChanged(RoutedPropertyChangedEventArgs<String> args)
        {
            // Unlike the mask change, handling the event does not stop the rebuild. With an empty
            // mask the rebuild produces an empty string, so Text is reset to empty.
            base.RaiseEvent(args);
            CreateActualTextFromMask(this.Mask, this.pMaskBlocks, this.Text, this.pActualText, this.pActualTextBlocks);
            this.Text = this.pActualText.ToString();
            this.pSelectedInputBlock = -1;
        }
        /// <summary>
        /// Runs when the caret leaves the field at OldIndex, and on Return and focus loss with the
        /// same index twice. For an integer field it clamps the value to Minimum and Maximum and
        /// then publishes the text; an out-of-range OldIndex only publishes.
        /// </summary>
        protected virtual void OnInputBlockChanged(int OldIndex, int NewIndex)
        {
            ActualInputBlock Block = null;

            if ((OldIndex >= 0) &&
                (OldIndex < this.pActualTextBlocks.Count))
            {
                Block = this.pActualTextBlocks[OldIndex];
            }

            if (Block == null)
            {
                this.OnTextPropertyChanged();
                return;
            }
            // Wenn Eingabeblock ist ein Ganzzahlfeld...
            if (Block.MaskData is IntegerInputBlock)
            {
                IntegerInputBlock Mask = (IntegerInputBlock)Block.MaskData;
                Int32? BoxValue;
                bool IsValid = true;
                String NewText;

                // Value is a boxed Int32 or null, so anything else is treated as empty.
                if (Block.Value is Int32?)
                {
                    BoxValue = (Int32?)Block.Value;
                }
                else
                {
                    BoxValue = null;
                }

                // An empty field with a Minimum is filled with that Minimum. Example: Min=1 and an
                // empty field give 1; Min=1 and a value of 0 also give 1.
                if (Mask.Minimum != null)
                {
                    if ((BoxValue == null) ||
                        (BoxValue.Value < Mask.Minimum.Value))
                    {
                        BoxValue = Mask.Minimum;
                        IsValid = false;
                    }
                }

                // Example: Max=12 and a typed 15 give 12. An empty field without Minimum stays
                // null here.
                if (Mask.Maximum != null)
                {
                    if ((BoxValue != null) &&
                        (BoxValue.Value > Mask.Maximum.Value))
                    {
                        BoxValue = Mask.Maximum;
                        IsValid = false;
                    }
                }

                // Value is only replaced when clamping happened, so a valid entry keeps its own
                // boxed value.
                if (IsValid == false)
                {
                    Block.Value = BoxValue;
                }

                // The box text is rewritten only for fields without fixed width; a fixed-width
                // field keeps the clamped number in Value while its shown digits stay as typed.
                if ((IsValid == false) &&
                    (Mask.IsEnabledFixedLength == false) &&
                    (BoxValue != null))
                {
                    NewText = BoxValue.Value.ToString();
                    try
                    {
                        this.BeginLockInputBoxSelectionChanged();
                        // Replacing the whole field span and then resizing it keeps later fields
                        // aligned. Example: field "15" at 3 with Max=12 becomes "12", same length,
                        // so later fields do not move; "150" would shrink to "12" and shift them
                        // left by one.
                        this.InputBox.SelectionStart = Block.Index;
                        this.InputBox.SelectionLength = Block.Length;
                        this.InputBox.SelectedText = NewText;
                        this.SetBlockPosition(Block, NewText.Length);
                        this.InputBox.SelectionLength = 0;
                        this.InputBox.SelectionStart = Block.Index;
                    }
                    finally
                    {
                        // Released in finally so an exception in the edit cannot leave selection
                        // handling muted.
                        this.EndLockInputBoxSelectionChanged();
                    }
                }
            }

            // Called on every path that had a field to check, clamped or not.
            this.OnTextPropertyChanged();
        }
        protected virtual void OnEnterInputs()
        {
            // Invoked synchronously on the caller's thread with empty args.
            if (this.ehEnterInputs != null)
            {
                this.ehEnterInputs(this, EventArgs.Empty);
            }
        }
        protected void BeginLockInputBoxSelectionChanged()
        {
            // Calls can nest; each Begin needs one End before SelectionChanged is handled again.
            this.pLockInputBoxSelectionChanged++;
        }
        protected void EndLockInputBoxSelectionChanged()
        {
            // The check keeps an extra End from driving the counter below zero.
            if (this.pLockInputBoxSelectionChanged > 0)
            {
                this.pLockInputBoxSelectionChanged--;
            }
        }
        protected Boolean IsLockInputBoxSelectionChanged
        {
            // True while any Begin is still open.
            get { return (this.pLockInputBoxSelectionChanged > 0); }
        }
        /// <summary>
        /// When the box gets focus the caret is moved into a field; exceptions raised while doing
        /// so are caught and dropped.
        /// </summary>
        private void InputBox_GotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                this.SelectInputBlock();
            }
            catch (Exception)
            {
            }
        }
        private void InputBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Passing the current field as both old and new index makes OnInputBlockChanged clamp
            // it before focus goes elsewhere.
            this.OnInputBlockChanged(this.pSelectedInputBlock, this.pSelectedInputBlock);
        }
        /// <summary>
        /// Intercepts keys before the TextBox acts on them: with a mask set, Return, Tab, Backspace
        /// and Delete are handled here, Left and Right pass through, and every other key is
        /// consumed; digit and sign keys are inserted only into an integer field. Exceptions in any
        /// branch are caught and dropped, so a failed edit leaves the key handled without error.
        /// </summary>
        private void InputBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (String.IsNullOrEmpty(this.Mask))
                {
                    // With no mask the control acts as an ordinary TextBox.
                    e.Handled = false;
                }
                // Texteingabe beenden...
                else
                    if (e.Key == System.Windows.Input.Key.Return)
                    {
                        // The current field is validated before listeners learn that input is
                        // finished.
                        this.OnInputBlockChanged(this.pSelectedInputBlock, this.pSelectedInputBlock);
                        this.OnEnterInputs();
                        e.Handled = true;
                    }
                    // Nächsten Eingabeblock auswählen...
                    else
                        if (e.Key == System.Windows.Input.Key.Tab)
                        {
                            Boolean IsSetNextSelection = true;

                            // Shift+Tab moves back one field and stops at the first; plain Tab
                            // moves forward and reports false when already on the last field.
                            if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0)
                            {
                                this.SelectePrevInputBlock();
                            }
                            else
                            {
                                IsSetNextSelection = this.SelecteNextInputBlock();
                            }

                            // Puts the caret at the start of the newly chosen field if it is not
                            // inside it yet.
                            this.SelectInputBlock();
                            // Tab on the last field ends the input the same way Return does.
                            if (IsSetNextSelection == false)
                            {
                                this.OnEnterInputs();
                            }

                            e.Handled = true;
                        }
                        // Letztes Zeichen Löschen...
                        else
                            if (e.Key == System.Windows.Input.Key.Back)
                            {
                                this.Backspace();
                                e.Handled = true;
                            }
                            // Zeichen an aktueller Cursor-Position löschen...
                            else
                                if (e.Key == System.Windows.Input.Key.Delete)
                                {
                                    this.DeleteChar();
                                    e.Handled = true;
                                }
                                // Cursor ist Aktiviert.
                                else
                                    if ((e.Key != System.Windows.Input.Key.Left) &&
                                        (e.Key != System.Windows.Input.Key.Right))
                                    {
                                        // Handled before the type check, so typed keys in float
                                        // fields and any non-digit key are swallowed without
                                        // changing the text.
                                        e.Handled = true;

                                        if ((this.SelectedInputBlock != null) &&
                                            (this.SelectedInputBlock.MaskData is IntegerInputBlock))
                                        {
                                            if (IsKeyInteger(e.Key))
                                            {
                                                Insert(e);
                                            }
                                        }
                                    }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Every caret or selection change, including mouse clicks and arrow keys, re-evaluates
        /// which field is current, unless the editing code itself is moving the caret.
        /// </summary>
        private void InputBox_SelectionChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.IsLockInputBoxSelectionChanged)
                {
                    return;
                }
                this.UpdateSelectedInputBlock();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Maps a key to the one character it inserts; keys without a mapping, including the listed
        /// Multiply, Separator and comma keys, give the placeholder '_'.
        /// </summary>
        private static String KeyToString(System.Windows.Input.Key k)
        {
            String KeyValue = EmptyChar.ToString();

            switch (k)
            {
                case System.Windows.Input.Key.Add:
                case System.Windows.Input.Key.OemPlus:
                    KeyValue = "+";
                    break;
                case System.Windows.Input.Key.Subtract:
                case System.Windows.Input.Key.OemMinus:
                    KeyValue = "-";
                    break;
                case System.Windows.Input.Key.D0:
                case System.Windows.Input.Key.NumPad0:
                    KeyValue = "0";
                    break;
                case System.Windows.Input.Key.D1:
                case System.Windows.Input.Key.NumPad1:
                    KeyValue = "1";
                    break;
                case System.Windows.Input.Key.D2:
                case System.Windows.Input.Key.NumPad2:
                    KeyValue = "2";
                    break;
                case System.Windows.Input.Key.D3:
                case System.Windows.Input.Key.NumPad3:
                    KeyValue = "3";
                    break;
                case System.Windows.Input.Key.D4:
                case System.Windows.Input.Key.NumPad4:
                    KeyValue = "4";
                    break;
                case System.Windows.Input.Key.D5:
                case System.Windows.Input.Key.NumPad5:
                    KeyValue = "5";
                    break;
                case System.Windows.Input.Key.D6:
                case System.Windows.Input.Key.NumPad6:
                    KeyValue = "6";
                    break;
                case System.Windows.Input.Key.D7:
                case System.Windows.Input.Key.NumPad7:
                    KeyValue = "7";
                    break;
                case System.Windows.Input.Key.D8:
                case System.Windows.Input.Key.NumPad8:
                    KeyValue = "8";
                    break;
                case System.Windows.Input.Key.D9:
                case System.Windows.Input.Key.NumPad9:
                    KeyValue = "9";
                    break;
                case System.Windows.Input.Key.Multiply:
                case System.Windows.Input.Key.Separator:
                case System.Windows.Input.Key.OemComma:
                    break;
            }

            return (KeyValue);
        }
        /// <summary>
        /// Relies on D0..D9 and NumPad0..NumPad9 being contiguous ranges in the WPF Key
        /// enumeration; the four sign keys count as integer keys too.
        /// </summary>
        private static Boolean IsKeyInteger(System.Windows.Input.Key k)
        {
            if ((((System.Windows.Input.Key.D0 <= k) && (k <= System.Windows.Input.Key.D9)) ||
                 ((System.Windows.Input.Key.NumPad0 <= k) && (k <= System.Windows.Input.Key.NumPad9)) ||
                 IsSignKey(k)))
            {
                return (true);
            }

            return (false);
        }
        /// <summary>
        /// Covers plus and minus on both the numeric pad and the main keyboard.
        /// </summary>
        private static Boolean IsSignKey(System.Windows.Input.Key k)
        {
            if ((k == System.Windows.Input.Key.Add) ||
                (k == System.Windows.Input.Key.Subtract) ||
                (k == System.Windows.Input.Key.OemMinus) ||
                (k == System.Windows.Input.Key.OemPlus))
            {
                return (true);
            }

            return (false);
        }
        /// <summary>
        /// True when the text is empty or consists only of '_' placeholders at its ends; "___" and
        /// "" are empty, "_5_" is not.
        /// </summary>
        private static Boolean IsEmpty(String s)
        {
            return (String.IsNullOrEmpty(s.Trim(EmptyChar)));
        }
        /// <summary>
        /// True only when a field is current and the caret lies inside it, from its first character
        /// up to but not including its end. Example: field at 4 with length 2 accepts caret 4 and
        /// 5, but not 6.
        /// </summary>
        private Boolean IsSelectedValid()
        {
            if ((this.InputBox == null) ||
                (this.pActualTextBlocks.Count == 0) ||
                (this.IsMaskValid == false))
            {
                return (false);
            }

            ActualInputBlock Block = this.SelectedInputBlock;

            if ((Block != null) &&
                ((this.InputBox.SelectionStart >= Block.Index) &&
                 (this.InputBox.SelectionStart < (Block.Index + Block.Length))))
            {
                return (true);
            }

            return (false);
        }
        /// <summary>
        /// Moves one field back and validates the field that was left; on the first field nothing
        /// changes.
        /// </summary>
        private void SelectePrevInputBlock()
        {
            if (this.pSelectedInputBlock > 0)
            {
                this.pSelectedInputBlock--;
                this.OnInputBlockChanged(this.pSelectedInputBlock + 1, this.pSelectedInputBlock);
            }
        }
        /// <summary>
        /// Moves one field forward and validates the field that was left; returns false on the last
        /// field so Tab can raise EnterInputs.
        /// </summary>
        private Boolean SelecteNextInputBlock()
        {
            if ((this.pSelectedInputBlock + 1) < this.pActualTextBlocks.Count)
            {
                this.pSelectedInputBlock++;
                this.OnInputBlockChanged(this.pSelectedInputBlock - 1, this.pSelectedInputBlock);
                return (true);
            }

            return (false);
        }
        /// <summary>
        /// If the caret is already in the current field nothing happens; otherwise the first field
        /// is chosen when none is current, and the caret is set to the start of the chosen field
        /// with no selection.
        /// </summary>
        private void SelectInputBlock()
        {
            if ((this.InputBox == null) ||
                (this.pActualTextBlocks.Count == 0) ||
                (this.IsMaskValid == false))
            {
                return;
            }

            if (this.IsSelectedValid() == false)
            {
                ActualInputBlock Block = this.SelectedInputBlock;

                if (Block == null)
                {
                    this.pSelectedInputBlock = 0;
                    Block = this.pActualTextBlocks[this.pSelectedInputBlock];
                    this.OnInputBlockChanged(-1, this.pSelectedInputBlock);
                }

                this.InputBox.SelectionStart = Block.Index;
                this.InputBox.SelectionLength = 0;
            }
        }
        /// <summary>
        /// Decides the current field after the caret moved. Caret before the field: go one field
        /// back. Caret past it while more fields follow: go forward, except that a non-fixed
        /// integer field lets the caret rest right after its last digit so digits can be appended.
        /// Caret past the last field: pulled back to that field's end.
        /// </summary>
        private void UpdateSelectedInputBlock()
        {
            ActualInputBlock Block = this.SelectedInputBlock;
            Boolean IsChanged = false;

            // Block was fetched before this guard; it may be null and is handled below.
            if ((this.InputBox == null) ||
                (this.pActualTextBlocks.Count == 0) ||
                (this.IsMaskValid == false))
            {
                return;
            }

            // Caret still inside the current field, so nothing is to change.
            if (this.IsSelectedValid())
            {
                return;
            }

            if (Block == null)
            {
                this.pSelectedInputBlock = 0;
                Block = this.pActualTextBlocks[this.pSelectedInputBlock];
                this.OnInputBlockChanged(-1, this.pSelectedInputBlock);
                IsChanged = true;
            }

            // After first choosing field 0 the caret is put at its start and no further moves are
            // checked.
            if (IsChanged)
            {
                this.InputBox.SelectionStart = Block.Index;
                return;
            }

            if (this.InputBox.SelectionStart < Block.Index)
            {
                // On the first field SelectePrevInputBlock does not move, so the caret is only
                // pulled back to that field's start.
                this.SelectePrevInputBlock();
                Block = this.SelectedInputBlock;
                this.InputBox.SelectionStart = Block.Index;
                this.InputBox.SelectionLength = 0;
                return;
            }

            if ((this.pSelectedInputBlock + 1) < this.pActualTextBlocks.Count)
            {
                if (Block.MaskData is IntegerInputBlock)
                {
                    IntegerInputBlock Mask = (IntegerInputBlock)Block.MaskData;

                    if (Mask.IsEnabledFixedLength == false)
                    {
                        // Example: non-fixed field "12" at index 4 has end 6; a caret at 6 stays
                        // in this field so Insert can append a digit.
                        if (this.InputBox.SelectionStart == (Block.Index + Block.Length))
                        {
                            return;
                        }
                    }
                }
                this.SelecteNextInputBlock();
                Block = this.SelectedInputBlock;
                this.InputBox.SelectionStart = Block.Index;
                this.InputBox.SelectionLength = 0;
                return;
            }

            // Only on the last field: a caret beyond its end is clamped to the end.
            if (this.InputBox.SelectionStart > (Block.Index + Block.Length))
            {
                this.InputBox.SelectionStart = Block.Index + Block.Length;
                this.InputBox.SelectionLength = 0;
            }
        }
        /// <summary>
        /// Writes a digit or sign into the current integer field at the caret and then re-reads the
        /// field's text to update its Value. Fixed-width fields overwrite characters in place;
        /// other fields grow when a character is inserted between digits, shifting later fields.
        /// Callers ensure a current integer field exists.
        /// </summary>
        private void Insert(KeyEventArgs e)
        {
            ActualInputBlock Block = this.SelectedInputBlock;
            String NewBlockValue = null;
            Int32 PosSign;

            if (Block.MaskData is IntegerInputBlock)
            {
                IntegerInputBlock Mask = (IntegerInputBlock)Block.MaskData;

                // Fixed-width mode overwrites characters in place so the field keeps its length.
                if ((Mask.FixedLength != null) &&
                    (Mask.FixedLength.Value > 0))
                {
                    // ist der aktuelle Block verarbeitet...
                    if (this.InputBox.SelectionStart >= (Block.Index + Block.Length))
                    {
                        return;
                    }

                    // A sign replaces an existing sign, takes the first place of an empty field,
                    // or is put in front of the digits with '_' padding up to FixedLength.
                    // Example: FixedLength=3 and "5__" with '-' give "-5_" with the caret after
                    // the sign.
                    if (IsSignKey(e.Key))
                    {
                        NewBlockValue = this.InputBox.Text.Substring(Block.Index, Block.Length);
                        PosSign = NewBlockValue.IndexOfAny(new Char[] { '+', '-' });
                        if (PosSign >= 0)
                        {
                            try
                            {
                                this.BeginLockInputBoxSelectionChanged();
                                this.InputBox.SelectionStart = Block.Index + PosSign;
                                this.InputBox.SelectionLength = 1;
                                this.InputBox.SelectedText = KeyToString(e.Key);
                                this.InputBox.SelectionLength = 0;
                                this.InputBox.SelectionStart = this.InputBox.SelectionStart + 1;
                            }
                            finally
                            {
                                this.EndLockInputBoxSelectionChanged();
                            }
                        }
                        else if (IsEmpty(NewBlockValue))
                            {
                                try
                                {
                                    this.BeginLockInputBoxSelectionChanged();
                                    this.InputBox.SelectionStart = Block.Index;
                                    this.InputBox.SelectionLength = 1;
                                    this.InputBox.SelectedText = KeyToString(e.Key);
                                    this.InputBox.SelectionLength = 0;
                                    this.InputBox.SelectionStart = this.InputBox.SelectionStart + 1;
                                }
                                finally
                                {
                                    this.EndLockInputBoxSelectionChanged();
                                }
                            }
                            else
                            {
                                StringBuilder s = new StringBuilder();

                                s.Append(KeyToString(e.Key));
                                s.Append(NewBlockValue.Trim(EmptyChar));
                                while (s.Length < Mask.FixedLength.Value)
                                {
                                    s.Append(EmptyChar);
                                }
                                try
                                {
                                    this.BeginLockInputBoxSelectionChanged();
                                    this.InputBox.SelectionStart = Block.Index;
                                    this.InputBox.SelectionLength = Block.Length;
                                    this.InputBox.SelectedText = s.ToString();
                                    this.InputBox.SelectionLength = 0;
                                    this.InputBox.SelectionStart = Block.Index + 1;
                                }
                                finally
                                {
                                    this.EndLockInputBoxSelectionChanged();
                                }
                            }
                    }
                    else
                    {
                        // A digit overwrites the character under the caret and moves the caret one
                        // right. Example: "1__" with caret at 1 and key 7 gives "17_".
                        try
                        {
                            this.BeginLockInputBoxSelectionChanged();
                            this.InputBox.SelectionLength = 1;
                            this.InputBox.SelectedText = KeyToString(e.Key);
                            this.InputBox.SelectionStart = this.InputBox.SelectionStart + 1;
                            this.InputBox.SelectionLength = 0;
                        }
                        finally
                        {
                            this.EndLockInputBoxSelectionChanged();
                        }
                    }
                    // The field's value is the shown text without surrounding '_' and without a
                    // leading '+', since Convert.ToInt32 reads the remaining digits and minus
                    // sign. Example: "+07" gives 7, "___" gives null. Digits beyond the Int32
                    // range make Convert.ToInt32 throw, which the key handler catches.
                    NewBlockValue = this.InputBox.Text.Substring(Block.Index, Block.Length);
                    NewBlockValue = NewBlockValue.Trim(EmptyChar);
                    if ((NewBlockValue.Length > 0) &&
                        (NewBlockValue[0] == '+'))
                    {
                        NewBlockValue = NewBlockValue.Substring(1);
                    }
                    if (String.IsNullOrEmpty(NewBlockValue))
                    {
                        Block.Value = null;
                    }
                    else
                    {
                        Block.Value = Convert.ToInt32(NewBlockValue);
                    }
                    return;
                }
                // die Ziffer an die aktuelle Cursor-Position einfügen
                if (IsSignKey(e.Key))
                {
                    // In a variable-width field the sign handling matches the fixed-width case,
                    // except that putting a sign in front of digits changes the field's length, so
                    // SetBlockPosition is applied to the new string length.
                    NewBlockValue = this.InputBox.Text.Substring(Block.Index, Block.Length);
                    PosSign = NewBlockValue.IndexOfAny(new Char[] { '+', '-' });
                    if (PosSign >= 0)
                    {
                        try
                        {
                            this.BeginLockInputBoxSelectionChanged();
                            this.InputBox.SelectionStart = Block.Index + PosSign;
                            this.InputBox.SelectionLength = 1;
                            this.InputBox.SelectedText = KeyToString(e.Key);
                            this.InputBox.SelectionLength = 0;
                            this.InputBox.SelectionStart = this.InputBox.SelectionStart + 1;
                        }
                        finally
                        {
                            this.EndLockInputBoxSelectionChanged();
                        }
                    }
                    else if (IsEmpty(NewBlockValue))
                        {
                            try
                            {
                                this.BeginLockInputBoxSelectionChanged();
                                this.InputBox.SelectionStart = Block.Index;
                                this.InputBox.SelectionLength = 1;
                                this.InputBox.SelectedText = KeyToString(e.Key);
                                this.InputBox.SelectionLength = 0;
                                this.InputBox.SelectionStart = this.InputBox.SelectionStart + 1;
                            }
                            finally
                            {
                                this.EndLockInputBoxSelectionChanged();
                            }
                        }
                        else
                        {
                            StringBuilder s = new StringBuilder();

                            s.Append(KeyToString(e.Key));
                            s.Append(NewBlockValue.Trim(EmptyChar));
                            try
                            {
                                this.BeginLockInputBoxSelectionChanged();
                                this.InputBox.SelectionStart = Block.Index;
                                this.InputBox.SelectionLength = Block.Length;
                                this.InputBox.SelectedText = s.ToString();
                                this.InputBox.SelectionLength = 0;
                                this.InputBox.SelectionStart = Block.Index + 1;
                                this.SetBlockPosition(Block, s.Length);
                            }
                            finally
                            {
                                this.EndLockInputBoxSelectionChanged();
                            }
                        }
                }
                else
                {
                    Boolean IsUnderscore = false;
                    // den Cursor setzen und die Ziffer überschreiben
                    // wenn an der aktuellen Cursorposition ein Unterstrichzeichen steht
                    this.InputBox.SelectionLength = 1;
                    if (this.InputBox.SelectedText.Equals(EmptyChar.ToString()))
                    {
                        IsUnderscore = true;
                    }
                    try
                    {
                        this.BeginLockInputBoxSelectionChanged();
                        // A placeholder is overwritten; any other character, digit or literal
                        // after the field, makes room instead: the field grows by one and later
                        // fields shift right before the digit is inserted. Example: "12" at 4 with
                        // caret at 6 and key 3 gives "123" with length 3.
                        if (IsUnderscore)
                        {
                            this.InputBox.SelectionLength = 1;
                            this.InputBox.SelectedText = KeyToString(e.Key);
                            this.InputBox.SelectionStart = this.InputBox.SelectionStart + 1;
                            this.InputBox.SelectionLength = 0;
                        }
                        else
                        {
                            this.InsertBlockPosition(Block, 1);
                            this.InputBox.SelectionLength = 0;
                            this.InputBox.SelectedText = KeyToString(e.Key);
                            this.InputBox.SelectionStart = this.InputBox.SelectionStart + 1;
                            this.InputBox.SelectionLength = 0;
                        }
                    }
                    finally
                    {
                        this.EndLockInputBoxSelectionChanged();
                    }
                }
                // Same value update as in fixed-width mode: trim '_', drop a leading '+', convert
                // or set null.
                NewBlockValue = this.InputBox.Text.Substring(Block.Index, Block.Length);
                NewBlockValue = NewBlockValue.Trim(EmptyChar);
                if ((NewBlockValue.Length > 0) &&
                    (NewBlockValue[0] == '+'))
                {
                    NewBlockValue = NewBlockValue.Substring(1);
                }
                if (String.IsNullOrEmpty(NewBlockValue))
                {
                    Block.Value = null;
                }
                else
                {
                    // den aktuellen Block-Wert bestimmen
                    Block.Value = Convert.ToInt32(NewBlockValue);
                }
            }
        }
        /// <summary>
        /// Removes the character before the caret when that character belongs to the current
        /// integer field. Fixed-width fields swap it for '_' and then move the remaining digits
        /// left; other fields shrink by one, but keep a single '_' so the field never has zero
        /// width.
        /// </summary>
        private void Backspace()
        {
            ActualInputBlock Block = this.SelectedInputBlock;
            Int32 SelectionStart;

            if (Block == null)
            {
                return;
            }

            if (Block.MaskData is IntegerInputBlock)
            {
                IntegerInputBlock Mask = (IntegerInputBlock)Block.MaskData;

                SelectionStart = this.InputBox.SelectionStart;
                // ist der Cursor im akt. Block...
                if ((SelectionStart <= Block.Index) ||
                    (SelectionStart > (Block.Index + Block.Length)))
                {
                    return;
                }

                try
                {
                    this.BeginLockInputBoxSelectionChanged();

                    if (Mask.IsEnabledFixedLength)
                    {
                        this.InputBox.SelectionStart = this.InputBox.SelectionStart - 1;
                        this.InputBox.SelectionLength = 1;
                        this.InputBox.SelectedText = EmptyChar.ToString();
                        this.InputBox.SelectionLength = 0;
                    }
                    else
                    {
                        this.InputBox.SelectionStart = this.InputBox.SelectionStart - 1;
                        this.InputBox.SelectionLength = 1;
                        this.InputBox.SelectedText = String.Empty;
                        // Shrinking moves all later fields one to the left so their stored
                        // positions match the box text.
                        this.SetBlockPosition(Block, Block.Length - 1);

                        // Removing the last character would leave a field of width zero, which the
                        // caret could no longer enter, so a '_' is written back and the width set
                        // to 1.
                        if (Block.Length <= 0)
                        {
                            this.InputBox.SelectedText = EmptyChar.ToString();
                            this.SetBlockPosition(Block, 1);
                        }
                        this.InputBox.SelectionLength = 0;
                    }
                }
                finally
                {
                    this.EndLockInputBoxSelectionChanged();
                }

                // Outer placeholders are trimmed; any '_' still found lies between digits.
                String Text = this.InputBox.Text.Substring(Block.Index, Block.Length);

                Text = Text.Trim(EmptyChar);

                if (Mask.IsEnabledFixedLength)
                {
                    // Fixed-width fields are compacted: digits move left and '_' fills the end,
                    // with the caret kept where it was. Example: FixedLength=3, "1_3" becomes
                    // "13_" and the value becomes 13.
                    if (Text.IndexOf(EmptyChar) >= 0)
                    {
                        StringBuilder s = new StringBuilder(Text.Replace(EmptyChar.ToString(), ""));

                        SelectionStart = this.InputBox.SelectionStart;
                        while (s.Length < Mask.FixedLength.Value)
                        {
                            s.Append(EmptyChar);
                        }

                        try
                        {
                            this.BeginLockInputBoxSelectionChanged();
                            this.InputBox.SelectionStart = Block.Index;
                            this.InputBox.SelectionLength = Block.Length;
                            this.InputBox.SelectedText = s.ToString();
                            this.InputBox.SelectionStart = SelectionStart;
                            this.InputBox.SelectionLength = 0;
                        }
                        finally
                        {
                            this.EndLockInputBoxSelectionChanged();
                        }

                        Text = Text.Replace(EmptyChar.ToString(), "");
                    }
                }

                // A leading '+' is dropped before conversion, as in Insert.
                if ((Text.Length > 0) &&
                    (Text[0] == '+'))
                {
                    Text = Text.Substring(1);
                }

                if (String.IsNullOrEmpty(Text))
                {
                    Block.Value = null;
                }
                else
                {
                    Block.Value = Convert.ToInt32(Text);
                }
            }
        }
        /// <summary>
        /// Removes the character under the caret when it belongs to the current integer field, with
        /// the same fixed-width and variable-width rules as Backspace but without moving the caret
        /// first and without compacting fixed-width digits afterwards.
        /// </summary>
        private void DeleteChar()
        {
            ActualInputBlock Block = this.SelectedInputBlock;

            if (Block == null)
            {
                return;
            }

            if (Block.MaskData is IntegerInputBlock)
            {
                IntegerInputBlock Mask = (IntegerInputBlock)Block.MaskData;

                // ist der Cursor im akt. Block...
                if ((this.InputBox.SelectionStart < Block.Index) ||
                    (this.InputBox.SelectionStart >= (Block.Index + Block.Length)))
                {
                    return;
                }

                try
                {
                    this.BeginLockInputBoxSelectionChanged();

                    if (Mask.IsEnabledFixedLength)
                    {
                        this.InputBox.SelectionLength = 1;
                        this.InputBox.SelectedText = EmptyChar.ToString();
                        this.InputBox.SelectionLength = 0;
                    }
                    else
                    {
                        this.InputBox.SelectionLength = 1;
                        this.InputBox.SelectedText = String.Empty;
                        this.SetBlockPosition(Block, Block.Length - 1);

                        // As with Backspace, an emptied variable field keeps one '_' so it stays
                        // reachable.
                        if (Block.Length <= 0)
                        {
                            this.InputBox.SelectedText = EmptyChar.ToString();
                            this.SetBlockPosition(Block, 1);
                        }
                        this.InputBox.SelectionLength = 0;
                    }
                }
                finally
                {
                    this.EndLockInputBoxSelectionChanged();
                }

                // The value update matches Insert: trim '_', drop a leading '+', convert or set
                // null.
                String NewBlockValue = this.InputBox.Text.Substring(Block.Index, Block.Length);

                NewBlockValue = NewBlockValue.Trim(EmptyChar);

                if ((NewBlockValue.Length > 0) &&
                    (NewBlockValue[0] == '+'))
                {
                    NewBlockValue = NewBlockValue.Substring(1);
                }

                if (String.IsNullOrEmpty(NewBlockValue))
                {
                    Block.Value = null;
                }
                else
                {
                    Block.Value = Convert.ToInt32(NewBlockValue);
                }
            }
        }
        /// <summary>
        /// Grows a field by a delta and shifts every later field's start by the same amount.
        /// Example: fields at 0 (length 2) and 3 (length 2); growing the first by 1 gives length 3
        /// and moves the second to 4.
        /// </summary>
        private void InsertBlockPosition(ActualInputBlock block, Int32 addToLength)
        {
            int Pos;

            // IndexOf compares references, so the block passed in must be one of the entries in
            // pActualTextBlocks.
            Pos = this.pActualTextBlocks.IndexOf(block);
            // den aktuellen Block vergrößern
            block.SetPosition(block.Index, block.Length + addToLength);
            // die folgenden Blöcke um 'addToLength' verschieben
            for (int i = Pos + 1; i < this.pActualTextBlocks.Count; i++)
            {
                ActualInputBlock NextBlock = this.pActualTextBlocks[i];

                NextBlock.SetPosition((NextBlock.Index + addToLength), NextBlock.Length);
            }
        }
        /// <summary>
        /// Sets a field to an absolute length and shifts later fields by the difference, which may
        /// be negative. Example: field at 0 from length 3 to 1 moves a field at 4 to 2.
        /// </summary>
        private void SetBlockPosition(ActualInputBlock block, Int32 length)
        {
            int Pos;

            Int32 addToLength = length - block.Length;

            Pos = this.pActualTextBlocks.IndexOf(block);
            // den aktuellen Block setzen
            block.SetPosition(block.Index, length);
            // die folgenden Blöcke um 'addToLength' verschieben
            for (int i = Pos + 1; i < this.pActualTextBlocks.Count; i++)
            {
                ActualInputBlock NextBlock = this.pActualTextBlocks[i];

                NextBlock.SetPosition((NextBlock.Index + addToLength), NextBlock.Length);
            }
        }
        private void ValueMaskTextBox_Loaded(object sender, RoutedEventArgs e)
        {
            // Comma-separated cultures get the comma pattern, all others the point pattern.
            if (System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator.Equals(","))
            {
                this.Expression_DoubleValue = ValueMaskTextBox.Expression_DoubleValueComma;
                return;
            }

            this.Expression_DoubleValue = ValueMaskTextBox.Expression_DoubleValuePoint;
        }
        #endregion // private-Methods
        #region Maskierung-Methods
        /// <summary>
        /// Fills MaskBlocks with one block per brace section whose Type is Int or Float, in mask
        /// order; sections with any other or no Type add no block and are later copied into the
        /// display as literal text. Parameters are key=value pairs split at commas, with keys
        /// compared ignoring case.
        /// </summary>
        private static void ParseMask(String Mask, List<InputBlock> MaskBlocks)
        {
            MaskBlocks.Clear();

            // Numbers in the mask are read with the invariant culture, so a decimal value is
            // written with a point, e.g. Min=0.5; a comma would split the parameter list.
            IFormatProvider provider = System.Globalization.CultureInfo.InvariantCulture.NumberFormat;
            MatchCollection Matches = Regex.Matches(Mask, ValueMaskTextBox.Expression_InputBlock);

            foreach (Match m in Matches)
            {
                // Empty entries are dropped, so "Type=Int,,Min=1" yields two pairs.
                String[] Arguments = m.Groups[1].Value.Split(new Char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                String ParamType = String.Empty;
                Double? ParamDefault = null;
                Double? ParamMin = null;
                Double? ParamMax = null;
                Int32? ParamFixedLength = null;
                Int32? ParamDigits = null;
                Int32? ParamDecimalPlaces = null;

                foreach (String Pair in Arguments)
                {
                    // Pairs without '=' or with more than one value part are ignored; a repeated
                    // key keeps its last value.
                    String[] Parts = Pair.Split(new Char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);

                    if ((Parts != null) &&
                        (Parts.Length == 2))
                    {
                        if (String.Compare(Parts[0], ValueMaskTextBox.Parameter_Type, true) == 0)
                        {
                            ParamType = Parts[1];
                        }
                        else
                            if (String.Compare(Parts[0], ValueMaskTextBox.Parameter_Minimum, true) == 0)
                            {
                                ParamMin = Convert.ToDouble(Parts[1], provider);
                            }
                            else
                                if (String.Compare(Parts[0], ValueMaskTextBox.Parameter_Maximum, true) == 0)
                                {
                                    ParamMax = Convert.ToDouble(Parts[1], provider);
                                }
                                else
                                    if (String.Compare(Parts[0], ValueMaskTextBox.Parameter_DefaultValue, true) == 0)
                                    {
                                        ParamDefault = Convert.ToDouble(Parts[1], provider);
                                    }
                                    else
                                        if (String.Compare(Parts[0], ValueMaskTextBox.Parameter_FixedLength, true) == 0)
                                        {
                                            // Length, digit and decimal counts are read with the
                                            // current culture, unlike the numeric limits above.
                                            ParamFixedLength = Convert.ToInt32(Parts[1]);
                                        }
                                        else
                                            if (String.Compare(Parts[0], ValueMaskTextBox.Parameter_Digits, true) == 0)
                                            {
                                                ParamDigits = Convert.ToInt32(Parts[1]);
                                            }
                                            else
                                                if (String.Compare(Parts[0], ValueMaskTextBox.Parameter_DecimalPlaces, true) == 0)
                                                {
                                                    ParamDecimalPlaces = Convert.ToInt32(Parts[1]);
                                                }
                    }
                }

                // An Int field receives its limits rounded from the double values; Convert.ToInt32
                // on a Double rounds to the nearest integer with ties to even, so Max=2.5 becomes
                // 2.
                if (String.Compare(ParamType, ValueMaskTextBox.InputType_Integer, true) == 0)
                {
                    Int32? MaskDefault, MaskMin, MaskMax;

                    if (ParamDefault != null)
                    {
                        MaskDefault = Convert.ToInt32(ParamDefault.Value);
                    }
                    else
                    {
                        MaskDefault = null;
                    }

                    if (ParamMin != null)
                    {
                        MaskMin = Convert.ToInt32(ParamMin.Value);
                    }
                    else
                    {
                        MaskMin = null;
                    }

                    if (ParamMax != null)
                    {
                        MaskMax = Convert.ToInt32(ParamMax.Value);
                    }
                    else
                    {
                        MaskMax = null;
                    }

                    // Index and Length are those of the whole brace section in the mask, braces
                    // included.
                    MaskBlocks.Add(new ValueMaskTextBox.IntegerInputBlock(m.Index, m.Length, MaskDefault, MaskMin, MaskMax, ParamFixedLength));
                }
                else
                    if (String.Compare(ParamType, ValueMaskTextBox.InputType_Float, true) == 0)
                    {
                        MaskBlocks.Add(new ValueMaskTextBox.FloatInputBlock(m.Index, m.Length, ParamDefault, ParamMin, ParamMax, ParamDigits, ParamDecimalPlaces));
                    }
            }
        }
        /// <summary>
        /// Builds the displayed text from the mask and the values found in Text. Literal mask text
        /// between sections is copied, each Int or Float section is replaced by its rendered value,
        /// and an ActualInputBlock records where that value starts in the result and how long it
        /// is. Example: mask "A{Type=Int,Default=5}B" with empty Text gives "A5B" and one field at
        /// index 1 with length 1.
        /// </summary>
        private static void CreateActualTextFromMask(String Mask, List<InputBlock> MaskBlocks, String Text, StringBuilder ActualText, List<ActualInputBlock> ActualTextBlocks)
        {
            Int32 StartIndex = 0;
            Dictionary<InputBlock, Object> Values = new Dictionary<InputBlock, Object>();
            String Expression_DoubleValue;

            ActualTextBlocks.Clear();
            ActualText.Clear();

            // The decimal pattern and the float rendering below both follow the current culture.
            if (System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator.Equals(","))
            {
                Expression_DoubleValue = ValueMaskTextBox.Expression_DoubleValueComma;
            }
            else
            {
                Expression_DoubleValue = ValueMaskTextBox.Expression_DoubleValuePoint;
            }

            // Every field gets an entry here, either a value found in Text or its default, which
            // may be null.
            ParseValuesFromText(Text, MaskBlocks, Values, Expression_DoubleValue);

            foreach (InputBlock Block in MaskBlocks)
            {
                // übernehme den Text bis zum nächsten Eingabeblock...
                Int32 l = Block.Index - StartIndex;

                // Copies the literal text before this section from the mask.
                if (l > 0)
                {
                    ActualText.Append(Mask.Substring(StartIndex, l));
                    StartIndex = Block.Index - 1;
                }
                // Ganzzahl?
                if (Block is IntegerInputBlock)
                {
                    IntegerInputBlock IntegerBlock = (IntegerInputBlock)Block;

                    // Text values and defaults are both boxed Int32 for integer fields, so either
                    // may be rendered here.
                    if (Values.ContainsKey(Block) &&
                        (Values[Block] as Int32? != null))
                    {
                        StringBuilder s = new StringBuilder();

                        s.Append(((Int32?)Values[Block]).Value);
                        if (IntegerBlock.FixedLength != null)
                        {
                            // Zero padding goes after a minus sign. Example: FixedLength=3 makes 7
                            // into "007" and -7 into "-07"; a value already longer than
                            // FixedLength is left as it is.
                            while (s.Length < IntegerBlock.FixedLength.Value)
                            {
                                s.Insert((s[0] == '-') ? 1 : 0, '0');
                            }
                        }

                        ActualTextBlocks.Add(new ActualInputBlock(ActualText.Length, s.Length, IntegerBlock, Values[Block]));
                        ActualText.Append(s.ToString());
                    }
                    else
                    {
                        if (IntegerBlock.DefaultValue != null)
                        {
                            StringBuilder s = new StringBuilder();

                            s.Append(IntegerBlock.DefaultValue.Value);
                            if (IntegerBlock.FixedLength != null)
                            {
                                while (s.Length < IntegerBlock.FixedLength.Value)
                                {
                                    s.Insert((s[0] == '-') ? 1 : 0, '0');
                                }
                            }

                            ActualTextBlocks.Add(new ActualInputBlock(ActualText.Length, s.Length, IntegerBlock, IntegerBlock.DefaultValue));
                            ActualText.Append(s.ToString());
                        }
                        else
                        {
                            // With neither value nor default the field shows one '_', or
                            // FixedLength placeholders when set, e.g. "___" for FixedLength=3.
                            StringBuilder s = new StringBuilder();

                            s.Append(EmptyChar);
                            if (IntegerBlock.FixedLength != null)
                            {
                                while (s.Length < IntegerBlock.FixedLength.Value)
                                {
                                    s.Insert(0, EmptyChar);
                                }
                            }

                            ActualTextBlocks.Add(new ActualInputBlock(ActualText.Length, s.Length, IntegerBlock, null));
                            ActualText.Append(s.ToString());
                        }
                    }
                    // Continues copying literal text right after the closing brace of this
                    // section.
                    StartIndex = Block.Index + Block.Length;
                }
                else
                    // Fliesskommazahl?
                    if (Block is FloatInputBlock)
                    {
                        FloatInputBlock FloatBlock = (FloatInputBlock)Block;
                        // der Wert aus dem Text, sonst der Vorgabewert (siehe ParseValuesFromText)
                        Double? Value = (Double?)Values[Block];
                        // A missing value renders as placeholders; a present one is formatted with
                        // the current culture.
                        StringBuilder s = new StringBuilder();

                        if (Value != null)
                        {
                            // Example with a point culture: 3.5 with DecimalPlaces=2 becomes
                            // "3.50"; without DecimalPlaces "G" gives "3.5".
                            s.Append(Value.Value.ToString((FloatBlock.DecimalPlaces != null) ? "F" + FloatBlock.DecimalPlaces.Value : "G", System.Globalization.CultureInfo.CurrentCulture));
                            if (FloatBlock.Digits != null)
                            {
                                // die Stellen vor dem Dezimalkomma auffüllen
                                Int32 Separator = s.ToString().IndexOf(System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);

                                // With no separator in the string the whole length counts as
                                // places before it.
                                if (Separator < 0)
                                {
                                    Separator = s.Length;
                                }
                                while (Separator < FloatBlock.Digits.Value)
                                {
                                    // Example: Digits=3 turns "3.50" into "003.50"; a minus sign
                                    // stays first, so "-3.50" becomes "-003.50".
                                    s.Insert((s[0] == '-') ? 1 : 0, '0');
                                    Separator++;
                                }
                            }
                        }
                        else
                        {
                            s.Append(EmptyChar);
                            if (FloatBlock.Digits != null)
                            {
                                while (s.Length < FloatBlock.Digits.Value)
                                {
                                    s.Insert(0, EmptyChar);
                                }
                            }
                        }

                        // Value may be null here, which leaves the field empty.
                        ActualTextBlocks.Add(new ActualInputBlock(ActualText.Length, s.Length, FloatBlock, Value));
                        ActualText.Append(s.ToString());
                        StartIndex = Block.Index + Block.Length;
                    }
            }

            // Appends any literal text after the last section; with an empty mask nothing is added
            // and the result is empty.
            if (StartIndex < Mask.Length)
            {
                ActualText.Append(Mask.Substring(StartIndex));
                StartIndex = Mask.Length;
            }
        }
        /// <summary>
        /// Reads one value per field from Text in field order. Each field takes the first match of
        /// its pattern in what is left of the text, is clamped to its Minimum and Maximum, and the
        /// text is cut after the match; a field whose pattern finds nothing gets its DefaultValue.
        /// Example: two Int fields and "A12:34B" give 12 and then 34.
        /// </summary>
        private static void ParseValuesFromText(String Text, List<InputBlock> MaskBlocks, Dictionary<InputBlock, Object> ValuesFromText, String Expression_DoubleValue)
        {
            ValuesFromText.Clear();

            foreach (Object BlockMask in MaskBlocks)
            {
                if (BlockMask is IntegerInputBlock)
                {
                    IntegerInputBlock Block = (IntegerInputBlock)BlockMask;

                    // The integer pattern accepts a sign, so a '-' in the literal mask text right
                    // before a number is read as part of it.
                    Match m = Regex.Match(Text, ValueMaskTextBox.Expression_IntegerValue);
                    if (m.Success)
                    {
                        // A digit run beyond the Int32 range makes Convert.ToInt32 throw.
                        Int32 NewValue = Convert.ToInt32(m.Value);

                        if (Block.Minimum != null)
                        {
                            if (NewValue < Block.Minimum.Value)
                            {
                                NewValue = Block.Minimum.Value;
                            }
                        }
                        if (Block.Maximum != null)
                        {
                            if (NewValue > Block.Maximum.Value)
                            {
                                NewValue = Block.Maximum.Value;
                            }
                        }

                        ValuesFromText.Add(Block, NewValue);
                        // Cutting after the match makes the next field start its search behind
                        // this number.
                        Text = Text.Substring(m.Index + m.Length);
                    }
                    else
                    {
                        ValuesFromText.Add(Block, Block.DefaultValue);
                    }
                }
                else
                    if (BlockMask is FloatInputBlock)
                    {
                        FloatInputBlock Block = (FloatInputBlock)BlockMask;

                        Match m = Regex.Match(Text, Expression_DoubleValue);
                        if (m.Success)
                        {
                            // Parsed with the current culture, matching the separator the pattern
                            // was chosen for.
                            Double NewValue = Convert.ToDouble(m.Value, System.Globalization.CultureInfo.CurrentCulture.NumberFormat);

                            if (Block.Minimum != null)
                            {
                                if (NewValue < Block.Minimum.Value)
                                {
                                    NewValue = Block.Minimum.Value;
                                }
                            }
                            if (Block.Maximum != null)
                            {
                                if (NewValue > Block.Maximum.Value)
                                {
                                    NewValue = Block.Maximum.Value;
                                }
                            }

                            ValuesFromText.Add(Block, NewValue);
                            Text = Text.Substring(m.Index + m.Length);
                        }
                        else
                        {
                            ValuesFromText.Add(Block, Block.DefaultValue);
                        }
                    }
            }
        }
        /// <summary>
        ///   Wendet die Eingabemaske au einen unmaskierten Eingabetext an
        /// </summary>
        /// <param name="Mask">die Eingabemaske zum Muster des Eingabetextes</param>
        /// <param name="Text">der zu maskierende Eingabetext</param>
        /// <returns>der maskierte Eingabetext oder <paramref name="Text"/></returns>
        public static String Parse(String Mask, String Text)
        {
            // Runs the same parse and rebuild as the control but on fresh lists, so no instance
            // state is touched. Example: mask "A{Type=Int,Min=0,Max=9}B" and text "x42" give
            // "A9B", since 42 is clamped to 9.
            List<InputBlock> MaskBlocks = new List<InputBlock>();
            StringBuilder ActualText = new StringBuilder();
            List<ActualInputBlock> ActualTextBlocks = new List<ActualInputBlock>();

            ParseMask(Mask, MaskBlocks);
            CreateActualTextFromMask(Mask, MaskBlocks, Text, ActualText, ActualTextBlocks);

            return (ActualText.ToString());
        }
        #endregion // Maskierung-Methods
        #region public-Methods
        /// <summary>
        ///   gibt den aktuellen eingegebenen Wert des Eingabeblocks zurück
        /// </summary>
        /// <param name="Index">der Index des Eingabeblocks</param>
        /// <returns>der innere Wert der dem Eingabeblock entspricht</returns>
        public Object GetInputValue(Int32 Index)
        {
            // Valid indexes are 0 to the field count minus one, in mask order; the value is a
            // boxed Int32, a Double, or null for an empty field.
            if ((Index < 0) ||
                (Index >= this.pActualTextBlocks.Count))
            {
                throw new ArgumentOutOfRangeException("Index", Index, String.Format("Der Wert von Index muss aus {0}...{1} sein.", 0, this.pActualTextBlocks.Count - 1));
            }

            return (this.pActualTextBlocks[Index].Value);
        }
        /// <summary>
        ///   gibt die Anzahl der Eingabeblöcke zurück
        /// </summary>
        /// <returns>gibt die Anzahl der Eingabeblöcke zurück</returns>
        public Int32 GetInputValueCount()
        {
            // Matches the number of Int and Float sections in the mask after the last rebuild.
            return (this.pActualTextBlocks.Count);
        }
        #endregion // public-Methods
        #region virtual-Methods
        /// <summary>
        ///   Wird aufgerufen, wenn das Template des Steuerelements angewendet wird.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The part is cast directly, so the template has to provide a TextBox named
            // PART_Input.
            this.InputBox = (System.Windows.Controls.TextBox)this.GetTemplateChild(ValueMaskTextBox.Element_Input);
            // With both flags set, Tab and Return count as input keys of the box instead of focus
            // or default button keys; PreviewKeyDown then consumes them for field navigation and
            // EnterInputs.
            this.InputBox.AcceptsTab = true;
            this.InputBox.AcceptsReturn = true;
            // These four handlers are the only path by which typing, caret moves and focus reach
            // the field logic.
            this.InputBox.PreviewKeyDown += new KeyEventHandler(this.InputBox_PreviewKeyDown);
            this.InputBox.SelectionChanged += new RoutedEventHandler(this.InputBox_SelectionChanged);
            this.InputBox.GotFocus += new RoutedEventHandler(this.InputBox_GotFocus);
            this.InputBox.LostFocus += new RoutedEventHandler(this.InputBox_LostFocus);
            // The box's Text is bound two-way to this control's Text, so each rebuilt string
            // appears in the box; with the default trigger of TextBox.Text, box edits flow back
            // when the box loses focus, and OnTextChanged then rebuilds the text again.
            Binding Bind = new Binding();
            Bind.Source = this;
            Bind.Path = new PropertyPath("Text");
            Bind.Mode = BindingMode.TwoWay;
            this.InputBox.SetBinding(System.Windows.Controls.TextBox.TextProperty, Bind);
        }
        #endregion // virtual-Methods
    }
}
