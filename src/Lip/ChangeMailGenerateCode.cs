/*
 * Posts the stored identify value and a new mail address to the user/change/email/generate
 * endpoint and yields a State plus an isPassword flag. The string overload fills in the identify
 * value from the credential repository.
 */
using System;
using UnityEngine;
using UniRx;
using Lip;
using Newtonsoft.Json.Linq;

namespace Lip {
	public static class ChangeMailGenerateCode {
		public class Request {
			public string Identify { get; set; }
			public string mailaddress { get; set; }
		}

		public class Response {
			public string State { get; set; }
			public bool isPassword { get; set; }
		}

		/// <summary>
		/// userName is sent as the mailaddress field.
		/// </summary>
		public static IObservable<RestResponse<ChangeMailGenerateCode.Response>> RequestAsync(string userName) {
			return RequestAsync(new ChangeMailGenerateCode.Request() {
				Identify = CredentialDataRepository.Identify,
				mailaddress = userName
			});
		}

		public static IObservable<RestResponse<ChangeMailGenerateCode.Response>> RequestAsync(ChangeMailGenerateCode.Request param) {
			return RestClient.Post<ChangeMailGenerateCode.Response>(
				new Uri(Const.ApiServerUri, "user/change/email/generate"),
				Newtonsoft.Json.Linq.JObject.FromObject(param), false);
		}
	}
}
