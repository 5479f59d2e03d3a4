/*
 * Registers LitJson importers (forwarding to JsonMapper) and reads a field's value from plain
 * text through the mapper, so that the registered importers apply: a number or true/false is read
 * as that JSON value, any other text as a JSON string, and a string field takes the text as is.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using LitJson;

namespace Carbon.Core.Serialization
{
	public static class ImportUtility
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void RegisterImporter<TJson, TValue>(ImporterFunc<TJson, TValue> importer)
		{
			JsonMapper.RegisterImporter(importer);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static object ReadValueCustomConverter(string text, FieldInfo field)
		{
			if (field.FieldType == typeof(string))
			{
				return text;
			}

			double number;
			var isLiteral = text == "true" || text == "false" || double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number);
			var json = isLiteral ? text : "\"" + text.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
			// The mapper reads no bare value at the top level, so the value is read as a one-element array.
			var values = (Array)JsonMapper.ToObject("[" + json + "]", field.FieldType.MakeArrayType());
			return values.GetValue(0);
		}
	}
}
