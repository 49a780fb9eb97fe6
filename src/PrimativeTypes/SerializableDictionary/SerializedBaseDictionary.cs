using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace PrimativeTypes.SerializableDictionary.Internal
{
    /// <summary>
    /// Base of the Unity-serializable dictionaries. A subclass stores its entries in a list of its
    /// own concrete pair type; the converters below map that list to and from the base pair view.
    /// </summary>
    [System.Serializable]
    public abstract class SerializedBaseDictionary<TValue>
    {
        protected abstract List<SerializedBaseKeyValuePair<string, TValue>> KeyValuePairs { get; set; }

        protected abstract void SetKeyValuePair(string key, TValue value);

        protected List<SerializedBaseKeyValuePair<string, TValue>> GetKeyValuePairsConverter<TPair>(List<TPair> values)
            where TPair : SerializedBaseKeyValuePair<string, TValue>
        {
            return values.ConvertAll(pair => (SerializedBaseKeyValuePair<string, TValue>)pair);
        }

        protected void SetKeyValuePairsConverter<TPair>(List<TPair> values, List<SerializedBaseKeyValuePair<string, TValue>> pairs)
            where TPair : SerializedBaseKeyValuePair<string, TValue>
        {
            values.Clear();
            foreach (var pair in pairs)
            {
                SetKeyValuePairConverter(values, pair.Key, pair.Value);
            }
        }

        /// <summary>
        /// Replaces the value of an existing key, or adds a new pair. Pair types have either a
        /// (key, value) constructor or none, so the pair is made by reflection.
        /// </summary>
        protected void SetKeyValuePairConverter<TPair>(List<TPair> values, string key, TValue value)
            where TPair : SerializedBaseKeyValuePair<string, TValue>
        {
            TPair pair = values.Find(p => p.Key == key);
            if (pair == null)
            {
                ConstructorInfo ctor = typeof(TPair).GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                    null, new[] { typeof(string), typeof(TValue) }, null);
                pair = ctor != null ? (TPair)ctor.Invoke(new object[] { key, value }) : (TPair)Activator.CreateInstance(typeof(TPair), true);
                pair.Key = key;
                values.Add(pair);
            }
            pair.Value = value;
        }
    }

    [System.Serializable]
    public abstract class SerializedBaseKeyValuePair<TKey, TValue>
    {
        [SerializeField]
        private TKey key;

        public TKey Key
        {
            get { return key; }
            set { key = value; }
        }

        public abstract TValue Value { get; set; }
    }

    [System.Serializable]
    public class SerializedNameValuePair<TValue> : SerializedBaseKeyValuePair<string, TValue>
    {
        [SerializeField]
        private TValue value;

        public SerializedNameValuePair()
        {
        }

        public SerializedNameValuePair(string key, TValue value)
        {
            Key = key;
            Value = value;
        }

        public override TValue Value
        {
            get { return value; }
            set { this.value = value; }
        }
    }
}
