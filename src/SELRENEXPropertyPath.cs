/*
 * Turns a dotted path with bracketed dereferences into a list of nodes, assigns each node its
 * declaring type starting from a root type, and then walks an instance along those nodes. The
 * calls must come in order: GeneratePathNodesFromPath, then InitializeTypeProperties, then
 * ResolveWithInstance, because the later two read PathNodes, which is null until the path has been
 * parsed. Property segments become PropertyPathNode entries. Bracket contents become
 * DereferencePathNode entries that share this path's converter factories. A completed walk stores
 * its final value in LastGetResult.
 */
namespace Carbon.Core
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.CompilerServices;

	#region SELRENEXPropertyPath

	/// <summary>
	/// <para>Efficient, path-like property navigation for custom Blackboard types.</para>
	/// 
	/// <para>Useful for custom Blackboard types that: </para>
	/// <para>1. Are addressed in a property-like pathing scheme by actions and other external code.</para>
	/// <para>2. Are serialized to Xml.</para>
	/// 	<para>Most common in third party behaviors that use custom, serializable Blackboard types with
	/// 	addressable properties exposed to the Xml behavior development.</para>
	/// 
	/// <para>=-<b>Path Node Details</b>-=</para>
	/// 
	/// <para>*All</para> path nodes are delimited by a '.'. For a "node":
	/// 
	/// <para>1. A <b>PropertyNode</b> only stores the last returned value from GetProperty.</para> 
	/// <para>2. A <b>DereferenceNode</b> stores both the last dereference request and last result. So expect extra garbage
	/// 	to be generated for scenario 2. But this is still very light weight, as it is a single Object slot.</para>
	/// 
	/// <para>=-<b>Optimization Improvements</b>-=</para>
	/// 
	/// <para>1. All nodes could use a runtime conversion table for converting their returned properties/dereferences to requested properties/dereferences.</para>
	/// 	<para>Considering most interchangeable property types are value types, this would be cheap. Accepting more object-to-object dereferencing
	/// 	would probably add extra garbage since the cache property would have to be typed as an object (but then when using is as the lhs, there would effectively
	/// 	be no boxing).</para>
	/// <para>2. Convert known dereference operations, like that of Lists and Collections, into their own DereferenceNode optimized for that type. Instead of using
	/// 	reflection invokes to arbitrarily set/get a dereference, A cast to the known type will be much faster.</para>
	/// <para>3. Adding the option to configure the editor to not automatically discover path nodes, putting the responsibility on the developer to provide accurate paths.</para>
	/// 	<para>This would prevent a lot of garbage generation when developing in the editor, as the editor will continuously search for available nodes on property settings.
	/// 	This would be better than the current alternative, which is to seal all the common getter types we want to use.</para>
	/// </summary>
	public class SELRENEXPropertyPath
	{
		/// <summary>
		/// Returns a converter for the given owner type, or null when that converter does not apply
		/// to the type.
		/// </summary>
		public delegate DereferenceConverter GetConverterDelegate(Type pathOwnerType);

		#region Members

		private const char kPathElementSeparator = '.';
		private const char kDereferenceOpenSeparator = '[';
		private const char kDereferenceCloseSeparator = ']';

		public const string kDereferenceOverloadField = "Item";

		/// <summary>
		/// Order matters. DereferencePathNode tries these factories in sequence and keeps the first
		/// one that works, so string indexers are tried before int indexers, arrays and
		/// dictionaries. This static array is shared by every path and every dereference node.
		/// </summary>
		private static GetConverterDelegate[] kDefaultConverters = new GetConverterDelegate[]
		{
			StringDereferenceConverter.GetConverter,
			IntDereferenceConverter.GetConverter,
			ArrayDereferenceConverter.GetConverter,
			DictionaryDereferenceConverter.GetConverter
		};

		private List<ReflectionPathNode> PathNodes;
		private string mFullPath = null;

		private GetConverterDelegate[] mConverters = kDefaultConverters;

		private ReflectionPathNode mLastPathNode = null;
		private Object mLastGetResult = null;

		/// <summary>
		/// The whole path that was used to generate the path.
		/// </summary>
		public string FullPath => mFullPath;

		/// <summary>
		/// Reference to the last path node so the last property, without regards to the full path,
		/// can be easily retrieved.
		/// </summary>
		public ReflectionPathNode LastPathNode
		{
			get => mLastPathNode;
			private set => mLastPathNode = value;
		}

		/// <summary>
		/// The last property returned when GetProperty() was invoked.
		/// </summary>
		public Object LastGetResult
		{
			get => mLastGetResult;
			private set => mLastGetResult = value;
		}
		#endregion



		#region Methods

		/// <summary>
		/// Generates the reflection path nodes using the passed-in string.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void GeneratePathNodesFromPath(string path)
		{
			// Each call replaces the node list, so InitializeTypeProperties must run again
			// afterwards.
			PathNodes = new List<ReflectionPathNode>();
			mFullPath = path;

			// Empty segments are skipped. Tracing "a..b": "a" ends at index 1. The dots at indices
			// 1 and 2 each start a segment of zero length, which only advances the index. "b" then
			// runs to the end, giving two property nodes, "a" and "b". Leading and trailing dots
			// are skipped the same way.
			int pathIndex = 0;
			int length = path.Length;
			while (true)
			{
				// We might be at the end if we had something like ..
				if (pathIndex >= length)
				{
					break;
				}

				// The latest index of the separator to get the path element. We use the latest index because
				// we need to consider the highest path element when joining back together
				int currentPathIndex = pathIndex;

				// Get the name of the current element and progress the index to the next dot separator
				while (pathIndex < length && path[pathIndex] != kPathElementSeparator)
				{
					// A ']' met outside a bracket scan stops parsing with an error log. Any nodes
					// already added stay in PathNodes.
					if (path[pathIndex] == kDereferenceCloseSeparator)
					{
						Carbon.Core.Utility.Logger.LogError($"Parsing invalid path element for path[{pathIndex}]: {path[pathIndex]}");
						return;
					}

					// Dereference syntax
					if (path[pathIndex] == kDereferenceOpenSeparator)
					{
						// Add the previous property, if any ("a[0][1]" has none before its second bracket)
						if (pathIndex > currentPathIndex)
						{
							PathNodes.Add(new PropertyPathNode()
							{ NodeName = path.Substring(currentPathIndex, pathIndex - currentPathIndex) });
						}

						// setup up the new pathIndex and continue with the while loop
						currentPathIndex = ++pathIndex;

						// find the end of the dereference so we can see what it holds
						// keeping track of the pathIndex of the close dereference symbol
						// to see if there is another dereference attached, meaning a 2d collection
						while (pathIndex != length && path[pathIndex] != kDereferenceCloseSeparator)
						{
							// We've found an alien, figure out what it is before dismembering it
							if (path[pathIndex] == kDereferenceOpenSeparator)
							{
								// On a second '[' inside the brackets, the text before it becomes
								// its own dereference node. Scanning then resumes after the next
								// ']'.
								int last = pathIndex;
								while (pathIndex != length && path[pathIndex] != kDereferenceCloseSeparator)
								{
									pathIndex++;
								}

								// Add the nested dereference
								// We cheat by pre adding the converter. The thought behind this is that in an implementation
								// where all different modes of dereferencing are typically in use, the converters will be spread
								// evenly and the iteration is somewhat pointless.
								PathNodes.Add(new DereferencePathNode()
								{
									NodeName = path.Substring(currentPathIndex, last - currentPathIndex),
									mConverters = this.mConverters,
								});

								currentPathIndex = ++pathIndex;
							}
							++pathIndex;
						}

						// Add the dereference node
						// We cheat by pre adding the converter. The thought behind this is that in an implementation
						// where all different modes of dereferencing are typically in use, the converters will be spread
						// evenly and the iteration is somewhat pointless.
						PathNodes.Add(new DereferencePathNode()
						{
							NodeName = path.Substring(currentPathIndex, pathIndex - currentPathIndex),
							mConverters = this.mConverters,
						});

						// The next element starts after the close dereference string (past the end when
						// the bracket is left open, which ends the scan)
						currentPathIndex = pathIndex + 1;
					}

					++pathIndex;
				}

				// We might be at the end if we had something like ..
				if (pathIndex == currentPathIndex)
				{
					pathIndex++;
				}
				else
				{
					// Now generate a new ReflectionPathNode for a property
					PathNodes.Add(new PropertyPathNode()
					{ NodeName = path.Substring(currentPathIndex, pathIndex - currentPathIndex) });
				}
			}
		}

		/// <summary>
		/// Initializes the ReflectionPathNodes' declaration types from the passed-in type using
		/// the configured path.
		/// 
		/// This method needs to be invoked before trying to get or set a property.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void InitializeTypeProperties(Type propertyOwnerType)
		{
			// Each node receives the root type as its base type and currentOwnerType by reference.
			// A property node replaces currentOwnerType with its member's type, so the next node
			// is resolved on that type. A node returning false stops the loop and leaves later
			// nodes uninitialised.
			Type currentOwnerType = propertyOwnerType;

			for (int i = 0; i < PathNodes.Count; i++)
			{
				if(!PathNodes[i].InitializeNodeDeclarationType(propertyOwnerType, ref currentOwnerType))
				{
					break;
				}
			}
		}

		/// <summary>
		/// Gets a value from the currently configured path using the path owner instance as the
		/// root container and the currently cached property.
		/// </summary>
		/// <param name="pathOwner">The root path owner.</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void ResolveWithInstance(Object pathOwner, out Object nodeOwner)
		{
			// Every node receives the current owner, the value the previous node resolved, as its
			// first argument and currentOwner by reference. If a node returns false, the method
			// returns with that node's nodeOwner and leaves LastGetResult unchanged. With no
			// nodes, nodeOwner and LastGetResult are the root itself.
			object currentOwner = pathOwner;

			for (int i = 0; i < PathNodes.Count; i++)
			{
				if (!PathNodes[i].ResolveWithInstance(currentOwner, ref currentOwner, out nodeOwner))
				{
					return;
				}
			}

			LastGetResult = currentOwner;
			nodeOwner = currentOwner;
		}
		#endregion
	}
	#endregion
}
