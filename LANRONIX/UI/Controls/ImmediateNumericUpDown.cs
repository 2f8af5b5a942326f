/*
 * Provides a numeric box whose Value follows the text as it is typed and which flags values
 * outside a soft range kept apart from the hard Minimum and Maximum. Every path that can change
 * the value or the range runs the same check: keystrokes, the two soft-limit setters, text refresh
 * and leaving the box. That check paints the box IndianRed or the stored normal colour, sets Valid
 * and raises ValidChanged. The _typing flag links OnTextChanged and UpdateEditText so that
 * assigning Value from typed text does not rewrite the text under the caret.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace LANRONIX.UI.Controls
{
    /// <summary>
    /// Numeric box that updates its Value with every keystroke, allowing for form wide data binding.
    /// </summary>
    public class ImmediateNumericUpDown : NumericUpDown
    {
        /// <summary>
        /// Creates an ImmediateNumericUpDown with minimum 0 and maximum 100.
        /// </summary>
        public ImmediateNumericUpDown()
        {
            // The soft limits start at the same 0 and 100, so every value the hard range accepts
            // is valid at first.
            this.Minimum = 0;
            this.Maximum = 100;
        }

        #region SoftMinimum/SoftMaximum

        decimal _softMax = 100;

        /// <summary>
        /// Gets or sets the maximum that is considered valid but not recommended in applications.
        /// </summary>
        [System.ComponentModel.DefaultValue(100)]
        public decimal SoftMaximum
        {
            get { return _softMax; }
            set
            {
                _softMax = value;
                // Rechecks the current Value against the new range. For example, Value 50 with
                // SoftMaximum set to 40 turns the box red and Valid false. ValidChanged is raised
                // on both branches, whether or not Valid actually changed.
                if (Value >= SoftMinimum && Value <= SoftMaximum)
                {
                    base.BackColor = _backColor;
                    Valid = true;
                    OnValidChanged();
                }
                else
                {
                    base.BackColor = Color.IndianRed;
                    Valid = false;
                    OnValidChanged();
                }
            }
        }

        decimal _softMin;

        /// <summary>
        /// Gets or sets the minimum that is considered valid but not recommended in applications.
        /// </summary>
        [System.ComponentModel.DefaultValue(0)]
        public decimal SoftMinimum
        {
            get { return _softMin; }
            set
            {
                _softMin = value;
                if (Value >= SoftMinimum && Value <= SoftMaximum)
                {
                    base.BackColor = _backColor;
                    Valid = true;
                    OnValidChanged();
                }
                else
                {
                    base.BackColor = Color.IndianRed;
                    Valid = false;
                    OnValidChanged();
                }
            }
        }
        #endregion

        #region BackColor

        /// <summary>
        /// Normal colour, restored whenever the value is back in range; red is written only to
        /// base.BackColor, so this field keeps the caller's colour.
        /// </summary>
        Color _backColor;

        /// <summary>
        /// Gets or sets the background color of the value box.
        /// </summary>
        public override Color BackColor
        {
            get
            {
                return base.BackColor;
            }
            set
            {
                _backColor = value;
                base.BackColor = value;
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Fires when Validated status changes.
        /// </summary>
        public event EventHandler ValidChanged;

        #endregion

        #region Input

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            // Skips text the control sets itself, so only user typing is parsed here.
            if (!UserEdit) return;
            String t = Text;
            decimal d;
            if (Decimal.TryParse(t, out d) &&
                d >= SoftMinimum &&
                d <= SoftMaximum)
            {
                // Setting _typing before assigning Value makes UpdateEditText, reached through the
                // Value setter, skip reformatting. Without it, typing "1." with a period separator
                // would parse as 1 and the text would be rewritten to "1", dropping the dot
                // mid-entry.
                _typing = true;
                Value = d;
                base.BackColor = _backColor;
                Valid = true;
                OnValidChanged();
            }
            else
            {
                // Unparsable or out-of-range text leaves Value at its last accepted number; only
                // the colour and Valid change.
                _typing = true;
                base.BackColor = Color.IndianRed;
                Valid = false;
                OnValidChanged();
            }
            _typing = false;
        }

        bool _typing;

        /// <summary>
        /// Runs the range check on every refresh, then rewrites the text from Value unless the
        /// refresh came from typing.
        /// </summary>
        protected override void UpdateEditText()
        {
            if (Value >= SoftMinimum && Value <= SoftMaximum)
            {
                base.BackColor = _backColor;
                Valid = true;
                OnValidChanged();
            }
            else
            {
                base.BackColor = Color.IndianRed;
                Valid = false;
                OnValidChanged();
            }
            if (_typing) return;
            base.UpdateEditText();
        }

        #endregion

        /// <summary>
        /// Gets a bool indicating whether the current value is within the soft range.
        /// </summary>
        public bool Valid
        { get; private set; }

        /// <summary>
        /// If the text box is empty when it loses focus, the value will default to the soft minimum.
        /// </summary>
        protected override void OnValidated(EventArgs e)
        {
            // An emptied box falls back to SoftMinimum, and the following UpdateEditText fills the
            // text again and recomputes Valid.
            if (string.IsNullOrEmpty(Text))
                Value = SoftMinimum;
            UpdateEditText();
            base.OnValidated(e);
        }

        protected void OnValidChanged()
        {
            if (ValidChanged != null)
                ValidChanged(this, EventArgs.Empty);
        }
    }
}
