// A small working replacement of UniTask (Cysharp.Threading.Tasks), not the library itself:
// only the members the game's scripts call. It runs over Task, and every await resumes on the
// stand-in engine's main thread, inside its frame loop.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace Cysharp.Threading.Tasks
{
    /// <summary>
    /// Wraps Task in UniTask structs through AsyncTaskMethodBuilder; Delay and Yield register a
    /// completion source in Engine.Timers with a due time, or in Engine.EndOfFrame for
    /// WaitForEndOfFrame, and return its task, which a cancelable token cancels through a
    /// registration.
    /// </summary>
    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder))]
    public readonly struct UniTask
    {
        internal readonly Task task;
        internal UniTask(Task task) { this.task = task; }

        internal Task AsTask() => task ?? Task.CompletedTask;
        /// <summary>
        /// The awaiter is a Task's, so a UniTask here may be awaited more than once, while a real
        /// UniTask may be awaited only once.
        /// </summary>
        public TaskAwaiter GetAwaiter() => AsTask().GetAwaiter();

        public static UniTask CompletedTask => default;

        private static Task Frame(List<TaskCompletionSource<bool>> list, double due, CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested) return Task.FromCanceled(cancellationToken);
            var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            if (list != null) list.Add(tcs);
            else Engine.Timers.Add((due, tcs));
            if (cancellationToken.CanBeCanceled) cancellationToken.Register(() => tcs.TrySetCanceled(cancellationToken));
            return tcs.Task;
        }

        /// <summary>Waits real time, checked once a frame; throws OperationCanceledException when cancelled.</summary>
        public static UniTask Delay(int millisecondsDelay, CancellationToken cancellationToken = default) =>
            new UniTask(Frame(null, Engine.Now + millisecondsDelay / 1000.0, cancellationToken));

        /// <summary>Resumes in the next frame.</summary>
        public static UniTask Yield(CancellationToken cancellationToken = default) =>
            new UniTask(Frame(null, Engine.Now + 1e-9, cancellationToken));

        /// <summary>Resumes after the current frame's updates.</summary>
        public static UniTask WaitForEndOfFrame() => new UniTask(Frame(Engine.EndOfFrame, 0, default));

        public static UniTask WhenAll(params UniTask[] tasks) => WhenAll((IEnumerable<UniTask>)tasks);
        public static UniTask WhenAll(IEnumerable<UniTask> tasks) => new UniTask(Task.WhenAll(tasks.Select(t => t.AsTask())));
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder<>))]
    public readonly struct UniTask<T>
    {
        internal readonly Task<T> task;
        internal UniTask(Task<T> task) { this.task = task; }
        public TaskAwaiter<T> GetAwaiter() => task.GetAwaiter();
    }

    public static class UniTaskExtensions
    {
        /// <summary>Runs on without being awaited; an exception is logged, a cancellation is not.</summary>
        public static void Forget(this UniTask task) => Log(task.AsTask());
        public static void Forget<T>(this UniTask<T> task) => Log(task.task);

        private static void Log(Task task) => task.ContinueWith(t => Debug.LogException(t.Exception.InnerException),
            CancellationToken.None, TaskContinuationOptions.OnlyOnFaulted | TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);

        /// <summary>
        /// The request has finished when SendWebRequest returns, so this resumes at once; a failed
        /// request throws UnityWebRequestException, as UniTask's awaiter does.
        /// </summary>
        public static TaskAwaiter<UnityWebRequest> GetAwaiter(this UnityWebRequestAsyncOperation operation) =>
            (operation.webRequest.result == UnityWebRequest.Result.Success
                ? Task.FromResult(operation.webRequest)
                : Task.FromException<UnityWebRequest>(new UnityWebRequestException(operation.webRequest))).GetAwaiter();
    }

    public class UnityWebRequestException : Exception
    {
        public UnityWebRequestException(UnityWebRequest request) : base(request.error) { }
    }

    public struct AsyncUniTaskMethodBuilder
    {
        private AsyncTaskMethodBuilder builder;
        public static AsyncUniTaskMethodBuilder Create() => new AsyncUniTaskMethodBuilder { builder = AsyncTaskMethodBuilder.Create() };
        public UniTask Task => new UniTask(builder.Task);
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => builder.Start(ref stateMachine);
        public void SetStateMachine(IAsyncStateMachine stateMachine) => builder.SetStateMachine(stateMachine);
        public void SetResult() => builder.SetResult();
        public void SetException(Exception exception) => builder.SetException(exception);
        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine => builder.AwaitOnCompleted(ref awaiter, ref stateMachine);
        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine => builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
    }

    public struct AsyncUniTaskMethodBuilder<T>
    {
        private AsyncTaskMethodBuilder<T> builder;
        public static AsyncUniTaskMethodBuilder<T> Create() => new AsyncUniTaskMethodBuilder<T> { builder = AsyncTaskMethodBuilder<T>.Create() };
        public UniTask<T> Task => new UniTask<T>(builder.Task);
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => builder.Start(ref stateMachine);
        public void SetStateMachine(IAsyncStateMachine stateMachine) => builder.SetStateMachine(stateMachine);
        public void SetResult(T result) => builder.SetResult(result);
        public void SetException(Exception exception) => builder.SetException(exception);
        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine => builder.AwaitOnCompleted(ref awaiter, ref stateMachine);
        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine => builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
    }
}
