/*
 * Stores one INI section as string keys mapped to string values, plus a map of per-key comments
 * that is created only when the first comment is added. IDictionary is implemented by forwarding
 * to the value dictionary. Add and the indexer setter both go through SetValue, which overwrites,
 * so adding an existing key replaces its value instead of throwing. Comments are kept apart from
 * values: removing or clearing keys leaves their comments in place, and a comment may exist for a
 * key that has no value.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using Carbon.Core.Collections.Extensions;

namespace Carbon.Core.Serialization
{
    public class INISection : IDictionary<string, string>
    {
        public readonly string SectionName;
        private Dictionary<string, string> mNameToValues = new Dictionary<string, string>();
        private Dictionary<string, string> mNameToComments;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public INISection(string sectionName)
        {
            SectionName = sectionName;
        }
		
        [MethodImpl(MethodImplOptions.NoInlining)]
        public DictionaryExtensions.KeyIterator<string, string> GetKeys()
        {
            return DictionaryExtensions.Keys(mNameToValues);
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public DictionaryExtensions.ValueIterator<string, string> GetValues()
        {
            return DictionaryExtensions.Values(mNameToValues);
        }

        /// <summary>
        /// Creates the comment map on first use, then stores the comment or overwrites it. The key
        /// does not have to exist among the values.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddComment(string key, string comment)
        {
            (mNameToComments ?? ( mNameToComments = new Dictionary<string, string>() ))[key] = comment;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryGetComment(string key, out string comment)
        {
            // No comment was ever added, so no map exists yet; report a miss as
            // Dictionary.TryGetValue does, with null and false.
            if (mNameToComments == null)
            {
                comment = null;
                return false;
            }
            
            return mNameToComments.TryGetValue(key, out comment);
        }

        public ICollection<string> Keys
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // A live view of the value keys; keys that only have comments are not included.
                return mNameToValues.Keys;
            }
        }

        public ICollection<string> Values
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return mNameToValues.Values;
            }
        }

        public string this[string key]
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Throws KeyNotFoundException for a missing key.
                return mNameToValues[key];
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                SetValue(key, value);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Add(string key, string value)
        {
            // Unlike Dictionary.Add, a repeated key does not throw. For example, Add("w", "1")
            // then Add("w", "2") leaves one entry holding "2".
            SetValue(key, value);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Insert(string key, string value)
        {
            SetValue(key, value);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ContainsKey(string key)
        {
            return mNameToValues.ContainsKey(key);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Remove(string key)
        {
            // Removes only the value; a comment stored for the key remains, and TryGetComment
            // still finds it.
            return mNameToValues.Remove(key);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryGetValue(string key, out string value)
        {
            return mNameToValues.TryGetValue(key, out value);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Clear()
        {
            // Clears values only; the comment map keeps its entries.
            mNameToValues.Clear();
        }

        public int Count
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return mNameToValues.Count;
            }
        }

        public bool IsReadOnly
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Dictionary reports false, so the section is always writable.
                return ((IDictionary<string, string>) mNameToValues).IsReadOnly;
            }
        }
		
        /// <summary>
        /// Bypasses SetValue and goes straight to the inner dictionary, so this pair form throws on
        /// an existing key while Add(key, value) overwrites.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void ICollection<KeyValuePair<string, string>>.Add(KeyValuePair<string, string> item)
        {
            ((IDictionary<string, string>) mNameToValues).Add(item);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        bool ICollection<KeyValuePair<string, string>>.Remove(KeyValuePair<string, string> item)
        {
            // Removes only when both key and value match, with strings compared by ordinal
            // equality.
            return ((IDictionary<string, string>) mNameToValues).Remove(item);

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        bool ICollection<KeyValuePair<string, string>>.Contains(KeyValuePair<string, string> item)
        {
            return ((IDictionary<string, string>) mNameToValues).Contains(item);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void ICollection<KeyValuePair<string, string>>.CopyTo(KeyValuePair<string, string>[] array, int arrayIndex)
        {
            ((IDictionary<string, string>) mNameToValues).CopyTo(array, arrayIndex);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            // Going through the interface returns the struct enumerator boxed; only values are
            // enumerated, never comments.
            return ((IDictionary<string, string>) mNameToValues).GetEnumerator();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IDictionary<string, string>) mNameToValues).GetEnumerator();
        } 

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetValue(string key, string value)
        {
            // The one write path for Add and the indexer setter; the explicit pair Add does not
            // use it.
            mNameToValues[key] = value;
        }
    }
}
