/*
 * Base class for serializers that gives them a list of known types, which subclasses fill one type
 * at a time or by scanning an assembly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Carbon.Core.Serialization
{
	public abstract class SerializerBase : ISerializer
	{
		protected readonly List<Type> mKnownTypes = new List<Type>();

		public abstract object Serialize(object originalObject);

		public abstract T Deserialize<T>(object serializedObject);

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected void AddType(Type type)
		{
			mKnownTypes.Add(type);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected void AddAllTypes<T>()
		{
			// NoInlining keeps this frame on the stack, so GetCallingAssembly names the assembly
			// of the code that called AddAllTypes.
			AddAssemblyTypes<T>(Assembly.GetCallingAssembly());
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected void AddAssemblyTypes<T>(Assembly assembly)
		{
			Type typeOfT = typeof(T);

			// Adds every type assignable to T, including T itself, interfaces and abstract types.
			mKnownTypes.AddRange(from type in assembly.GetTypes()
								 where typeOfT.IsAssignableFrom(type)
								 select type);
		}
	}
}
