/*
 * Registers LitJson exporters. RegisterExporter forwards to JsonMapper. The mapper knows no
 * [JsonIgnore], so RegisterJsonIgnoreExporters gives each type of an assembly that marks a member
 * [JsonIgnore(JsonIgnore.Serializing)] an exporter that writes the type's other public fields and
 * readable properties, as the mapper would, and leaves the marked ones out. A marked static member
 * (TypeDescriptor.None, which the mapper would write into itself without end) also gets its type this exporter,
 * which lists instance members only.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using LitJson;

namespace Carbon.Core.Serialization
{
	public static class ExportUtility
	{
		private const BindingFlags kPublicInstance = BindingFlags.Public | BindingFlags.Instance;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void RegisterExporter<T>(ExporterFunc<T> exporter)
		{
			JsonMapper.RegisterExporter(exporter);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void RegisterJsonIgnoreExporters(Assembly assembly)
		{
			var register = typeof(ExportUtility).GetMethod(nameof(RegisterJsonIgnoreExporter), BindingFlags.NonPublic | BindingFlags.Static);
			foreach (var type in assembly.GetTypes())
			{
				if (!type.ContainsGenericParameters && type.GetMembers(kPublicInstance | BindingFlags.Static).Any(IsIgnoredWhenSerializing))
				{
					register.MakeGenericMethod(type).Invoke(null, null);
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void RegisterJsonIgnoreExporter<T>()
		{
			JsonMapper.RegisterExporter<T>((obj, writer) =>
			{
				writer.WriteObjectStart();
				foreach (var member in typeof(T).GetMembers(kPublicInstance))
				{
					var field = member as FieldInfo;
					var property = member as PropertyInfo;
					if (IsIgnoredWhenSerializing(member) || (field == null && (property == null || !property.CanRead || property.GetIndexParameters().Length > 0)))
					{
						continue;
					}

					writer.WritePropertyName(member.Name);
					JsonMapper.ToJson(field != null ? field.GetValue(obj) : property.GetValue(obj), writer);
				}
				writer.WriteObjectEnd();
			});
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool IsIgnoredWhenSerializing(MemberInfo member)
		{
			var attribute = member.GetCustomAttribute<JsonIgnoreAttribute>();
			return attribute != null && (attribute.Usage & JsonIgnore.Serializing) != 0;
		}
	}
}
