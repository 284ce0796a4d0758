/*
 * Sends the stored identify value and the device id to the API's autologin endpoint and yields the
 * parsed Response as an observable. The parameterless overload builds the request from the
 * credential and device services, and the other overload posts any request given to it.
 */
using System;
using UnityEngine;
using UniRx;
using Lip;
using Newtonsoft.Json.Linq;

namespace Lip {
	public static class AutoLogin {
		public class Request {
			public string Identify { get; set; }
			public string DeviceID { get; set; }
		}

		public class ContentKey {
			public string ContentID { get; set; }
			public string key { get; set; }
		}

		public class Response
		{
			public string State { get; set; }
			public long? CustomerID { get; set; }
			public string Nicname { get; set; }
			public string Identify { get; set; }
		}

		public static IObservable<RestResponse<AutoLogin.Response>> RequestAsync() {
			return RequestAsync(new AutoLogin.Request() {
				Identify = CredentialDataRepository.Identify,
				DeviceID = DeviceInfoService.DeviceID,
			});
		}

		/// <summary>
		/// JObject.FromObject turns the request's property names into the JSON keys, so their
		/// spelling and case are what the server receives.
		/// </summary>
		public static IObservable<RestResponse<AutoLogin.Response>> RequestAsync(AutoLogin.Request param) {
			return RestClient.Post<AutoLogin.Response>(
				new Uri(Const.ApiServerUri, "autologin"),
				Newtonsoft.Json.Linq.JObject.FromObject(param), false);
		}
	}
}
