// Replacement for the WinRT Windows.Foundation async types and the System.Runtime.WindowsRuntime extensions
// (AsAsyncAction, AsAsyncOperation, GetAwaiter), which do not exist outside Windows: each IAsyncAction or
// IAsyncOperation here wraps a System.Threading.Tasks.Task.
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);

    public delegate void AsyncOperationCompletedHandler<TResult>(IAsyncOperation<TResult> asyncInfo, AsyncStatus asyncStatus);

    public enum AsyncStatus
    {
        Started = 0,
        Completed = 1,
        Canceled = 2,
        Error = 3
    }

    public interface IAsyncInfo
    {
        Exception ErrorCode { get; }
        AsyncStatus Status { get; }
        void Cancel();
        void Close();
    }

    public interface IAsyncAction : IAsyncInfo
    {
    }

    public interface IAsyncOperation<TResult> : IAsyncInfo
    {
        AsyncOperationCompletedHandler<TResult> Completed { get; set; }
        TResult GetResults();
    }

    class TaskAsyncAction : IAsyncAction
    {
        bool _canceled;

        internal TaskAsyncAction(Task task)
        {
            Task = task;
        }

        internal Task Task { get; }

        public Exception ErrorCode => Task.Exception?.InnerException;

        public AsyncStatus Status =>
            _canceled || Task.IsCanceled ? AsyncStatus.Canceled :
            Task.IsFaulted ? AsyncStatus.Error :
            Task.IsCompleted ? AsyncStatus.Completed : AsyncStatus.Started;

        /// <summary>
        /// In this stub, Cancel only makes Status report Canceled; the task keeps running and its
        /// result or error still arrives, whereas WinRT asks the operation itself to stop.
        /// </summary>
        public void Cancel() => _canceled = true;

        public void Close()
        {
        }
    }

    sealed class TaskAsyncOperation<TResult> : TaskAsyncAction, IAsyncOperation<TResult>
    {
        AsyncOperationCompletedHandler<TResult> _completed;

        internal TaskAsyncOperation(Task<TResult> task) : base(task)
        {
        }

        public AsyncOperationCompletedHandler<TResult> Completed
        {
            get { return _completed; }
            set
            {
                _completed = value;
                Task.ContinueWith(t => value(this, Status));
            }
        }

        /// <summary>
        /// Task.Result blocks until the task ends and wraps a failure in AggregateException, while
        /// WinRT's GetResults does not wait and must be called after completion.
        /// </summary>
        public TResult GetResults() => ((Task<TResult>)Task).Result;
    }
}

namespace System
{
    public static class WindowsRuntimeSystemExtensions
    {
        public static IAsyncAction AsAsyncAction(this Task source) => new TaskAsyncAction(source);

        public static IAsyncOperation<TResult> AsAsyncOperation<TResult>(this Task<TResult> source) => new TaskAsyncOperation<TResult>(source);

        public static TaskAwaiter GetAwaiter(this IAsyncAction source) => ((TaskAsyncAction)source).Task.GetAwaiter();

        public static TaskAwaiter<TResult> GetAwaiter<TResult>(this IAsyncOperation<TResult> source) => ((Task<TResult>)((TaskAsyncAction)source).Task).GetAwaiter();
    }
}
