using System;

namespace ASMS2.BO.Generic
{
    /// <summary>An indexer whose value for a key is computed by a callback on its owner.</summary>
    public class CallbackIndexer<TOwner, TKey, TValue>
    {
        private readonly TOwner mOwner;
        private readonly Func<TOwner, TKey, TValue> mGetValue;

        public CallbackIndexer(TOwner owner, Func<TOwner, TKey, TValue> getValue)
        {
            mOwner = owner;
            mGetValue = getValue;
        }

        public TValue this[TKey key] => mGetValue(mOwner, key);
    }
}
