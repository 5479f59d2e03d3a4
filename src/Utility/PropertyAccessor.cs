// PropertyAccessor: reads and writes one property through delegates bound to its accessor methods; PropertyInfoHelper
// builds and caches one per PropertyInfo.
using System;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Carbon.Core.Utility
{
    public sealed class PropertyAccessor<TProperty, TOwner> : IPropertyAccessor
    {
        private readonly PropertyInfo mPropertyInfo;
        private readonly Func<TOwner, TProperty> mGetter;
        private readonly Action<TOwner, TProperty> mSetter;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public PropertyAccessor(PropertyInfo propertyInfo)
        {
            mPropertyInfo = propertyInfo;

            // A delegate over an instance accessor takes its owner by value, so a struct owner goes through the
            // PropertyInfo instead, where a write reaches the boxed source.
            if (typeof(TOwner).IsValueType)
                return;

            var getMethod = propertyInfo.GetGetMethod(true);
            if (getMethod != null)
                mGetter = (Func<TOwner, TProperty>)Delegate.CreateDelegate(typeof(Func<TOwner, TProperty>), getMethod);

            var setMethod = propertyInfo.GetSetMethod(true);
            if (setMethod != null)
                mSetter = (Action<TOwner, TProperty>)Delegate.CreateDelegate(typeof(Action<TOwner, TProperty>), setMethod);
        }

        public PropertyInfo PropertyInfo
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return mPropertyInfo; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public object GetValue(object source)
        {
            return mGetter != null ? mGetter((TOwner)source) : mPropertyInfo.GetValue(source);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetValue(object source, object value)
        {
            if (mSetter != null)
                mSetter((TOwner)source, (TProperty)value);
            else
                mPropertyInfo.SetValue(source, value);
        }
    }
}
