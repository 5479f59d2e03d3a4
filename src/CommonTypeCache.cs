/*
 * Holds Type references created once by the static constructor, so other code can compare types by
 * reference instead of walking the type hierarchy. kListType and kCollectionType both hold the
 * open List<> type. kListGenericType, kCollectionGenericType and kSELRENEXCollectionType hold the
 * open List<>, Collection<> and SELRENEXHashSet<> types, to compare with GetGenericTypeDefinition().
 */
namespace Carbon.Core
{
	using System;
	using System.Collections.Generic;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Giant static class that just caches the types of certain classes that <see cref="Carbon.Core.Utility.PropertyPath"/> and others may frequently check.
    /// This just prevents us from constantly using the expensive Type.IsSubClassOf(Type) function, and instead checking using super cheap reference equality.
    /// </summary>
    public static class CommonTypeCache
	{
		#region Consts
		public static readonly Type kListType;
		public static readonly Type kCollectionType;
		public static readonly Type kListGenericType;
		public static readonly Type kCollectionGenericType;
		public static readonly Type kSELRENEXCollectionType;
		#endregion

		#region Methods

		[MethodImpl(MethodImplOptions.NoInlining)]
		static CommonTypeCache()
		{
			kListType = typeof(List<>);
			kListGenericType = typeof(List<>);
			kCollectionType = typeof(List<>);
			kCollectionGenericType = typeof(Collections.Collection<>);
			kSELRENEXCollectionType = typeof(Collections.SELRENEXHashSet<>);
		}
		#endregion
	}
}
