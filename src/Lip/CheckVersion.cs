/*
 * Posts an app version string to the version endpoint and yields a State and a Url. It is the only
 * call in these files that passes true as RestClient.Post's last argument.
 */
using System;
using UnityEngine;
using UniRx;
using Lip;
using Newtonsoft.Json.Linq;

namespace Lip {
	public static class CheckVersion {
		public class Request {
			public string Version { get; set; }
		}

		public class Response {
			public string State { get; set; }
			public string Url { get; set; }
		}

		public static IObservable<RestResponse<CheckVersion.Response>> RequestAsync(CheckVersion.Request param) {
			return RestClient.Post<CheckVersion.Response>(new Uri(Const.ApiServerUri, "version"),
				Newtonsoft.Json.Linq.JObject.FromObject(param), true);
		}
	}
}
