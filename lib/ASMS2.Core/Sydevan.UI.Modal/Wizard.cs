using System;
using Sydevan.Data;

namespace Sydevan.UI.Modal
{
    /// <summary>
    /// One step of a wizard: it shows an entity, then either builds the next step from it
    /// (once the user has edited it and asks for the next one) or ends with a message.
    /// </summary>
    public abstract class Wizard
    {
        protected Wizard(object entity)
        {
            Entity = entity;
        }

        public object Entity { get; }

        public abstract bool HasNext { get; }

        public abstract bool CanFinish { get; }

        public abstract Wizard Next();

        public abstract UserMessage Finish();

        public static Wizard<T> CreateWizard<T>(T entity)
        {
            return new Wizard<T>(entity);
        }
    }

    public class Wizard<T> : Wizard
    {
        private Func<Wizard<T>, Wizard> mNext;
        private Func<Wizard<T>, UserMessage> mEnd;

        public Wizard(T entity) : base(entity)
        {
        }

        public new T Entity => (T)base.Entity;

        public override bool HasNext => mNext != null;

        public override bool CanFinish => mEnd != null;

        public Wizard<T> ContinueWith(Func<Wizard<T>, Wizard> next)
        {
            mNext = next;
            return this;
        }

        public Wizard<T> EndWith(Func<Wizard<T>, UserMessage> end)
        {
            mEnd = end;
            return this;
        }

        public Wizard<TNext> CreateNext<TNext>(TNext entity)
        {
            return new Wizard<TNext>(entity);
        }

        public override Wizard Next()
        {
            return mNext(this);
        }

        public override UserMessage Finish()
        {
            return mEnd(this);
        }
    }
}
