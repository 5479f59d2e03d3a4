/*
 * Pairs a string with a hash code and a checksum computed once at construction, so equality can
 * reject most mismatches by comparing two integers before comparing text. Null is the default
 * value and holds a null string, while Empty wraps the empty string. Because null and "" differ as
 * strings, Null and Empty never compare equal.
 */
using System;
using System.Runtime.CompilerServices;

namespace Carbon.Core
{
    public struct Name : IEquatable<Name>
    {
        #region Construction

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Name(string str)
        {
            mStringVal  = str;
            mHashCode   = StringHelper.GetHashCode(0, str);
            // Both values are cached, and GetHashCode and GetChecksum return them without
            // recomputing.
            mChecksum   = str.GetChecksum();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static Name()
        {
            Null    = default(Name);
            Empty   = new Name(string.Empty);
        }

        #endregion

        #region Overrides

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override int GetHashCode()
        {
            return mHashCode;
        }

        public string Text
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mStringVal; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetChecksum()
        {
            return mChecksum;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            // Returns null for Name.Null.
            return mStringVal;
        }

        #endregion

        #region Operators

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool operator ==(Name a, Name b)
        {
            return a.Equals(b);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool operator !=(Name a, Name b)
        {
            return !a.Equals(b);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Equals(object other)
        {
            // Anything that is not a boxed Name, including null, is unequal.
            if (other is Name name) {
                return Equals(name);
            }
            return false;
        }

        #endregion

        #region IEquatable Implementation

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Equals(Name other)
        {
            // The integer comparisons short-circuit, so the strings are compared only when both
            // integers match.
            return other.mChecksum == mChecksum  &&
                   other.mHashCode == mHashCode  &&
                   other.mStringVal == mStringVal;
        }

        #endregion
        
        #region Globals

        public static readonly Name   Null;
        public static readonly Name   Empty;

        private readonly string     mStringVal;
        private readonly int        mHashCode;
        private readonly int        mChecksum;

        #endregion
    }
}
