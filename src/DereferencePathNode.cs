/*
 * Handles a bracketed path segment. During type setup, it asks each converter factory in order for
 * a converter matching the current declaration type. It keeps the first converter whose
 * GenerateDeclarationTypeFromPath completes without throwing, and passes that converter's element
 * type on as the next node's declaration type. During an instance walk, it forwards the owner and
 * the node name to that converter and passes the element on.
 */
using Carbon.Core.Extensions;
using System;
using System.Runtime.CompilerServices;

namespace Carbon.Core
{
    public class DereferencePathNode : ReflectionPathNode
    {
        private static object[] sWorkingPathDereferenceArray = new object[1];

        internal SELRENEXPropertyPath.GetConverterDelegate[] mConverters;

        private DereferenceConverter mActiveConverter;
        public DereferenceConverter ActiveConverter
        {
            get => mActiveConverter;
            private set => mActiveConverter = value;
        }

        #region Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool InitializeNodeDeclarationType(Type baseType, ref Type declarationType)
        {
            for (int i = 0; i < mConverters.Length; ++i)
            {
                // A null result means this factory does not handle the type, so the next factory
                // is asked.
                DereferenceConverter converter = mConverters[i](declarationType);

                // This converter is not applicable to the dereference type (ie, int type on a string dereference)
                if (converter == null)
                {
                    continue;
                }

                // A converter that throws is logged and skipped. If none succeeds, ActiveConverter
                // keeps its earlier value, which is null on first use, and the method still
                // returns true.
                try
                {
                    declarationType = converter.GenerateDeclarationTypeFromPath(declarationType, NodeName);
                    ActiveConverter = converter;
                    break;
                }
                catch
                {
                    Carbon.Core.Utility.Logger.LogError($"{GetType().ToString()}.InitializeNodeDeclarationType() - {declarationType} {declarationType.GetType().ToString()}");
                    // This converter is an invalid type (not the requested dereference type)
                    continue;
                }
            }

            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool ResolveWithInstance(object propertyOwner, ref object propertyInstance, out object nodeOwner)
        {
            // The static one-slot array carries the owner to the converter and is reused on every
            // call.
            sWorkingPathDereferenceArray[0] = propertyOwner;

            // Evaluate the whole dereference to get the inner-most type
            if (propertyOwner.GetType() == typeof(object[]))
            {
                // When the owner is exactly object[], the array from CastToArray gets NodeName in
                // its last slot and is used as the argument list instead.
                Array ownerArray = propertyOwner.CastToArray();
                ownerArray.SetValue(NodeName, ownerArray.Length - 1);
                object[] filteredArray = (object[])ownerArray;

                ActiveConverter.ResolveWithInstance(propertyInstance, filteredArray, out propertyInstance);
            }
            else
            {
                ActiveConverter.ResolveWithInstance(propertyInstance, sWorkingPathDereferenceArray, out propertyInstance);
            }

            nodeOwner = propertyOwner;

            // Always returns true, so the path walk never stops at a dereference node.
            return true;
        }
        #endregion
    }
}
