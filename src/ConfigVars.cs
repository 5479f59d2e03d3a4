/*
 * Holds one typed config value with its category, name, description and default. New values are
 * parsed from strings by a subclass's Parse, and a change event is raised whenever Value is
 * assigned. ConfigStore reaches these vars through IConfigVar, and ConfigVarDebugInfo copies a
 * var's strings into a plain struct for listing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace Carbon.Core
{
    public abstract class ConfigVarBase<T> : IConfigVar
    {
        private ConfigValueChangedDelegate mConfigValueChanged;

        protected readonly string mCategory;

        protected readonly string mName;
        protected readonly string mDescription;

        // Almost always we will need to access this full name, so we cache it here.
        protected readonly string mFullName;

        protected T mValue;
        public readonly T DefaultValue;

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected ConfigVarBase(string category, string name, T defaultValue, string description)
        {
            mCategory = category;
            mName = name;
            // Joined with '.', the character ConfigStore.GetCategoryAndName splits at. Splitting
            // gives back this category and name only when the name holds no '.': category "a" with
            // name "b.c" splits back to "a.b" and "c".
            mFullName = category + '.' + name;
            mDescription = description;
            DefaultValue = defaultValue;
            mValue = defaultValue;
        }

        protected abstract T Parse(string stringValue);
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetCategory()
        {
            return mCategory;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetName()
        {
            return mName;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetFullName()
        {
            return mFullName;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetDescription()
        {
            return mDescription;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RegisterInitialValue(string initialValue)
        {
            // Sets the field directly and skips the Value setter, so no change event fires.
            // ConfigStore.Register uses this to hand over a value cached before registration.
            mValue = Parse(initialValue);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void SetValue(string valueAsString)
        {
            // Goes through the virtual Value setter, so the change event fires or an override's
            // setter applies.
            Value = Parse(valueAsString);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual string GetValueAsString()
        {
            // Invariant culture keeps the text parseable in any locale: 0.5f gives "0.5", and a
            // bool true gives "True", which ConfigStore.GetBool accepts because it ignores case.
            return Convert.ToString(mValue, CultureInfo.InvariantCulture);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual string GetDefaultValueAsString()
        {
            return Convert.ToString(DefaultValue, CultureInfo.InvariantCulture);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsValueDefault()
        {
            // Compares through EqualityComparer<T>.Default, so T's own equality decides what
            // counts as default.
            return EqualityComparer<T>.Default.Equals(mValue, DefaultValue);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ClearToDefault()
        {
            // Uses the setter, so a reset raises the change event like any other assignment.
            Value = DefaultValue;
        }

        public event ConfigValueChangedDelegate ConfigValueChangedEvent
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add { mConfigValueChanged += value; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            remove { mConfigValueChanged -= value; }
        }

        public virtual T Value
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mValue; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // The event fires on every assignment, even when the new value equals the old one.
                mValue = value;
                OnValueChanged();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void OnValueChanged()
        {
            mConfigValueChanged?.Invoke();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static implicit operator T(ConfigVarBase<T> variable)
        {
            return variable.Value;
        }
    }

    public struct ConfigVarDebugInfo
    {
        public string Category;

        public string Name;

        public string FullName;

        public string Description;

        public string Value;

        private const string kEmptyDescription = "No description available.";

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ConfigVarDebugInfo(
            string category,
            string name,
            string fullName,
            string description,
            string value
        )
        {
            Category = category;
            Name = name;
            FullName = fullName;
            // A null or empty description is replaced, so listings always show some text.
            Description = string.IsNullOrEmpty(description) ? kEmptyDescription : description;
            Value = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ConfigVarDebugInfo(IConfigVar variable)
            : this(
                variable.GetCategory(),
                variable.GetName(),
                variable.GetFullName(),
                variable.GetDescription(),
                variable.GetValueAsString())
        { }
    }
}
