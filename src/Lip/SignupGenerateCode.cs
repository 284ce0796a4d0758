using System;
using UnityEngine;
using UniRx;
using Lip;
using Newtonsoft.Json.Linq;

namespace Lip {
	public static class SignupGenerateCode {
		public class Request {
			public string UserName { get; set; }
		}

		public class Response {
			public string State { get; set; }
		}

		/// <summary>
		/// The server mails a confirmation code to the user name, a mail address.
		/// </summary>
		public static IObservable<RestResponse<SignupGenerateCode.Response>> RequestAsync(string userName) {
			return RestClient.Post<SignupGenerateCode.Response>(
				new Uri(Const.ApiServerUri, "user/signup/generate"),
				Newtonsoft.Json.Linq.JObject.FromObject(new SignupGenerateCode.Request() { UserName = userName }), false);
		}
	}
}
