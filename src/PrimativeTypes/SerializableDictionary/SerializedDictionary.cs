/*
 * Dictionary from string to UnityEngine.Object that Unity can serialize: its pairs live in a
 * [SerializeField] list of SerializedPair, and the overrides route reading, replacing and
 * single-key setting through the base class's converter helpers typed to SerializedPair.
 * SerializedPair stores its value in a public field so Unity serializes it too.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;
namespace PrimativeTypes.SerializableDictionary
{
    [System.Serializable]
    public class SerializedDictionary : PrimativeTypes.SerializableDictionary.Internal.SerializedBaseDictionary<Object>
    {
        [SerializeField]
        private List<SerializedPair> values = new List<SerializedPair>();
        protected override List<PrimativeTypes.SerializableDictionary.Internal.SerializedBaseKeyValuePair<string, Object>> KeyValuePairs
        {
            get { return GetKeyValuePairsConverter<SerializedPair>(values); }
            set { SetKeyValuePairsConverter<SerializedPair>(values, value); }
        }
        protected override void SetKeyValuePair(string key, Object value)
        {
            SetKeyValuePairConverter<SerializedPair>(values, key, value);
        }
    }
    [System.Serializable]
    public class SerializedPair : PrimativeTypes.SerializableDictionary.Internal.SerializedNameValuePair<Object>
    {
        public Object value;
        /// <summary>
        /// Internal, so only code in this assembly can create pairs; the key goes to the base
        /// constructor.
        /// </summary>
        internal SerializedPair(string key, Object value) : base(key, value)
        {
        }
        public override Object Value
        {
            get { return value; }
            set { this.value = value; }
        }
    }
}
