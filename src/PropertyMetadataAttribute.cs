/*
 * An attribute carrying an editability flag plus display name, category and description text for a
 * member. It declares no AttributeUsage, so it can be applied to any target, once per target. Its
 * values come from the constructor and every setter is private, so code that reads the attribute
 * through reflection sees exactly what was passed.
 */
using System;
using System.Runtime.CompilerServices;

namespace Carbon.Core
{
    public class PropertyMetadataAttribute : Attribute
    {
        #region Properties

        public bool    Editable    { [MethodImpl(MethodImplOptions.NoInlining)] get { return mEditable; } [MethodImpl(MethodImplOptions.NoInlining)] private set { mEditable = value; } }
        public string  DisplayName { [MethodImpl(MethodImplOptions.NoInlining)] get { return mDisplayName; } [MethodImpl(MethodImplOptions.NoInlining)] private set { mDisplayName = value; } }
        public string  Category    { [MethodImpl(MethodImplOptions.NoInlining)] get { return mCategory; } [MethodImpl(MethodImplOptions.NoInlining)] private set { mCategory = value; } }
        public string  Description { [MethodImpl(MethodImplOptions.NoInlining)] get { return mDescription; } [MethodImpl(MethodImplOptions.NoInlining)] private set { mDescription = value; } }
        public bool    HideNested  { [MethodImpl(MethodImplOptions.NoInlining)] get { return mHideNested; } [MethodImpl(MethodImplOptions.NoInlining)] private set { mHideNested = value; } }

        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        public PropertyMetadataAttribute(bool editable, string displayName, string category, string description)
        {
            // Strings are stored as given, and null is kept as null.
            mEditable = editable;
            mDisplayName = displayName;
            mCategory = category;
            mDescription = description;
        }

        private   bool      mEditable;
        private   string    mDisplayName;
        private   string    mCategory;
        private   string    mDescription;
        private   bool      mHideNested;
    }
}
