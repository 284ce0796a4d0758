// Stand-in for UniRx: the operators hand on to System.Reactive; the Unity parts (main thread, coroutines, WWW) run on the stand-in engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using UnityEngine;
using Rx = System.Reactive.Linq.Observable;
using RxScheduler = System.Reactive.Concurrency.IScheduler;

namespace UniRx
{
    public struct Unit
    {
        public static readonly Unit Default = new Unit();
    }

    public interface IScheduler
    {
        IDisposable Schedule(Action action);
    }

    public static class Scheduler
    {
        sealed class Wrapped : IScheduler
        {
            internal readonly RxScheduler Inner;

            internal Wrapped(RxScheduler inner)
            {
                Inner = inner;
            }

            public IDisposable Schedule(Action action) => Inner.Schedule(action);
        }

        /// <summary>Runs work at the start of the engine's next frame.</summary>
        sealed class MainThreadScheduler : LocalScheduler
        {
            public override IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<RxScheduler, TState, IDisposable> action)
            {
                var cancel = new BooleanDisposable();
                Action run = () => Engine.Post(() =>
                {
                    if (!cancel.IsDisposed) action(this, state);
                });
                if (dueTime > TimeSpan.Zero) Task.Delay(dueTime).ContinueWith(_ => run());
                else run();
                return cancel;
            }
        }

        public static IScheduler MainThread { get; } = new Wrapped(new MainThreadScheduler());
        public static IScheduler ThreadPool { get; } = new Wrapped(ThreadPoolScheduler.Instance);

        internal static RxScheduler Of(IScheduler scheduler) => ((Wrapped)scheduler).Inner;
    }

    public static class Disposable
    {
        public static IDisposable Create(Action dispose) => System.Reactive.Disposables.Disposable.Create(dispose);
    }

    public static class Observable
    {
        public static IObservable<T> Return<T>(T value) => Rx.Return(value);

        public static IObservable<T> Throw<T>(Exception error) => Rx.Throw<T>(error);

        public static IObservable<T> Create<T>(Func<IObserver<T>, IDisposable> subscribe) => Rx.Create(subscribe);

        public static IObservable<IList<T>> Zip<T>(IEnumerable<IObservable<T>> sources) => Rx.Zip(sources);

        /// <summary>Runs the coroutine on the engine; emits one Unit when it ends.</summary>
        public static IObservable<Unit> FromCoroutine(Func<IEnumerator> coroutine)
        {
            return Rx.Create<Unit>(observer =>
            {
                var running = Engine.StartCoroutine(null, Run(coroutine(), observer));
                return Disposable.Create(running.Stop);
            });
        }

        static IEnumerator Run(IEnumerator routine, IObserver<Unit> observer)
        {
            yield return routine;
            observer.OnNext(Unit.Default);
            observer.OnCompleted();
        }

        public static IObservable<T> Catch<T, TException>(this IObservable<T> source, Func<TException, IObservable<T>> errorHandler)
            where TException : Exception => Rx.Catch(source, errorHandler);

        public static IObservable<TR> Select<T, TR>(this IObservable<T> source, Func<T, TR> selector) => Rx.Select(source, selector);

        public static IObservable<T> Do<T>(this IObservable<T> source, Action<T> onNext) => Rx.Do(source, onNext);

        public static IObservable<T> ObserveOn<T>(this IObservable<T> source, IScheduler scheduler) => Rx.ObserveOn(source, Scheduler.Of(scheduler));

        public static IObservable<T> ObserveOnMainThread<T>(this IObservable<T> source) => source.ObserveOn(Scheduler.MainThread);

        /// <summary>When the source completes, subscribes the selector's observable on its last value.</summary>
        public static IObservable<TR> ContinueWith<T, TR>(this IObservable<T> source, Func<T, IObservable<TR>> selector)
        {
            return Rx.Create<TR>(observer =>
            {
                var subscription = new SerialDisposable();
                var seen = false;
                var last = default(T);
                subscription.Disposable = source.Subscribe(x =>
                {
                    seen = true;
                    last = x;
                }, observer.OnError, () =>
                {
                    if (!seen)
                    {
                        observer.OnCompleted();
                        return;
                    }
                    IObservable<TR> next;
                    try
                    {
                        next = selector(last);
                    }
                    catch (Exception e)
                    {
                        observer.OnError(e);
                        return;
                    }
                    subscription.Disposable = next.Subscribe(observer);
                });
                return subscription;
            });
        }

        /// <summary>A coroutine step that waits until the source ends, then hands on its last value or its error.</summary>
        public static IEnumerator StartAsCoroutine<T>(this IObservable<T> source, Action<T> onResult = null, Action<Exception> onError = null)
        {
            var done = false;
            var seen = false;
            var last = default(T);
            Exception error = null;
            using (source.Subscribe(x =>
            {
                seen = true;
                last = x;
            }, e =>
            {
                error = e;
                done = true;
            }, () => done = true))
            {
                while (!done) yield return null;
            }
            if (error != null)
            {
                if (onError == null) throw error;
                onError(error);
            }
            else if (seen)
            {
                onResult?.Invoke(last);
            }
        }

        public static TaskAwaiter<T> GetAwaiter<T>(this IObservable<T> source)
        {
            return System.Reactive.Threading.Tasks.TaskObservableExtensions.ToTask(source).GetAwaiter();
        }
    }

    public static class ObservableExtensions
    {
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext) =>
            System.ObservableExtensions.Subscribe(source, onNext);

        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action onCompleted) =>
            System.ObservableExtensions.Subscribe(source, onNext, onCompleted);

        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError) =>
            System.ObservableExtensions.Subscribe(source, onNext, onError);

        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError, Action onCompleted) =>
            System.ObservableExtensions.Subscribe(source, onNext, onError, onCompleted);
    }

    /// <summary>Real HTTP (and file:// reads); an HTTP error status is an error; results reach observers on the main thread.</summary>
    public static class ObservableWWW
    {
        public static IObservable<string> Post(string url, byte[] postData, Dictionary<string, string> headers)
        {
            return Rx.FromAsync(async () =>
            {
                using (var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = new ByteArrayContent(postData) })
                {
                    foreach (var h in headers)
                    {
                        if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value)) request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                    using (var response = await Http.Client.SendAsync(request))
                    {
                        // An error status fails with HttpRequestException here, whereas UniRx's
                        // ObservableWWW fails with its own WWWErrorException.
                        response.EnsureSuccessStatusCode();
                        return await response.Content.ReadAsStringAsync();
                    }
                }
            }).ObserveOnMainThread();
        }

        public static IObservable<byte[]> GetAndGetBytes(string url, Dictionary<string, string> headers = null)
        {
            return Rx.FromAsync(() => Http.GetBytes(url, headers)).ObserveOnMainThread();
        }
    }
}
