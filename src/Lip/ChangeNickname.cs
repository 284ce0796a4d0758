/*
 * Posts the stored identify value and a new nickname to the user/change/nicname endpoint and
 * yields the server's State.
 */
using System;
using UnityEngine;
using UniRx;
using Lip;
using Newtonsoft.Json.Linq;

namespace Lip {
	public static class ChangeNickname {
		public class Request {
			public string Identify { get; set; }
			public string nicname { get; set; }
		}

		public class Response {
			public string State { get; set; }
		}

		/// <summary>
		/// The nickname is sent under the key nicname, since the property name becomes the JSON
		/// key.
		/// </summary>
		public static IObservable<RestResponse<Response>> RequestAsync(string nickname) {
			return RequestAsync(new Request() {
				Identify = CredentialDataRepository.Identify,
				nicname = nickname
			});
		}

		public static IObservable<RestResponse<ChangeNickname.Response>> RequestAsync(ChangeNickname.Request param) {
			return RestClient.Post<ChangeNickname.Response>(new Uri(Const.ApiServerUri, "user/change/nicname"),
				Newtonsoft.Json.Linq.JObject.FromObject(param), false);
		}
	}
}
