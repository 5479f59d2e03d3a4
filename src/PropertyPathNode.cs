/*
 * Handles a named path segment. During setup it looks for a public property with the node name,
 * falling back to a public field wrapped by CreateFromField. It then passes that member's type on
 * to the next node. During a walk it reads the member from the owner and, when the member is
 * writable, writes the same value straight back.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;

using Carbon.Core.Extensions;

namespace Carbon.Core
{
	public class PropertyPathNode : ReflectionPathNode
	{
		private PropertyInfo mPropertyInfo;
        public System.Reflection.PropertyInfo PropertyInfo
        {
            get => mPropertyInfo;
            protected set => mPropertyInfo = value;
        }
        #region Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
		public override bool InitializeNodeDeclarationType(Type baseType, ref Type propertyType)
		{
			PropertyInfo propertyInfo = propertyType.GetProperty(NodeName);
			
			if (propertyInfo == null)
			{
				FieldInfo fieldInfo = propertyType.GetField(NodeName);
                if (fieldInfo == null)
                {
                    // Throws when neither a property nor a field with this name exists.
                    // InitializeTypeProperties does not catch this exception.
                    throw new WtfException();
                }

                propertyInfo = PropertyInfo.CreateFromField(fieldInfo);
            }

            PropertyInfo = propertyInfo;
            Type newType = propertyInfo.PropertyType;

            // When the extension reports the root type as a subclass of the member's type, the
            // root type is used instead. For example, a member declared as a base type passes on
            // the more derived root type.
            if (baseType.IsSubClassOf(newType))
            {
                newType = baseType;
            }

            propertyType = newType;
            return true;
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override bool ResolveWithInstance(object propertyOwner, ref object propertyInstance, out object nodeOwner)
		{
            // The member is read from propertyOwner, and nodeOwner reports that same owner, not
            // the value that was read.
            propertyInstance = PropertyInfo.GetValue(propertyOwner);
			nodeOwner = propertyOwner;

            // We have to cache the non-boxed values
            if (PropertyInfo.CanWrite)
            {
                PropertyInfo.SetValue(propertyOwner, propertyInstance);
            }
			return true;
		}
		#endregion
	}
}
