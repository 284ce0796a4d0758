/*
 * Sends the sign-up confirmation. RequestAsync serialises the whole caller-built Request into a
 * JSON object and posts it to user/signup/confirm under Const.ApiServerUri. PasswordNumber must
 * carry the code that a SignupGenerateCode request sent for the same user name, and the observable
 * yields the reply read as a Response.
 */
using System;
using UnityEngine;
using UniRx;
using Lip;
using Newtonsoft.Json.Linq;

namespace Lip {
	public static class SignupRegister {
		/// <summary>
		/// PasswordNumber is the mailed code; Nicname keeps the server's spelling.
		/// </summary>
		public class Request {
			public string UserName { get; set; }
			public string Password { get; set; }
			public string PasswordNumber { get; set; }
			public string Nicname { get; set; }
		}

		public class Response {
			public string State { get; set; }
			public string Identify { get; set; }
		}

		public static IObservable<RestResponse<SignupRegister.Response>> RequestAsync(SignupRegister.Request param) {
			return RestClient.Post<SignupRegister.Response>(
				new Uri(Const.ApiServerUri, "user/signup/confirm"),
				Newtonsoft.Json.Linq.JObject.FromObject(param), false);
		}
	}
}
