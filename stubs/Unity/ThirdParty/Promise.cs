// Stand-in for RSG Promise: handlers run synchronously when the promise settles. A Catch handler runs on
// rejection and the promise it returns stays rejected; Done ignores a rejection it has no handler for.
using System;
using System.Collections.Generic;

namespace RSG
{
    public enum PromiseState { Pending, Rejected, Resolved }

    public interface IPromise
    {
        IPromise Then(Action onResolved);
        IPromise Catch(Action<Exception> onRejected);
        void Done(Action onResolved, Action<Exception> onRejected);
        void Done(Action onResolved);
        void Done();
    }

    public interface IPromise<T>
    {
        IPromise Then(Action<T> onResolved);
        IPromise<T> Catch(Action<Exception> onRejected);
        void Done(Action<T> onResolved, Action<Exception> onRejected);
        void Done(Action<T> onResolved);
        void Done();
    }

    /// <summary>Shared settle-and-notify logic of both promise kinds.</summary>
    public abstract class PromiseBase<T>
    {
        readonly List<Action<T>> m_resolved = new List<Action<T>>();
        readonly List<Action<Exception>> m_rejected = new List<Action<Exception>>();
        T m_value;
        Exception m_error;

        public PromiseState CurState { get; private set; }

        protected void Settle(T value)
        {
            // Settling twice throws InvalidOperationException in this stub, while RSG Promise
            // throws its own PromiseStateException.
            if (CurState != PromiseState.Pending) throw new InvalidOperationException("Promise is already " + CurState);
            m_value = value;
            CurState = PromiseState.Resolved;
            foreach (var h in m_resolved.ToArray()) h(value);
            Clear();
        }

        public void Reject(Exception ex)
        {
            if (CurState != PromiseState.Pending) throw new InvalidOperationException("Promise is already " + CurState);
            m_error = ex;
            CurState = PromiseState.Rejected;
            foreach (var h in m_rejected.ToArray()) h(ex);
            Clear();
        }

        void Clear() { m_resolved.Clear(); m_rejected.Clear(); }

        protected void Subscribe(Action<T> onResolved, Action<Exception> onRejected)
        {
            if (CurState == PromiseState.Resolved) { if (onResolved != null) onResolved(m_value); }
            else if (CurState == PromiseState.Rejected) { if (onRejected != null) onRejected(m_error); }
            else
            {
                if (onResolved != null) m_resolved.Add(onResolved);
                if (onRejected != null) m_rejected.Add(onRejected);
            }
        }
    }

    public class Promise : PromiseBase<bool>, IPromise
    {
        public void Resolve() { Settle(true); }

        public IPromise Then(Action onResolved)
        {
            var next = new Promise();
            // An exception from onResolved propagates out of Resolve, and the returned promise
            // stays pending, here and in the generic Then. RSG Promise instead catches it and
            // rejects the returned promise.
            Subscribe(v => { onResolved(); next.Resolve(); }, next.Reject);
            return next;
        }

        public IPromise Catch(Action<Exception> onRejected)
        {
            var next = new Promise();
            Subscribe(v => next.Resolve(), ex => { onRejected(ex); next.Reject(ex); });
            return next;
        }

        public void Done(Action onResolved, Action<Exception> onRejected) { Subscribe(v => onResolved(), onRejected); }
        public void Done(Action onResolved) { Subscribe(v => onResolved(), null); }
        public void Done() { }
    }

    public class Promise<T> : PromiseBase<T>, IPromise<T>
    {
        public void Resolve(T value) { Settle(value); }

        public IPromise Then(Action<T> onResolved)
        {
            var next = new Promise();
            Subscribe(v => { onResolved(v); next.Resolve(); }, next.Reject);
            return next;
        }

        public IPromise<T> Catch(Action<Exception> onRejected)
        {
            var next = new Promise<T>();
            Subscribe(next.Resolve, ex => { onRejected(ex); next.Reject(ex); });
            return next;
        }

        public void Done(Action<T> onResolved, Action<Exception> onRejected) { Subscribe(onResolved, onRejected); }
        public void Done(Action<T> onResolved) { Subscribe(onResolved, null); }
        public void Done() { }
    }
}
