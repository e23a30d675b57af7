using System;
using UniRx;
using UnityEngine;

namespace PuzzleBlock
{
    /// <summary>
    /// The game's web calls: UniRx's WWW observables plus retry and pacing helpers.
    /// </summary>
    public static class ObservableWWW
    {
        public static IObservable<string> Get(string url)
        {
            return UniRx.ObservableWWW.Get(url);
        }

        public static IObservable<Texture2D> GetTextures(string url)
        {
            return UniRx.ObservableWWW.GetWWW(url).Select(www => www.texture);
        }

        /// <summary>
        /// On an error, waits the interval and subscribes again, up to retryCount times (no limit
        /// when it is left out); the next error after that is passed on.
        /// </summary>
        public static IObservable<T> RetryInterval<T>(this IObservable<T> source, TimeSpan interval, int retryCount = -1)
        {
            return source.OnErrorRetry((Exception _) => { }, retryCount < 0 ? int.MaxValue : retryCount + 1, interval);
        }

        /// <summary>
        /// Each value also waits for the interval, counted from the subscription.
        /// </summary>
        public static IObservable<T> ZipInterval<T>(this IObservable<T> source, TimeSpan interval)
        {
            return source.Zip(Observable.Timer(interval), (value, _) => value);
        }
    }
}
