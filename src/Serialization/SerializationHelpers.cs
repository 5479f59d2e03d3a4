/*
 * Registers LitJson conversions between engine types and plain JSON values with ExportUtility and
 * ImportUtility. Exporters write a value through a JsonWriter. Importers build the engine type
 * from the primitive the reader produced, which is why some types have one importer for each
 * integer type. Fixed-point numbers, checksums and entity references travel as their raw integers,
 * vectors as objects of raw components, and 128-bit flag sets as hex text. Entity conversions are
 * generic and must be registered for each entity type.
 */
using System;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using LitJson;

namespace Carbon.Core.Serialization
{
	public static class SerializationHelpers
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void RegisterImportersAndExporters()
		{
			ExportUtility.RegisterExporter<Vector2>(ExportVector2rToJSON);
			ExportUtility.RegisterExporter<Vector3>(ExportVector3rToJSON);
			ExportUtility.RegisterExporter<Orientation2>(ExportOrientation2ToJSON);
			ExportUtility.RegisterExporter<Real>(ExportFixed64ToJSON);

			ExportUtility.RegisterExporter<BoolArray32>(ExportBoolArray32ToJSON);
			ExportUtility.RegisterExporter<BoolArray64>(ExportBoolArray64ToJSON);
			ExportUtility.RegisterExporter<BoolArray128>(ExportBoolArray128ToJSON);

			// BoolArray32 is read only from an int, matching the int its exporter writes.
			ImportUtility.RegisterImporter<int, BoolArray32>(ImportBoolArray32FromJSON);
			ImportUtility.RegisterImporter<int, BoolArray64>(ImportBoolArray64FromJSON);
			ImportUtility.RegisterImporter<uint, BoolArray64>(ImportBoolArray64FromJSON);
			ImportUtility.RegisterImporter<long, BoolArray64>(ImportBoolArray64FromJSON);
			ImportUtility.RegisterImporter<string, BoolArray128>(ImportBoolArray128FromJSON);

			ExportUtility.RegisterJsonIgnoreExporters(typeof(SerializationHelpers).Assembly);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void RegisterEntityImportersAndExporters<TEntity>() where TEntity : EntityType
		{
			// Each TEntity needs its own call; LitJsonSerializer's static constructor does not
			// make one.
			ExportUtility.RegisterExporter<Entity<TEntity>>(ExportEntityToJSON);
			ImportUtility.RegisterImporter<int, Entity<TEntity>>(ImportEntityFromJSON<TEntity>);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void RegisterChecksumImportersAndExporters()
		{
			ExportUtility.RegisterExporter<Checksum>(ExportChecksumToJSON);
			ImportUtility.RegisterImporter<int, Checksum>(ImportChecksumFromJSON);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void RegisterFixedPointImportersAndExporters()
		{
			ExportUtility.RegisterExporter<Real>(ExportFixed64ToJSON);

			// There is one importer for each integer type the reader may yield, so a raw value of
			// any size maps back to a Real.
			ImportUtility.RegisterImporter<long, Real>(ImportFixed64FromJSONInt64);
			ImportUtility.RegisterImporter<ulong, Real>(ImportFixed64FromJSONUInt64);

			ImportUtility.RegisterImporter<int, Real>(ImportFixed64FromJSONInt32);
			ImportUtility.RegisterImporter<uint, Real>(ImportFixed64FromJSONUInt32);
		}

		#region Collections

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void ExportBoolArray32ToJSON(BoolArray32 boolarray, JsonWriter writer)
		{
			// Casting between int and uint keeps all 32 bits, so a set top flag is written as a
			// negative number and the import's uint cast restores it.
			writer.Write((int)boolarray.Flags);
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static BoolArray32 ImportBoolArray32FromJSON(int flags)
		{
			return new BoolArray32((uint)flags);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void ExportBoolArray64ToJSON(BoolArray64 boolarray, JsonWriter writer)
		{
			writer.Write((long)boolarray.Flags);
		}
		/// <summary>
		/// Sign extension makes -1 read back with all 64 flags set, the same bits the exporter
		/// wrote as the long -1.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static BoolArray64 ImportBoolArray64FromJSON(int flags)
		{
			// A long written by the exporter reads back as an int when it fits, sign included.
			return new BoolArray64((ulong)(long)flags);
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static BoolArray64 ImportBoolArray64FromJSON(uint flags)
		{
			// A uint is zero-extended, so only the low 32 flags can be set.
			return new BoolArray64(flags);
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static BoolArray64 ImportBoolArray64FromJSON(long flags)
		{
			return new BoolArray64((ulong)flags);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void ExportBoolArray128ToJSON(BoolArray128 boolarray, JsonWriter writer)
		{
			// Writes the high word and then the low word as 16 uppercase hex digits each, 32
			// characters in all.
			writer.Write(boolarray.HighFlags.ToString("X16") + boolarray.LowFlags.ToString("X16"));
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static BoolArray128 ImportBoolArray128FromJSON(string flags)
		{
			// The last 16 characters are the low word and any before them the high word, so "1F"
			// gives high 0 and low 0x1F. An empty string makes ulong.Parse throw FormatException,
			// and more than 32 digits overflow the high word.
			var splitIndex = flags.Length > 16 ? flags.Length - 16 : 0;
			var highFlags = splitIndex > 0
				? ulong.Parse(flags.Substring(0, splitIndex), System.Globalization.NumberStyles.HexNumber)
				: 0UL;
			var lowFlags = ulong.Parse(flags.Substring(splitIndex), System.Globalization.NumberStyles.HexNumber);
			return new BoolArray128(lowFlags, highFlags);
		}

		#endregion

		#region Entities

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void ExportEntityToJSON<TEntity>(Entity<TEntity> entity, JsonWriter writer) where TEntity : EntityType
		{
			writer.Write(entity.Reference);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static Entity<TEntity> ImportEntityFromJSON<TEntity>(int entityReference) where TEntity : EntityType
		{
			// Relies on an implicit conversion from int to Entity<TEntity>.
			return entityReference;
		}

		#endregion

		#region Numerics

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void ExportVector2rToJSON(Vector2 obj, JsonWriter writer)
		{
			// Writes an object with the keys x and y, each holding a component's raw fixed-point
			// integer.
			writer.WriteObjectStart();
			writer.WritePropertyName("x");
			ExportFixed64ToJSON(obj.x, writer);
			writer.WritePropertyName("y");
			ExportFixed64ToJSON(obj.y, writer);
			writer.WriteObjectEnd();
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void ExportVector3rToJSON(Vector3 obj, JsonWriter writer)
		{
			// Same shape as Vector2, with a z key added.
			writer.WriteObjectStart();
			writer.WritePropertyName("x");
			ExportFixed64ToJSON(obj.x, writer);
			writer.WritePropertyName("y");
			ExportFixed64ToJSON(obj.y, writer);
			writer.WritePropertyName("z");
			ExportFixed64ToJSON(obj.z, writer);
			writer.WriteObjectEnd();
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void ExportOrientation2ToJSON(Orientation2 obj, JsonWriter writer)
		{
			writer.WriteObjectStart();
			// The reader maps keys to members, so the unit vector goes under the name of the one it can set.
			writer.WritePropertyName("RawForward");
			ExportVector2rToJSON(obj.RawForward, writer);
			writer.WriteObjectEnd();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void ExportFixed64ToJSON(Real obj, JsonWriter writer)
		{
			// Writes the raw fixed-point integer rather than a decimal, so the value reads back
			// exactly.
			writer.Write(obj.RawValue);
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static Real ImportFixed64FromJSONInt64(long rawValue)
		{
			return new Real(rawValue);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static Real ImportFixed64FromJSONUInt64(ulong rawValue)
		{
			// The cast keeps the bits, so a raw value above long.MaxValue becomes negative.
			return new Real((long)rawValue);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static Real ImportFixed64FromJSONInt32(int rawValue)
		{
			return new Real(rawValue);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static Real ImportFixed64FromJSONUInt32(uint rawValue)
		{
			return new Real(rawValue);
		}

		#endregion

		#region Misc

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void ExportChecksumToJSON(Checksum checksum, JsonWriter writer)
		{
			// The checksum's raw integer is written, and on reading only an int is accepted.
			writer.Write(checksum.RawValue);
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static Checksum ImportChecksumFromJSON(int rawValue)
		{
			return new Checksum(rawValue);
		}

		#endregion
	}
}
