/*
 * Posts an identify value, a password and a PasswordNumber to the user/change/email/confirm
 * endpoint and yields the server's State. The caller builds the whole request, including the
 * identify value.
 */
using System;
using UnityEngine;
using UniRx;
using Lip;
using Newtonsoft.Json.Linq;

namespace Lip {
	public static class ChangeMailRegister {
		public class Request {
			public string Identify { get; set; }
			public string Password { get; set; }
			public string PasswordNumber { get; set; }
		}

		public class Response {
			public string State { get; set; }
		}

		public static IObservable<RestResponse<ChangeMailRegister.Response>> RequestAsync(ChangeMailRegister.Request param) {
			return RestClient.Post<ChangeMailRegister.Response>(
				new Uri(Const.ApiServerUri, "user/change/email/confirm"),
				Newtonsoft.Json.Linq.JObject.FromObject(param), false);
		}
	}
}
