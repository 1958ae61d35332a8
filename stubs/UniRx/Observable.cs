// Stand-in for UniRx (namespace UniRx): Unit, FrameCountType, the Observable factories and operators that
// src/ calls, Subscribe, ObserveEveryValueChanged and AddTo. Written over System.IObservable<T> by hand
// (no System.Reactive, so `using System; using UniRx;` sees one Subscribe). Frame-driven sources tick on
// UnityEngine.Engine.onUpdate / onEndOfFrame; Timer and Interval count game time (Time.time).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UniRx
{
    public struct Unit { public static readonly Unit Default = new Unit(); }

    public enum FrameCountType { Update, FixedUpdate, EndOfFrame }

    // The per-frame pump: each tick runs once a frame until it answers false.
    static class Frames
    {
        static readonly List<Func<bool>> update = new List<Func<bool>>(), endOfFrame = new List<Func<bool>>();

        static int lastFrame;

        // Engine.reset() (tests) sets the frame count back: the ticks of before are dropped.
        static void checkReset()
        {
            if (Time.frameCount < lastFrame) { update.Clear(); endOfFrame.Clear(); }
            lastFrame = Time.frameCount;
        }

        internal static void every(FrameCountType type, Func<bool> tick)
        {
            checkReset();
            (type == FrameCountType.EndOfFrame ? endOfFrame : update).Add(tick);
            Engine.onUpdate -= runUpdate; Engine.onUpdate += runUpdate;   // re-hooked: Engine.reset() clears events
            Engine.onEndOfFrame -= runEnd; Engine.onEndOfFrame += runEnd;
        }

        static void runUpdate() => run(update);
        static void runEnd() => run(endOfFrame);

        static void run(List<Func<bool>> list)
        {
            checkReset();
            var now = list.ToArray();
            list.Clear();
            var keep = new List<Func<bool>>();
            foreach (var tick in now)
            {
                bool again;
                try { again = tick(); }
                catch (Exception e) { Engine.errors.Add(e); Debug.LogError(e.ToString()); again = false; }
                if (again) keep.Add(tick);
            }
            list.InsertRange(0, keep);
        }
    }

    sealed class AnonymousObservable<T> : IObservable<T>
    {
        readonly Func<IObserver<T>, IDisposable> subscribe;
        public AnonymousObservable(Func<IObserver<T>, IDisposable> subscribe) { this.subscribe = subscribe; }
        public IDisposable Subscribe(IObserver<T> observer) => subscribe(observer);
    }

    sealed class AnonymousObserver<T> : IObserver<T>
    {
        readonly Action<T> next; readonly Action<Exception> error; readonly Action completed;
        bool stopped;
        public AnonymousObserver(Action<T> next, Action<Exception> error, Action completed) { this.next = next; this.error = error; this.completed = completed; }
        public void OnNext(T value) { if (!stopped) next(value); }
        public void OnError(Exception e) { if (stopped) return; stopped = true; error(e); }
        public void OnCompleted() { if (stopped) return; stopped = true; completed(); }
    }

    sealed class ActionDisposable : IDisposable
    {
        Action action;
        public bool disposed;
        public ActionDisposable(Action action = null) { this.action = action; }
        public void Dispose() { if (disposed) return; disposed = true; action?.Invoke(); action = null; }
    }

    public static class Observable
    {
        static IObservable<T> create<T>(Func<IObserver<T>, IDisposable> subscribe) => new AnonymousObservable<T>(subscribe);

        public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate)
            => create<T>(o => source.Subscribe(new AnonymousObserver<T>(x => { if (predicate(x)) o.OnNext(x); }, o.OnError, o.OnCompleted)));

        public static IObservable<TR> Select<T, TR>(this IObservable<T> source, Func<T, TR> selector)
            => create<TR>(o => source.Subscribe(new AnonymousObserver<T>(x => o.OnNext(selector(x)), o.OnError, o.OnCompleted)));

        // Emits the latest value of every source once all of them have published.
        public static IObservable<IList<T>> CombineLatest<T>(params IObservable<T>[] sources) => create<IList<T>>(o =>
        {
            var values = new T[sources.Length];
            var has = new bool[sources.Length];
            int completed = 0;
            var subs = new List<IDisposable>();
            for (int i = 0; i < sources.Length; i++)
            {
                int k = i;
                subs.Add(sources[i].Subscribe(new AnonymousObserver<T>(x =>
                {
                    values[k] = x; has[k] = true;
                    if (Array.TrueForAll(has, h => h)) o.OnNext(new List<T>(values));
                }, o.OnError, () => { if (++completed == sources.Length) o.OnCompleted(); })));
            }
            return new ActionDisposable(() => subs.ForEach(s => s.Dispose()));
        });

        public static IObservable<long> TimerFrame(int dueTimeFrameCount, FrameCountType frameCountType = FrameCountType.Update) => create<long>(o =>
        {
            var d = new ActionDisposable();
            int at = Time.frameCount + Math.Max(dueTimeFrameCount, 0);
            Frames.every(frameCountType, () =>
            {
                if (d.disposed) return false;
                if (Time.frameCount < at) return true;
                o.OnNext(0); o.OnCompleted();
                return false;
            });
            return d;
        });

        public static IObservable<Unit> NextFrame(FrameCountType frameCountType = FrameCountType.Update)
            => TimerFrame(1, frameCountType).Select(_ => Unit.Default);

        public static IObservable<long> Timer(TimeSpan dueTime) => every(dueTime, TimeSpan.Zero);

        public static IObservable<long> Interval(TimeSpan period) => every(period, period);

        // First value after `due` of game time, then one each `period` (none when period is zero).
        static IObservable<long> every(TimeSpan due, TimeSpan period) => create<long>(o =>
        {
            var d = new ActionDisposable();
            double next = Time.time + due.TotalSeconds;
            long count = 0;
            Frames.every(FrameCountType.Update, () =>
            {
                if (d.disposed) return false;
                if (Time.time + 1e-4 < next) return true;
                o.OnNext(count++);
                if (period <= TimeSpan.Zero) { o.OnCompleted(); return false; }
                next += Math.Max(period.TotalSeconds, 1e-6);
                return true;
            });
            return d;
        });
    }

    public static class ObservableExtensions
    {
        /// <summary>
        /// An OnError that reaches a subscription made with only onNext is thrown as a new
        /// Exception holding the error as its inner exception, unlike UniRx, which rethrows the
        /// error itself.
        /// </summary>
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext)
            => source.Subscribe(new AnonymousObserver<T>(onNext, e => throw new Exception("UniRx: unhandled OnError", e), () => { }));
    }

    public static class ObserveExtensions
    {
        // Publishes the current value at once, then each frame that it differs; completes when the source is destroyed.
        public static IObservable<TProperty> ObserveEveryValueChanged<TSource, TProperty>(this TSource source, Func<TSource, TProperty> propertySelector,
            FrameCountType frameCountType = FrameCountType.Update, bool fastDestroyCheck = false) where TSource : class
            => new AnonymousObservable<TProperty>(o =>
            {
                var d = new ActionDisposable();
                var comparer = EqualityComparer<TProperty>.Default;
                TProperty last = default;
                bool first = true;
                bool tick()
                {
                    if (d.disposed) return false;
                    if (source == null || (source is UnityEngine.Object u && u == null)) { o.OnCompleted(); return false; }
                    var v = propertySelector(source);
                    if (first || !comparer.Equals(last, v)) { first = false; last = v; o.OnNext(v); }
                    return true;
                }
                if (tick()) Frames.every(frameCountType, tick);
                return d;
            });
    }

    public static class DisposableExtensions
    {
        /// <summary>
        /// Disposal waits for the first end-of-frame tick after the object is gone, unlike UniRx,
        /// which disposes from the object's own OnDestroy.
        /// </summary>
        public static T AddTo<T>(this T disposable, GameObject gameObject) where T : IDisposable
        {
            if (gameObject == null) { disposable.Dispose(); return disposable; }
            Frames.every(FrameCountType.EndOfFrame, () =>
            {
                if (gameObject != null) return true;
                disposable.Dispose();
                return false;
            });
            return disposable;
        }

        public static T AddTo<T>(this T disposable, Component gameObjectComponent) where T : IDisposable
        {
            if (gameObjectComponent == null) { disposable.Dispose(); return disposable; }
            return disposable.AddTo(gameObjectComponent.gameObject);
        }
    }
}
