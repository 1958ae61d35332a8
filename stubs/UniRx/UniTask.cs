// Stand-in for UniRx.Async (UniTask): an awaitable struct over a small promise, with async method builders,
// Forget and ToObservable. Single-threaded: a pending task completes inside an engine frame (DelayFrame/Yield
// tick on UnityEngine.Engine.onUpdate) and its continuations run right there.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using UniRx;
using UnityEngine;

namespace UniRx.Async
{
    sealed class Promise<T>
    {
        public bool done;
        T result;
        ExceptionDispatchInfo error;
        List<Action> continuations;

        public Exception exception => error?.SourceException;

        public void complete(T value, Exception e = null)
        {
            if (done) return;
            done = true; result = value;
            error = e == null ? null : ExceptionDispatchInfo.Capture(e);
            var list = continuations; continuations = null;
            if (list == null) return;
            foreach (var c in list)
            {
                try { c(); } catch (Exception ex) { Engine.errors.Add(ex); Debug.LogError(ex.ToString()); }
            }
        }

        public void onCompleted(Action c) { if (done) c(); else (continuations ??= new List<Action>()).Add(c); }
        public T get() { error?.Throw(); return result; }
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder))]
    public readonly struct UniTask
    {
        internal readonly Promise<Unit> promise;   // null: completed
        internal UniTask(Promise<Unit> promise) { this.promise = promise; }

        public bool IsCompleted => promise == null || promise.done;
        public Awaiter GetAwaiter() => new Awaiter(promise);

        public static UniTask CompletedTask => default;
        public static UniTask<T> FromResult<T>(T value) => new UniTask<T>(value);
        public static UniTask Yield() => DelayFrame(1);

        public static UniTask DelayFrame(int delayFrameCount)
        {
            var p = new Promise<Unit>();
            int at = Time.frameCount + delayFrameCount;
            Frames.every(FrameCountType.Update, () => { if (Time.frameCount < at) return true; p.complete(Unit.Default); return false; });
            return new UniTask(p);
        }

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            readonly Promise<Unit> promise;
            internal Awaiter(Promise<Unit> promise) { this.promise = promise; }
            public bool IsCompleted => promise == null || promise.done;
            public void GetResult() => promise?.get();
            public void OnCompleted(Action continuation) { if (promise == null) continuation(); else promise.onCompleted(continuation); }
            public void UnsafeOnCompleted(Action continuation) => OnCompleted(continuation);
        }
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder<>))]
    public readonly struct UniTask<T>
    {
        internal readonly Promise<T> promise;   // null: completed with `value`
        readonly T value;
        internal UniTask(Promise<T> promise) { this.promise = promise; value = default; }
        public UniTask(T value) { promise = null; this.value = value; }

        public bool IsCompleted => promise == null || promise.done;
        public Awaiter GetAwaiter() => new Awaiter(this);

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            readonly UniTask<T> task;
            internal Awaiter(UniTask<T> task) { this.task = task; }
            public bool IsCompleted => task.IsCompleted;
            public T GetResult() => task.promise == null ? task.value : task.promise.get();
            public void OnCompleted(Action continuation) { if (task.promise == null) continuation(); else task.promise.onCompleted(continuation); }
            public void UnsafeOnCompleted(Action continuation) => OnCompleted(continuation);
        }
    }

    public struct AsyncUniTaskMethodBuilder
    {
        Promise<Unit> promise;
        public static AsyncUniTaskMethodBuilder Create() => default;
        public UniTask Task => new UniTask(promise ??= new Promise<Unit>());
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();
        public void SetStateMachine(IAsyncStateMachine stateMachine) { }
        public void SetResult() => (promise ??= new Promise<Unit>()).complete(Unit.Default);
        /// <summary>
        /// An OperationCanceledException is stored as a plain failure, since this stub has no
        /// canceled state, whereas UniTask marks such a task as canceled.
        /// </summary>
        public void SetException(Exception exception) => (promise ??= new Promise<Unit>()).complete(Unit.Default, exception);
        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            promise ??= new Promise<Unit>();
            awaiter.OnCompleted(((IAsyncStateMachine)stateMachine).MoveNext);
        }
        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine => AwaitOnCompleted(ref awaiter, ref stateMachine);
    }

    public struct AsyncUniTaskMethodBuilder<T>
    {
        Promise<T> promise;
        public static AsyncUniTaskMethodBuilder<T> Create() => default;
        public UniTask<T> Task => new UniTask<T>(promise ??= new Promise<T>());
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();
        public void SetStateMachine(IAsyncStateMachine stateMachine) { }
        public void SetResult(T result) => (promise ??= new Promise<T>()).complete(result);
        public void SetException(Exception exception) => (promise ??= new Promise<T>()).complete(default, exception);
        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            promise ??= new Promise<T>();
            awaiter.OnCompleted(((IAsyncStateMachine)stateMachine).MoveNext);
        }
        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine => AwaitOnCompleted(ref awaiter, ref stateMachine);
    }

    public static class UniTaskExtensions
    {
        // Runs the task without awaiting it; a failure is logged.
        public static void Forget(this UniTask task)
        {
            var p = task.promise;
            // Here a canceled task's OperationCanceledException is logged and recorded like any
            // other failure, whereas UniTask by default does not report it.
            p?.onCompleted(() => { if (p.exception != null) { Engine.errors.Add(p.exception); Debug.LogError(p.exception.ToString()); } });
        }
    }
}

namespace UniRx
{
    using UniRx.Async;

    public static class UniTaskObservableExtensions
    {
        public static IObservable<Unit> ToObservable(this UniTask task) => new AnonymousObservable<Unit>(o =>
        {
            var d = new ActionDisposable();
            var awaiter = task.GetAwaiter();
            void finish()
            {
                if (d.disposed) return;
                try { awaiter.GetResult(); }
                catch (Exception e) { o.OnError(e); return; }
                o.OnNext(Unit.Default); o.OnCompleted();
            }
            awaiter.OnCompleted(finish);
            return d;
        });
    }
}
