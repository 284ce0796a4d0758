/*
 * Posts the stored identify value with an old and a new password to the user/change/password
 * endpoint and yields the server's State.
 */
using System;
using UnityEngine;
using UniRx;
using Lip;
using Newtonsoft.Json.Linq;

namespace Lip {
	public static class ChangePassword {
		public class Request {
			public string Identify { get; set; }
			public string oldpassword { get; set; }
			public string newpassword { get; set; }
		}

		public class Response {
			public string State { get; set; }
		}

		/// <summary>
		/// The two passwords go out under the lowercase keys oldpassword and newpassword, as named
		/// on the request.
		/// </summary>
		public static IObservable<RestResponse<ChangePassword.Response>> RequestAsync(string oldPassword, string newPassword) {
			return RequestAsync(new ChangePassword.Request() {
				Identify = CredentialDataRepository.Identify,
				oldpassword = oldPassword,
				newpassword = newPassword
			});
		}

		public static IObservable<RestResponse<ChangePassword.Response>> RequestAsync(ChangePassword.Request param) {
			return RestClient.Post<ChangePassword.Response>(new Uri(Const.ApiServerUri, "user/change/password"),
				Newtonsoft.Json.Linq.JObject.FromObject(param), false);
		}
	}
}
