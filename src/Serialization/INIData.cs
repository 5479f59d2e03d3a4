/*
 * Holds INI data as a dictionary from section name to INISection, implementing IDictionary by
 * forwarding every member to a private Dictionary. AddSection keys a section by its own
 * SectionName and replaces any section already stored under that name. Add throws on a duplicate
 * key, while the indexer setter replaces. Keys passed to Add or the indexer need not match the
 * section's SectionName, since only AddSection reads it. The explicit pair members go through the
 * inner dictionary's interface, so they behave as Dictionary's do.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Carbon.Core.Serialization
{
    public class INIData : IDictionary<string, INISection>
    {
        private Dictionary<string, INISection> mSections = new Dictionary<string, INISection>();
		
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddSection(INISection section)
        {
            // Last one wins: two sections with the same SectionName leave only the second one
            // stored.
            mSections[section.SectionName] = section;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public INISection CreateNewSection(string name)
        {
            var section = new INISection(name);
            AddSection(section);
            return section;
        }

        public ICollection<string> SectionNames
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return Keys; }
        }

        public ICollection<string> Keys
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // A live view of the names, so it reflects later adds and removes and must not be
                // enumerated while sections change.
                return mSections.Keys;
            }
        }

        public ICollection<INISection> Values
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return mSections.Values;
            }
        }

        public INISection this[string key]
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Throws KeyNotFoundException for an unknown name; use TryGetValue when a section
                // may be absent.
                return mSections[key];
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                mSections[key] = value;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Add(string key, INISection value)
        {
            // Throws ArgumentException if the name is already present, unlike AddSection and the
            // indexer setter.
            mSections.Add(key, value);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ContainsKey(string key)
        {
            return mSections.ContainsKey(key);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Remove(string key)
        {
            return mSections.Remove(key);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryGetValue(string key, out INISection value)
        {
            return mSections.TryGetValue(key, out value);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Clear()
        {
            mSections.Clear();
        }

        public int Count
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return mSections.Count;
            }
        }

        public bool IsReadOnly
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Dictionary reports false, so this collection is always writable.
                return ((IDictionary<string, INISection>) mSections).IsReadOnly;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void ICollection<KeyValuePair<string, INISection>>.Add(KeyValuePair<string, INISection> item)
        {
            ((IDictionary<string, INISection>) mSections).Add(item);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        bool ICollection<KeyValuePair<string, INISection>>.Remove(KeyValuePair<string, INISection> item)
        {
            // Removes only when both the name and the section match, with the section compared by
            // the default equality comparer.
            return ((IDictionary<string, INISection>) mSections).Remove(item);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        bool ICollection<KeyValuePair<string, INISection>>.Contains(KeyValuePair<string, INISection> item)
        {
            return ((IDictionary<string, INISection>) mSections).Contains(item);
        }

        /// <summary>
        /// Throws if the array is null, if arrayIndex is out of range, or if the space left after
        /// arrayIndex is smaller than Count.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void ICollection<KeyValuePair<string, INISection>>.CopyTo(KeyValuePair<string, INISection>[] array, int arrayIndex)
        {
            ((IDictionary<string, INISection>) mSections).CopyTo(array, arrayIndex);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerator<KeyValuePair<string, INISection>> GetEnumerator()
        {
            // Going through the interface returns the struct enumerator boxed; pairs come in the
            // inner dictionary's order.
            return ((IDictionary<string, INISection>) mSections).GetEnumerator();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IDictionary<string, INISection>) mSections).GetEnumerator();
        }
    }
}
