using System;

namespace ASMS2.BO
{
    /// <summary>A key and the value shown for it, e.g. an id and a name in a selector.</summary>
    public class KeyValue<TKey, TValue>
    {
        /// <summary>
        /// Key and Value are fixed at construction. For a null Value, Name gives an empty string.
        /// </summary>
        public KeyValue(TKey key, TValue value)
        {
            Key = key;
            Value = value;
        }

        public TKey Key { get; }

        public TValue Value { get; }

        /// <summary>The value's text: the column that look-up popups show.</summary>
        public string Name => Convert.ToString(Value);
    }
}
