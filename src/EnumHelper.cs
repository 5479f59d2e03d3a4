/*
 * Caches per-enum-type lookups for values, names, boxed Enum objects and int values. A nested
 * generic class builds them once per TEnum in its static constructor. The outer methods only
 * forward to Get<TEnum>, so the caches are built on first use of each enum type and reused
 * afterwards.
 */
namespace Carbon.Core
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.CompilerServices;

	public static class EnumHelper
	{
		#region Methods

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static System.Enum ToEnum<TEnum>(TEnum value) where TEnum : struct, IConvertible, IFormattable, IComparable
		{
			return Get<TEnum>.ToEnum(value);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string ToString<TEnum>(TEnum value) where TEnum : struct, IConvertible, IFormattable, IComparable
		{
			return Get<TEnum>.ToString(value);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool TryParse<TEnum>(string value, out TEnum result) where TEnum : struct, IConvertible, IFormattable, IComparable
		{
			return Get<TEnum>.TryParse(value, out result);
		}
		#endregion

		#region Get

		public static class Get<TEnum> where TEnum : struct, IConvertible, IFormattable, IComparable
		{
			/// <summary>
			/// Enum.GetValues and Enum.GetNames return entries in the same order. Index i in
			/// kValues therefore matches index i in kNames.
			/// </summary>
			public static readonly TEnum[] kValues = ((TEnum[])Enum.GetValues(typeof(TEnum)));
			/// <summary>
			/// Allocated here and filled in the static constructor with each value's int
			/// conversion.
			/// </summary>
			public static readonly int[] kIntValues = new int[kValues.Length];
			public static readonly string[] kNames = Enum.GetNames(typeof(TEnum));
			public static readonly int kCount = kValues.Length;

			private static readonly Dictionary<TEnum, string> kStringValues;
			private static readonly Dictionary<string, TEnum> kValueStrings;
			private static readonly Dictionary<TEnum, Enum> kEnumValues;

			#region Methods

			[MethodImpl(MethodImplOptions.NoInlining)]
			static Get()
			{
				kStringValues = new Dictionary<TEnum, string>(kValues.Length);
				kValueStrings = new Dictionary<string, TEnum>(kValues.Length);
				kEnumValues = new Dictionary<TEnum, System.Enum>(kValues.Length);

				for (int i = 0; i < kValues.Length; i++)
				{
					TEnum value = kValues[i];
					// The names are fetched again in the same order, so name i pairs with value i.
					string name = kNames[i];
					// Two names sharing one value, or one name repeated, make Dictionary.Add throw
					// inside the static constructor. Any later use of Get<TEnum> then throws
					// TypeInitializationException.
					kStringValues.Add(value, name);
					kValueStrings.Add(name, value);
					kEnumValues.Add(value, Enum.GetValues(typeof(TEnum)).GetValue(i) as System.Enum);
					kIntValues[i] = value.ToInt32(null);
				}
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public static string ToString(TEnum value)
			{
				// Only declared values are keys. An integer cast to TEnum or a flags combination
				// that is not declared throws KeyNotFoundException.
				return kStringValues[value];
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public static System.Enum ToEnum(TEnum value)
			{
				return kEnumValues[value];
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public static bool TryParse(string value, out TEnum result)
			{
				if (string.IsNullOrEmpty(value))
				{
					result = default(TEnum);
					return false;
				}

				// Matches an exact, case-sensitive declared name. Numeric text such as "1" or a
				// comma-separated flags string returns false with the default value.
				return kValueStrings.TryGetValue(value, out result);
			}
			#endregion
		}
		#endregion
	}
}
