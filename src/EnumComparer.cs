/*
 * Compares and hashes enum values through delegates compiled from expression trees once per TEnum,
 * so Equals and GetHashCode call straight into generated code. The static constructor builds both
 * delegates before any instance method can run, and Default is the shared instance.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace Carbon.Core
{
    public sealed class EnumComparer<TEnum> : IEqualityComparer<TEnum> where TEnum : struct, IComparable
    {
        /// <summary>
        /// The only value of the EnumComparer class that you should ever need to use.
        /// </summary>
        public static readonly EnumComparer<TEnum> Default = new EnumComparer<TEnum>();

        private static readonly Func<TEnum, TEnum, bool> mEquals;
        private static readonly Func<TEnum, int> mGetHashCode;
 
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Equals(TEnum x, TEnum y)
        {
            return mEquals(x, y);
        }
 
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetHashCode(TEnum obj)
        {
            return mGetHashCode(obj);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Func<TEnum, TEnum, bool> CompileEquals()
        {
            Type sourceType = typeof(TEnum);
            ParameterExpression[] sourceExpressions = { Expression.Parameter(sourceType, "x"), Expression.Parameter(sourceType, "y") };
            Expression body = Expression.Equal(sourceExpressions[0], sourceExpressions[1]);

            // Compilation runs once per closed TEnum, inside the static constructor, so a failure
            // here surfaces as a TypeInitializationException on first use of the type.
            return Expression.Lambda<Func<TEnum, TEnum, bool>>(body, sourceExpressions).Compile();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Func<TEnum, int> CompileGetHashCode()
        {
            Type sourceType = typeof( TEnum );

            // psuedocode of what the 'summary' object looks like
            // var obj = (FooEnum)(object)enumVar;
            // return (int)obj;
            ParameterExpression parameterExpression;
            Expression casterRight = Expression.Parameter( sourceType, "x" );
            ParameterExpression[] sourceExpressions = { parameterExpression = casterRight as ParameterExpression };
            Expression target = parameterExpression;
            Type type = typeof(object);
            Expression casterObj = (type != target.Type) ? Expression.Convert(target, type) : target;
            // Converting from object to int is an unbox, which succeeds only when TEnum's
            // underlying type is int; otherwise the compiled delegate throws InvalidCastException
            // when called. For int-based enums the hash is the numeric value, so a member with
            // value 3 hashes to 3.
            var body = Expression.Convert(casterObj, typeof(int));
            return Expression.Lambda<Func<TEnum, int>>(body, sourceExpressions).Compile();
        }

        static EnumComparer()
        {
            EnumComparer<TEnum>.mEquals = CompileEquals();
            EnumComparer<TEnum>.mGetHashCode = CompileGetHashCode();
        }
    }
}
