/*
 * Serialises the Request to a JSON object, posts it to the login path under Const.ApiServerUri,
 * and returns an observable that yields the reply read as a Response carrying State and Identify.
 */
using System;
using UnityEngine;
using UniRx;
using Lip;
using Newtonsoft.Json.Linq;

namespace Lip {
	public static class Login {
		public class Request {
			public string UserName { get; set; }
			public string Password { get; set; }
		}

		public class Response {
			public string State { get; set; }
			public string Identify { get; set; }
		}

		public static IObservable<RestResponse<Login.Response>> RequestAsync(Login.Request param) {
			return RestClient.Post<Login.Response>(
				new Uri(Const.ApiServerUri, "login"),
				Newtonsoft.Json.Linq.JObject.FromObject(param), false);
		}
	}
}
