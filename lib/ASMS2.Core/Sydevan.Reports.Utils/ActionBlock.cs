using System;

namespace Sydevan.Reports.Utils
{
    /// <summary>Runs an action on each posted item, one at a time, off the caller's thread (a Dataflow ActionBlock).</summary>
    public class ActionBlock<T>
    {
        private readonly System.Threading.Tasks.Dataflow.ActionBlock<T> mBlock;

        public ActionBlock(Action<T> action)
        {
            mBlock = new System.Threading.Tasks.Dataflow.ActionBlock<T>(action);
        }

        public bool Post(T item)
        {
            return mBlock.Post(item);
        }
    }
}
