using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;

namespace Carbon.Core.Serialization
{
	public static partial class StructUpdater
	{
		internal const int kUnknownVersion = -1;
		private const string kUpgradeMethodName = "FromLastVersion";

		/// <summary>
		///   Given a stream, deserialize whatever was saved into the stream, convert it to the latest version 
		/// of a struct, and return it.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static T LoadAndUpgrade<T>(Stream inStream, Dictionary<int, Type> typeRegistry, int latestVersion) where T : struct
		{
			var bytes = new byte[inStream.Length];
			inStream.Read(bytes, 0, (int)inStream.Length);
			var acc = BitAccumulator.FromBytes(bytes);
			int magicNumber, version;
			try
			{
				magicNumber = acc.Read(32);
				version = acc.Read(32);
			}
			catch (InvalidOperationException)
			{
				// Failed to read hard-coded header - assume it's an old version, so fail here
				return new T();
			}

			if (magicNumber != CarbonMagicNumber.kMagicNumber)
			{
				// didn't read the magic number, so it must be an old version... rewind the stream and try to read it as-is
				inStream.Seek(0, SeekOrigin.Begin);
				return (T)PolymorphicSerializer.Read(inStream, typeRegistry);
			}

			// otherwise, deserialize the F-byte string of the struct and the rest of the object.
			var fString = PolymorphicSerializer.FullName<T>();
			var fStringBytes = System.Text.Encoding.ASCII.GetBytes(fString);
			var (remainingAcc, _) = Split(acc, 128 + (fStringBytes.Length * 8));

			var tType = version < latestVersion ? typeRegistry[version] : typeof(T);
			var fields = tType.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);

			var datas = new object[fields.Length];
			for (var i = 0; i < fields.Length; i++)
			{
				datas[i] = PolymorphicSerializer.ReadPrimitiveObject(ref remainingAcc, fields[i].FieldType);
			}
			T convertedValue;
			// if this version has a defined conversion method, run it
			if (version < latestVersion)
			{
				object reconstructed = Activator.CreateInstance(typeRegistry[version], datas);

				for (var v = version + 1; v <= latestVersion; v++)
				{
					var stepType = v == latestVersion ? typeof(T) : typeRegistry[v];
					var convert = stepType.GetMethod(kUpgradeMethodName);
					reconstructed = convert.Invoke(null, new[] { reconstructed });
				}
				convertedValue = (T)reconstructed;
			}
			else
			{
				convertedValue = PolymorphicSerializer.DynamicDeserialize<T>(datas, ref remainingAcc);
			}

			return convertedValue;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void SaveVersioned(Stream outStream, object data, int version)
		{
			var acc = new BitAccumulator();

			acc.Write(CarbonMagicNumber.kMagicNumber, 32);
			acc.Write(version, 32);

			PolymorphicSerializer.WritePrimitive(acc, data);

			outStream.Write(acc.ToBytes(), 0, acc.TotalWordCount * 8);
		}
	}
}
