/*
 * Sends a JSON body by HTTP POST through UniRx's ObservableWWW and turns the reply into a
 * RestResponse. Without network reachability no request is made, and the stream fails with
 * RestNoNetworkException.
 */
using System;
using System.Text;
using Unity.Linq;
using UnityEngine;
using UniRx;
using UnityEngine.Networking;

namespace Lip
{
    public class RestClient
    {
        public static IObservable<RestResponse<T>> Post<T>(Uri uri, Newtonsoft.Json.Linq.JObject param, bool ignoreError = false)
        {
            // The second Catch keeps a RestNoNetworkException as it is and turns any other failure
            // into a RestNetworkException with the same message. Exceptions from Parse arise after
            // both Catch stages and reach the subscriber unchanged.
            return post(uri, param)
                .Catch((RestNoNetworkException ex) =>
                {
                    throw ex;
                })
                .Catch((Exception ex)
                    =>
                {
                    throw ex as RestNoNetworkException ?? new RestNetworkException(ex.Message);
                })
                .Select(res => RestResponse<T>.Parse(res, uri.AbsolutePath, ignoreError));
        }

        static IObservable<string> post(Uri uri, Newtonsoft.Json.Linq.JObject param)
        {
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                Util.Log($"[Post] {uri.AbsoluteUri} -> RestNoNetworkException");
                return Observable.Throw<string>(new RestNoNetworkException("NotReachable"));
            }
            Util.Log($"[Post] {uri.AbsoluteUri}");
            // The JSON text is sent as UTF-8 bytes; the Do step only logs the reply's length in
            // characters.
            var body = Encoding.UTF8.GetBytes(param.ToString());
            return ObservableWWW.Post(uri.AbsoluteUri, body, new System.Collections.Generic.Dictionary<string, string>
            {
                {"Content-Type", "application/json" },
                {"User-Agent", "LIPANDROID"}
            }).Do(r => Util.Log($" -> {uri.AbsoluteUri}: {r.Length}"));
        }
    }
}
