using System;
using System.Collections.Generic;

namespace Fennelia.Utilities
{
    /// <summary>
    /// A result that arrives later: Wait runs its callback once Complete is called, or at once when
    /// it already was.
    /// </summary>
    public class Async<T>
    {
        private readonly List<Action<T>> _callbacks = new List<Action<T>>();
        private bool _isCompleted;
        private T _result;

        public static Async<T> MakePrecompleted(T result)
        {
            var async = new Async<T>();
            async.Complete(result);
            return async;
        }

        public void Complete(T result)
        {
            _result = result;
            _isCompleted = true;

            var callbacks = _callbacks.ToArray();
            _callbacks.Clear();
            foreach (var callback in callbacks)
            {
                callback(result);
            }
        }

        public void Wait(Action<T> callback)
        {
            if (_isCompleted)
            {
                callback(_result);
            }
            else
            {
                _callbacks.Add(callback);
            }
        }
    }

    /// <summary>
    /// An Async that carries no result.
    /// </summary>
    public class Async : Async<bool>
    {
        public void Complete()
        {
            Complete(true);
        }

        public void Wait(Action callback)
        {
            Wait(_ => callback());
        }
    }
}
