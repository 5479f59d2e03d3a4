/*
 * Extends HashSet<T> so that a requested element count can be turned into a capacity that accounts
 * for how much storage the base set allocates. Once per T, the static constructor looks up a
 * non-public creation method on HashSet<T> by name and, when found, builds an initializer
 * delegate. It then reads the private capacity field after initializing a probe instance at
 * several sizes and derives a load factor. CorrectCapacity divides requested counts by that
 * factor.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Reflection.Emit;

namespace Carbon.Core.Collections
{
	public partial class SELRENEXHashSet<T> : HashSet<T>
	{
		#region Internal Types

		/// <summary>
		/// Calls a set's initialization with a requested capacity.
		/// </summary>
		private delegate void HashSetInitFunction(SELRENEXHashSet<T> hashset, int capacity);
		#endregion

		#region Construction

		[MethodImpl(MethodImplOptions.NoInlining)]
		public SELRENEXHashSet()
		{
		}

		/// <summary> A set with room for capacity elements, corrected by the load factor. </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public SELRENEXHashSet(int capacity)
		{
			kInitializeMethod?.Invoke(this, CorrectCapacity(capacity));
		}

		/// <summary> As SELRENEXHashSet(capacity); the hint is not read. </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public SELRENEXHashSet(int capacity, int initializationHint)
			: this(capacity)
		{
		}
		#endregion

		#region Public Methods

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool IsEmpty()
		{
			return Count == 0;
		}
		#endregion

		#region Private Methods

		/// <summary> Sizes a set through the public EnsureCapacity of this runtime's HashSet. </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static HashSetInitFunction GenerateCreateHashSetDelegate()
		{
			return (hashset, capacity) => hashset.EnsureCapacity(capacity);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private int CorrectCapacity(int capacity)
		{
			// Requests below 1, including 0 and negatives, are raised to 1 before scaling.
			if (capacity < 1)
			{
				capacity = 1;
			}

			if (kDefaultLoadFactor != 1f)
			{
				// For example, a request of 100 with a factor of 0.5 gives 200 + 1 = 201.
				capacity = (int)(((float)capacity) / kDefaultLoadFactor) + 1;
			}

			return capacity;
		}
		#endregion

		#region Private Fields
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		static SELRENEXHashSet()
		{
			MethodInfo createMethod = null;

		    {
			    // Names are tried in order, and the first one found as a non-public instance
			    // method wins.
			    string[] names = new string[] {"__Create", "__Initialize", "Initialize"};
			    Type hashSetType = typeof(HashSet<T>);

			    for (int i = 0; i < names.Length; ++i)
			    {
				    string name = names[i];
				    MethodInfo method = hashSetType.GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance);
				    if (method != null)
				    {
					    createMethod = method;
					    break;
				    }
			    }
		    }

			if (createMethod != null)
			{
                kInitializeFunctionNames = new string[] { "InitializeCapacityExtra", "InitializeCapacity", "Initialize" };
                kInitializeMethod = GenerateCreateHashSetDelegate();
			}

            // Checking the default load factor
            {
                const string kFieldName = "m_hashCapacity";
                FieldInfo field = typeof(HashSet<T>).GetField(kFieldName, BindingFlags.Instance | BindingFlags.NonPublic);

                if (field != null)
                {
                    SELRENEXHashSet<T> instance = new SELRENEXHashSet<T>();
                    float capacitySum = 0f;

                    const int kCount = 17;

                    for (int i = 1; i <= kCount; ++i)
                    {
                        // Sample sizes run 40, 51, and so on up to 216, in steps of 11.
                        int capacity = i * 11 + 29;

                        if (kInitializeMethod != null)
                        {
                            kInitializeMethod(instance, capacity);
                        }

                        int actualCapacity = (int)field.GetValue(instance);
                        
                        capacitySum += ((float)actualCapacity) / capacity;
                    }

                    // The reciprocal of the average actual-to-requested ratio; for example, if
                    // every sample doubled, the sum is 34 and the factor is 0.5.
                    kDefaultLoadFactor = ((float)kCount) / capacitySum;
                }
            }
		}

		private static readonly string[] kInitializeFunctionNames;
		private static readonly HashSetInitFunction kInitializeMethod;
		private static float kDefaultLoadFactor = 1f;
		#endregion
	}
}
