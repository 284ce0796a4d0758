using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using Lip;
using Newtonsoft.Json.Linq;

namespace Lip.RegisterSerial {
	public static class RegisterSerial {
		public class Request {
			public string Identify { get; set; }
			public string ContentID { get; set; }
			public string Serial { get; set; }
		}

		public class Result {
			public string State { get; set; }

			/// <summary>
			/// Throws what RestResponse throws for the same State, through its own check; a missing State
			/// passes there too.
			/// </summary>
			public void ThrowIfError() {
				var json = Newtonsoft.Json.JsonConvert.SerializeObject(this, new Newtonsoft.Json.JsonSerializerSettings {
					NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore,
				});
				RestResponse<Result>.Parse(json, "serial/register");
			}
		}

		/// <summary>
		/// The call itself answers OK; each serial's outcome is in Results.
		/// </summary>
		public class Response {
			public string State { get; set; }
			public List<Result> Results { get; set; }
		}

		public static IObservable<RestResponse<RegisterSerial.Response>> RequestAsync(string contentID, string serial) {
			return RestClient.Post<RegisterSerial.Response>(
				new Uri(Const.ApiServerUri, "serial/register"),
				Newtonsoft.Json.Linq.JObject.FromObject(new RegisterSerial.Request() {
					Identify = CredentialDataRepository.Identify,
					ContentID = contentID,
					Serial = serial,
				}), false);
		}
	}
}
