/*
 * Defines the contract for one step of a property path: a name plus two phases.
 * InitializeNodeDeclarationType runs during type setup and receives the root type and the running
 * declaration type by reference. ResolveWithInstance runs during an instance walk. Returning false
 * from either stops the loop in SELRENEXPropertyPath at that node.
 */
using System;
using System.Runtime.CompilerServices;

namespace Carbon.Core
{
    public abstract class ReflectionPathNode
    {
        public enum PathNodeType
        {
            /// <summary>
            /// Node is a simple property as denoted by ".{PropertyName}"
            /// </summary>
            PropertyNode,

            /// <summary>
            /// Node is a dereference operation as denoted by ".{PropertyName}[index]"
            /// </summary>
            DereferenceNode
        }


        /// <summary>
        /// Stays "root" until the path parser assigns the segment text. The setter is internal, so
        /// only this assembly can rename nodes.
        /// </summary>
        private string mNodeName = "root";
        /// <summary>
        /// Name of the node, without any path separators.
        /// </summary>
        public string NodeName
        {
            get => mNodeName;
            internal set => mNodeName = value;
        }

        #region Implementation

        /// <summary>
        /// Initialize the property or dereference the property is handling from the property type, also taking into account the base type.
        /// 
        /// The base type is for use with casting (ie, object casting)
        /// </summary>
        public abstract bool InitializeNodeDeclarationType(Type baseType, ref Type propertyType);

        /// <summary>
        /// Reads this node's value from propertyOwner into propertyInstance and reports the owner
        /// through nodeOwner. Returning false ends the walk early.
        /// </summary>
        public abstract bool ResolveWithInstance(object propertyOwner, ref object propertyInstance, out object nodeOwner);

        #endregion
    }
}
