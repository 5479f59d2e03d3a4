/*
 * Keeps named config values as strings in two maps: typed vars registered under their full names,
 * and a cache of values set for names no var has claimed yet. Reads check registered vars first
 * and then the cache. Writes go straight to a registered var, or else into the cache, and Register
 * later hands a cached value to the var that claims its name. Typed getters parse the string form
 * with invariant culture and fall back to a caller default. ApplyToObject copies matching values
 * into an object's fields by reflection, and each map has its own reader-writer lock.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;

using Carbon.Core.Collections;

namespace Carbon.Core
{
    public class ConfigStore
    {
        /// <summary>
        /// Split characters for GetCategoryAndName, set in the static constructor. The only one is
        /// '.', the same character ConfigVarBase puts between category and name.
        /// </summary>
        private static readonly char[] kCategorySeparatorCharacters;

        /// <summary>
        /// Initial capacity of both maps; they still grow past it.
        /// </summary>
        public const int kDefaultCapacity = 256;

        private const string kTrueString = "true";

        private const string kFalseString = "false";

        /// <summary>
        /// Registered vars keyed by full name.
        /// </summary>
        private readonly Dictionary<string, IConfigVar> mConfigVars;

        private readonly ReaderWriterLockSlim mConfigVarsLock;

        /// <summary>
        /// Values set or loaded under names no registered var had yet; Register takes a matching
        /// entry out of here and into the var.
        /// </summary>
        private readonly Dictionary<string, string> mUnregisteredVarsCache;

        private readonly ReaderWriterLockSlim mUnregisteredVarsLock;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ConfigStore()
        {
            mConfigVars = new Dictionary<string, IConfigVar>(kDefaultCapacity);
            mConfigVarsLock = new ReaderWriterLockSlim();
            mUnregisteredVarsCache = new Dictionary<string, string>(kDefaultCapacity);
            mUnregisteredVarsLock = new ReaderWriterLockSlim();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ClearToDefaults()
        {
            // The read lock covers the walk over the map. Each var's reset fires its change event
            // while this lock is still held.
            mConfigVarsLock.EnterReadLock();
            try
            {
                foreach (var configVar in mConfigVars.Values)
                    configVar.ClearToDefault();
            }
            finally
            {
                mConfigVarsLock.ExitReadLock();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Register(IConfigVar configVar)
        {
            if (configVar == null)
                return;

            var fullName = configVar.GetFullName();

            mConfigVarsLock.EnterWriteLock();
            try
            {
                // The indexer is used rather than Add, so registering a second var under an
                // existing full name replaces the first one instead of throwing.
                mConfigVars[fullName] = configVar;
            }
            finally
            {
                mConfigVarsLock.ExitWriteLock();
            }

            // The var goes into the map before the cache is checked. TrySetValue rechecks for a
            // registered var while holding the cache lock, so a value set during registration
            // either lands in the var or waits in the cache for this step to pick up.
            mUnregisteredVarsLock.EnterWriteLock();
            try
            {
                if (mUnregisteredVarsCache.TryGetValue(fullName, out var cachedValue))
                {
                    // RegisterInitialValue parses the cached string into the var without raising
                    // its change event. The entry is then dropped, so the name now resolves only
                    // through the var.
                    configVar.RegisterInitialValue(cachedValue);
                    mUnregisteredVarsCache.Remove(fullName);
                }
            }
            finally
            {
                mUnregisteredVarsLock.ExitWriteLock();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryGetValue(string variableName, out string variableValueAsString)
        {
            if (string.IsNullOrEmpty(variableName))
            {
                variableValueAsString = null;
                return false;
            }

            mConfigVarsLock.EnterReadLock();
            try
            {
                if (mConfigVars.TryGetValue(variableName, out var configVar))
                {
                    // A registered var answers in its own string form; for example, a bool var
                    // holding true gives "True".
                    variableValueAsString = configVar.GetValueAsString();
                    return true;
                }
            }
            finally
            {
                mConfigVarsLock.ExitReadLock();
            }

            // The name isn't registered, so this falls back to the raw string cached by
            // TrySetValue. That string is null if null was set.
            mUnregisteredVarsLock.EnterReadLock();
            try
            {
                return mUnregisteredVarsCache.TryGetValue(variableName, out variableValueAsString);
            }
            finally
            {
                mUnregisteredVarsLock.ExitReadLock();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TrySetValue(string variableName, string newValue)
        {
            // Only a null or empty name fails. Every other call returns true, whether the value
            // reached a var or was cached.
            if (string.IsNullOrEmpty(variableName))
                return false;

            var configVar = GetVar(variableName);
            if (configVar != null)
            {
                // The var's SetValue parses the string and raises its change event, and it runs
                // with no store lock held.
                configVar.SetValue(newValue);
                return true;
            }

            mUnregisteredVarsLock.EnterWriteLock();
            try
            {
                // The lookup is repeated under the cache lock because Register may have added the
                // var since the first lookup. Without this, the value could be cached after the
                // var had already collected its cached value, and it would never reach the var.
                configVar = GetVar(variableName);
                if (configVar == null)
                    mUnregisteredVarsCache[variableName] = newValue;
            }
            finally
            {
                mUnregisteredVarsLock.ExitWriteLock();
            }

            // configVar is non-null here only when the recheck found a var, and the set happens
            // after the cache lock is released.
            configVar?.SetValue(newValue);
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetDescription(string variableName)
        {
            // Returns null for an unknown name or a cached-only one, since only registered vars
            // carry a description.
            return GetVar(variableName)?.GetDescription();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GetDebugVarInfo(Collection<ConfigVarDebugInfo> variables)
        {
            mConfigVarsLock.EnterReadLock();
            try
            {
                // Lists only registered vars, appending to the caller's collection without
                // clearing it.
                foreach (var configVar in mConfigVars.Values)
                    variables.Add(new ConfigVarDebugInfo(configVar));
            }
            finally
            {
                mConfigVarsLock.ExitReadLock();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IConfigVar GetVar(string varName)
        {
            if (string.IsNullOrEmpty(varName))
                return null;

            mConfigVarsLock.EnterReadLock();
            try
            {
                return mConfigVars.TryGetValue(varName, out var configVar) ? configVar : null;
            }
            finally
            {
                mConfigVarsLock.ExitReadLock();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetValue(string varName, string defaultValue = null)
        {
            // No parsing happens here, so an existing name whose stored value is null returns
            // null, not defaultValue.
            return TryGetValue(varName, out var value) ? value : defaultValue;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool GetBool(string varName, bool defaultValue = false)
        {
            if (!TryGetValue(varName, out var value))
                return defaultValue;

            // Only "true" and "false" count, in any case: "TRUE" gives true, while "1", "yes" or
            // an empty string fall through to defaultValue.
            if (string.Equals(value, kTrueString, StringComparison.OrdinalIgnoreCase))
                return true;
            if (string.Equals(value, kFalseString, StringComparison.OrdinalIgnoreCase))
                return false;

            return defaultValue;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetBool(string variableName, bool value)
        {
            // Stored as lowercase "true" or "false", the same words GetBool accepts.
            TrySetValue(variableName, value ? kTrueString : kFalseString);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetInt(string varName, int defaultValue = 0)
        {
            // NumberStyles.Integer with invariant culture allows surrounding whitespace and a
            // leading sign but no group separators. So " -7 " gives -7, while "1,000" or a number
            // past the int range gives defaultValue.
            if (TryGetValue(varName, out var value)
                && int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var result))
                return result;

            return defaultValue;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public float GetFloat(string varName, float defaultValue = 0.0f)
        {
            // NumberStyles.Float takes a decimal point and an exponent but no thousands separator,
            // and the decimal point is '.' in every locale. So "1.5" gives 1.5 and "1e3" gives
            // 1000, while "1,5" gives defaultValue.
            if (TryGetValue(varName, out var value)
                && float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var result))
                return result;

            return defaultValue;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public T GetEnum<T>(string option, T defaultValue = default(T))
            where T : struct, IComparable, IFormattable, IConvertible
        {
            // Case is ignored, so "high" matches a member named High. Enum.TryParse also accepts
            // numeric text such as "2", even when no member has that value.
            if (TryGetValue(option, out var value) && Enum.TryParse(value, true, out T result))
                return result;

            return defaultValue;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public object GetEnum(Type enumType, string option)
        {
            if (!TryGetValue(option, out var value))
                return null;

            try
            {
                // Matching ignores case. Text that names no member throws ArgumentException, which
                // becomes null below, so callers get null both for a missing name and for an
                // unparsable value.
                return Enum.Parse(enumType, value, true);
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool HasKey(string variableName)
        {
            // Also true for cached, unregistered names, which the command-line "no" prefix check
            // relies on.
            return TryGetValue(variableName, out _);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GetMatchingConfigVars(string prefix, Collection<IConfigVar> matchingVars)
        {
            mConfigVarsLock.EnterReadLock();
            try
            {
                foreach (var entry in mConfigVars)
                {
                    // The prefix test is ordinal and case-sensitive, and an empty prefix matches
                    // every var.
                    if (entry.Key.StartsWith(prefix, StringComparison.Ordinal))
                        matchingVars.Add(entry.Value);
                }
            }
            finally
            {
                mConfigVarsLock.ExitReadLock();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GetMatchingEntries(string prefix, Dictionary<string, string> matchingEntries)
        {
            // Cached entries are copied first and registered ones second, so when a name appears
            // in both, the registered var's current value is kept.
            GetUnregisteredMatchingEntries(prefix, matchingEntries);
            GetRegisteredMatchingEntries(prefix, matchingEntries);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ApplyToObject(object obj, string prefix, bool includeNonPublic = false, bool includeStatic = false)
        {
            if (obj == null)
                return;

            ApplyToObject(obj.GetType(), obj, prefix, includeNonPublic, true, includeStatic);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void GetUnregisteredMatchingEntries(string prefix, Dictionary<string, string> matchingEntries)
        {
            mUnregisteredVarsLock.EnterReadLock();
            try
            {
                foreach (var entry in mUnregisteredVarsCache)
                {
                    if (entry.Key.StartsWith(prefix, StringComparison.Ordinal))
                        matchingEntries[entry.Key] = entry.Value;
                }
            }
            finally
            {
                mUnregisteredVarsLock.ExitReadLock();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void GetRegisteredMatchingEntries(string prefix, Dictionary<string, string> matchingEntries)
        {
            mConfigVarsLock.EnterReadLock();
            try
            {
                foreach (var entry in mConfigVars)
                {
                    if (entry.Key.StartsWith(prefix, StringComparison.Ordinal))
                        matchingEntries[entry.Key] = entry.Value.GetValueAsString();
                }
            }
            finally
            {
                mConfigVarsLock.ExitReadLock();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ApplyToObject(
            Type objectType,
            object objectInstance,
            string prefix,
            bool includeNonPublic,
            bool includeInstance,
            bool includeStatic
        )
        {
            // Public is always included. If flags held neither Instance nor Static, GetFields
            // would return nothing, which is why the public overload always passes
            // includeInstance.
            var flags = BindingFlags.Public;
            if (includeNonPublic)
                flags |= BindingFlags.NonPublic;
            if (includeInstance)
                flags |= BindingFlags.Instance;
            if (includeStatic)
                flags |= BindingFlags.Static;

            foreach (var field in objectType.GetFields(flags))
            {
                // Readonly and const fields are skipped and keep their values.
                if (field.IsInitOnly || field.IsLiteral)
                    continue;

                // The key is the prefix joined directly to the field name: prefix "Render." and
                // field Width look up "Render.Width", but prefix "Render" would look up
                // "RenderWidth".
                if (!TryGetValue(prefix + field.Name, out var value))
                    continue;

                object converted;
                try
                {
                    // Enum fields parse member names ignoring case. Other types go through
                    // Convert.ChangeType with invariant culture, so "0.5" into a float field gives
                    // 0.5f.
                    converted = field.FieldType.IsEnum
                        ? Enum.Parse(field.FieldType, value, true)
                        : Convert.ChangeType(value, field.FieldType, CultureInfo.InvariantCulture);
                }
                catch (Exception exception) when (exception is FormatException
                                                  || exception is InvalidCastException
                                                  || exception is ArgumentException
                                                  || exception is OverflowException)
                {
                    // A value that fails to convert leaves the field unchanged, and the loop moves
                    // on to the next field.
                    continue;
                }

                // Static fields are set with a null target.
                field.SetValue(field.IsStatic ? null : objectInstance, converted);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void GetCategoryAndName(string fullName, out string category, out string name)
        {
            // Splits at the last separator, so "a.b.c" gives category "a.b" and name "c", and "a."
            // gives category "a" and an empty name.
            var separatorIndex = fullName.LastIndexOfAny(kCategorySeparatorCharacters);
            if (separatorIndex < 0)
            {
                // With no separator, "volume" gives an empty category and the whole string as the
                // name.
                category = string.Empty;
                name = fullName;
                return;
            }

            category = fullName.Substring(0, separatorIndex);
            name = fullName.Substring(separatorIndex + 1);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Clear()
        {
            // Each map is cleared under its own lock in turn, so a reader between the two steps
            // can still see cached values while no vars are registered.
            mConfigVarsLock.EnterWriteLock();
            try
            {
                mConfigVars.Clear();
            }
            finally
            {
                mConfigVarsLock.ExitWriteLock();
            }

            mUnregisteredVarsLock.EnterWriteLock();
            try
            {
                mUnregisteredVarsCache.Clear();
            }
            finally
            {
                mUnregisteredVarsLock.ExitWriteLock();
            }
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        static ConfigStore()
        {
            kCategorySeparatorCharacters = new[] { '.' };
        }
    }
}
