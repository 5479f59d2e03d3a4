/*
 * Typed configuration variables on ConfigVarBase<T>, each supplying Parse to turn text into a
 * value and, where needed, its own text output. The comparable variants use DefaultValue as the
 * lower bound and DebugMaxValue as the upper bound for warnings only, so an out-of-range value is
 * logged and still stored. Float and Real values are written with fixed decimal formats in
 * invariant culture, while strings pass through unchanged.
 */
using System;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Utility;
using Root = ROOT.Root;
using System.Runtime.CompilerServices;

namespace Carbon.Core
{
	public class ConfigBoolVar : ConfigVarBase<bool>
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public ConfigBoolVar(string category, string name, bool defaultValue, string description)
			: base(category, name, defaultValue, description) { }

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override bool Parse(string valueAsString)
		{
			// bool.Parse ignores case and surrounding whitespace, and throws FormatException for
			// anything other than true or false.
			return bool.Parse(valueAsString);
		}
	}

	public abstract class ConfigComparableVar<T> : ConfigVarBase<T> where T : IComparable<T>
	{
		/// <summary>
		/// Upper bound read only by the Value setter to decide whether to warn; it never limits the
		/// stored value.
		/// </summary>
		public readonly T DebugMaxValue;

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected ConfigComparableVar(string category, string name, T defaultValue, T debugMaxValue, string description)
			: base(category, name, defaultValue, description)
		{
			DebugMaxValue = debugMaxValue;
		}

		public override T Value
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return base.Value;
			}
			// At most one warning per set, and below DefaultValue is checked first. For an int
			// variable with default 30 and max 144, setting 10 warns about the minimum and setting
			// 200 warns about the maximum, and either value is stored.
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				// Set the value even though we have a warning that is will be clamped.
				// It may have no/limited effect, e.g. for min frame rates.
				if (DefaultValue.CompareTo(value) > 0)
				{
					Logger.LogWarning(Root.Logs, "The value tried for configVar '{0}' ('{1}') is less than the set minimum value of '{2}'", mFullName, value, DefaultValue);
				}
				else if (DebugMaxValue.CompareTo(value) < 0)
				{
					Logger.LogWarning(Root.Logs, "The value tried for configVar '{0}' ('{1}') is greater than the set maximum value of '{2}'", mFullName, value, DebugMaxValue);
				}

				base.Value = value;
			}
		}
	}

	public class ConfigEnumVar<T> : ConfigVarBase<T> where T : IComparable, IFormattable, IConvertible
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public ConfigEnumVar(string category, string name, T defaultValue, string description)
			: base(category, name, defaultValue, description) { }

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override T Parse(string valueAsString)
		{
			// The true argument makes name matching case-insensitive; an unknown name throws
			// ArgumentException.
			return (T)Enum.Parse(typeof(T), valueAsString, true);
		}
	}

	public class ConfigFloatVar : ConfigComparableVar<float>
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public ConfigFloatVar(string category, string name, float defaultValue, float debugMaxValue, string description)
			: base(category, name, defaultValue, debugMaxValue, description) { }

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override float Parse(string valueAsString)
		{
			return float.Parse(valueAsString, System.Globalization.CultureInfo.InvariantCulture);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override string GetValueAsString()
		{
			// F3 keeps three decimals with a '.' separator, so 0.1234f becomes 0.123.
			return Value.ToString("F3", System.Globalization.CultureInfo.InvariantCulture);
		}
	}

	public class ConfigIntVar : ConfigComparableVar<int>
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public ConfigIntVar(string category, string name, int defaultValue, int debugMaxValue, string description)
			: base(category, name, defaultValue, debugMaxValue, description) { }

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override int Parse(string valueAsString)
		{
			// Throws FormatException for non-numeric text and OverflowException outside the Int32
			// range.
			return int.Parse(valueAsString);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override string GetValueAsString()
		{
			return Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
		}
	}


    public class ConfigRealVar : ConfigComparableVar<Real>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ConfigRealVar(string category, string name, Real defaultValue, Real debugMaxValue, string description)
            : base(category, name, defaultValue, debugMaxValue, description) { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override Real Parse(string valueAsString)
        {
            return Real.Parse(valueAsString);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string GetValueAsString()
        {
			// Current and default values share one helper, so both print with the same precision
			// rule.
			return GetValueAsString(Value);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string GetDefaultValueAsString()
        {
			return GetValueAsString(DefaultValue);
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetValueAsString(Real value)
        {		
			// Absolute values strictly between 0.0008 and 9223372.03 get the F8 format; everything
			// else, including zero, gets F4. For example, 0.5 uses F8, while 0.0001 and 10000000
			// use F4.
			if(0.0008 < Real.UnsafeDoubleValue(Real.Abs(value)) && Real.UnsafeDoubleValue(Real.Abs(value)) < 9223372.03)
				return value.ToString("F8", System.Globalization.CultureInfo.InvariantCulture);
			else
				return value.ToString("F4", System.Globalization.CultureInfo.InvariantCulture);
        }
    }

	public class ConfigStringVar : ConfigVarBase<string>
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public ConfigStringVar(string category, string name, string defaultValue, string description)
			: base(category, name, defaultValue, description) { }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override string GetValueAsString()
		{
			return Value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override string GetDefaultValueAsString()
		{
			return DefaultValue;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override string Parse(string stringValue)
		{
			// No conversion: the text itself is the value.
			return stringValue;
		}
	}
}
