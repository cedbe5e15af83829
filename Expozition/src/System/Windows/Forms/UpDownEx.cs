/*
 * Shows a numeric up-down value snapped to the nearest multiple of its increment. A private
 * base-class flag, read and written by reflection, marks when the value has changed. The text
 * refresh consumes that flag, and changing Increment sets it and revalidates so the display
 * re-snaps.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace System.Windows.Forms
{
	/// <summary>Represents an extended windows up-down control that displays numeric values.</summary>
	internal sealed class UpDownEx : NumericUpDown
	{
		#region // Private

		private static readonly FieldInfo _currentValueChanged;

		static UpDownEx()
		{
			// ReSharper disable once AssignNullToNotNullAttribute
			_currentValueChanged = typeof(NumericUpDown).GetField("currentValueChanged", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
		}

		private bool CurrentValueChanged
		{
			// ReSharper disable once AssignNullToNotNullAttribute
			get { return (bool) _currentValueChanged.GetValue(this); }
			set { _currentValueChanged.SetValue(this, value); }
		}

		protected override void UpdateEditText()
		{
			// Parsing typed text first lets the rounding below act on what the user entered.
			if (UserEdit) ParseEditText();

			if (CurrentValueChanged)
			{
				// Clearing the flag first means each change rewrites the text only once.
				CurrentValueChanged = false;

				// Decimal Math.Round rounds halves to even: Value 7 with Increment 5 gives 1.4,
				// which rounds to 1 and shows 5. Value 12.5 gives 2.5, which rounds to 2 and shows
				// 10.
				Text = (Increment != 0M)
					? (Math.Round(Value/Increment)*Increment).ToString()
					: Value.ToString();
			}
		}

		#endregion // Private

		/// <summary>
		/// Both format options are fixed at false, and setting either throws.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Bindable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public new bool Hexadecimal { get { return false; } set { throw new NotSupportedException(); } }
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Bindable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public new bool ThousandsSeparator { get { return false; } set { throw new NotSupportedException(); } }

		/// <summary>
		/// A new increment flags the value as changed and revalidates, redrawing the text at the
		/// new step.
		/// </summary>
		[DefaultValue(1)]
		public new decimal Increment { get { return base.Increment; } set { if (base.Increment != value) { base.Increment = value; CurrentValueChanged = true; ValidateEditText(); } } }
	}
}
