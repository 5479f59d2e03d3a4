// ReflectionExtensions: the type and member queries that the property path nodes and dereference converters call,
// and the property view of a public field that lets a path node treat fields and properties alike.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Carbon.Core.Extensions
{
    public static class ReflectionExtensions
    {
        /// <summary> True for lists, arrays and collections, generic or not. </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsListOrCollection(this Type type)
        {
            if (typeof(IList).IsAssignableFrom(type) || typeof(ICollection).IsAssignableFrom(type))
                return true;

            foreach (var interfaceType in type.GetInterfaces())
            {
                if (interfaceType.IsGenericType && interfaceType.GetGenericTypeDefinition() == typeof(ICollection<>))
                    return true;
            }

            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(ICollection<>);
        }

        /// <summary> True when a value of the type can be used as the given interface (or base class). </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool ImplementsInterface(this Type type, Type interfaceType)
        {
            return interfaceType.IsAssignableFrom(type);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsSubClassOf(this Type type, Type baseType)
        {
            return type.IsSubclassOf(baseType);
        }

        /// <summary> A copy of the array, which the caller may fill as an argument list without touching the owner. </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Array CastToArray(this object value)
        {
            return (Array)((Array)value).Clone();
        }

        /// <summary> A PropertyInfo that reads and writes the given field. </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static PropertyInfo CreateFromField(this PropertyInfo propertyInfo, FieldInfo fieldInfo)
        {
            return new FieldPropertyInfo(fieldInfo);
        }

        private sealed class FieldPropertyInfo : PropertyInfo
        {
            private readonly FieldInfo mField;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public FieldPropertyInfo(FieldInfo field)
            {
                mField = field;
            }

            public override string Name => mField.Name;
            public override Type DeclaringType => mField.DeclaringType;
            public override Type ReflectedType => mField.ReflectedType;
            public override Type PropertyType => mField.FieldType;
            public override PropertyAttributes Attributes => PropertyAttributes.None;
            public override bool CanRead => true;
            public override bool CanWrite => !mField.IsInitOnly && !mField.IsLiteral;

            public override MethodInfo[] GetAccessors(bool nonPublic) => Array.Empty<MethodInfo>();
            public override MethodInfo GetGetMethod(bool nonPublic) => null;
            public override MethodInfo GetSetMethod(bool nonPublic) => null;
            public override ParameterInfo[] GetIndexParameters() => Array.Empty<ParameterInfo>();
            public override object[] GetCustomAttributes(bool inherit) => mField.GetCustomAttributes(inherit);
            public override object[] GetCustomAttributes(Type attributeType, bool inherit) => mField.GetCustomAttributes(attributeType, inherit);
            public override bool IsDefined(Type attributeType, bool inherit) => mField.IsDefined(attributeType, inherit);

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override object GetValue(object obj, BindingFlags invokeAttr, Binder binder, object[] index, CultureInfo culture)
            {
                return mField.GetValue(obj);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override void SetValue(object obj, object value, BindingFlags invokeAttr, Binder binder, object[] index, CultureInfo culture)
            {
                mField.SetValue(obj, value, invokeAttr, binder, culture);
            }
        }
    }
}
