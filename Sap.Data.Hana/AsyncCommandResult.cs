using System;
using System.Data;
using System.Threading;

namespace Sap.Data.Hana
{
    /// <summary>
    /// The IAsyncResult of a HanaCommand Begin call. The native driver calls back when the
    /// statement is done, and Complete then signals the waiters and calls the user's callback.
    /// The Begin calls send the parameter values inside ParmsDM, so InputParmCount and
    /// InputParmValues stay 0 and no separate value block is freed at the End call.
    /// </summary>
    internal sealed class AsyncCommandResult : IAsyncResult
    {
        private readonly AsyncCallback _callback;
        private readonly object _stateObject;
        private readonly AsyncCommandType _type;
        private readonly ManualResetEvent _waitHandle = new ManualResetEvent(false);
        private volatile bool _isCompleted;

        internal int ParmCount;
        internal IntPtr ParmsDM;
        internal CommandBehavior Behavior;
        internal int InputParmCount;
        internal IntPtr InputParmValues;

        internal AsyncCommandResult(AsyncCallback callback, object stateObject, AsyncCommandType type)
        {
            _callback = callback;
            _stateObject = stateObject;
            _type = type;
        }

        public object AsyncState
        {
            get { return _stateObject; }
        }

        public WaitHandle AsyncWaitHandle
        {
            get { return _waitHandle; }
        }

        public bool CompletedSynchronously
        {
            get { return false; }
        }

        public bool IsCompleted
        {
            get { return _isCompleted; }
        }

        internal void Complete()
        {
            _isCompleted = true;
            _waitHandle.Set();
            if (_callback != null)
            {
                _callback(this);
            }
        }

        /// <summary>
        /// Throws when the End call does not match the Begin call that made this result.
        /// </summary>
        internal void CheckCommandType(AsyncCommandType type)
        {
            if (type != _type)
            {
                Exception e = new InvalidOperationException(HanaRes.GetString(14975));
                HanaTrace.Exception(e);
                throw e;
            }
        }
    }
}
