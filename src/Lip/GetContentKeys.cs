/*
 * Posts the stored Identify and the device ID to "content/keys" under the API server and returns
 * the observable response whose Keys the caller stores.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using Lip;
using Newtonsoft.Json.Linq;

namespace Lip.GetContentKeys {
	public static class GetContentKeys {
		public class Request {
			public string Identify { get; set; }
			public string DeviceID { get; set; }
		}

		/// <summary>
		/// The keys of every content this user may play on this device.
		/// </summary>
		public class Response {
			public string State { get; set; }
			public List<AutoLogin.ContentKey> Keys { get; set; }
		}

		public static IObservable<RestResponse<GetContentKeys.Response>> RequestAsync() {
			// Both IDs are read when RequestAsync is called, not when the result is subscribed.
			return RestClient.Post<GetContentKeys.Response>(
				new Uri(Const.ApiServerUri, "content/keys"),
				Newtonsoft.Json.Linq.JObject.FromObject(new GetContentKeys.Request() {
					Identify = CredentialDataRepository.Identify,
					DeviceID = DeviceInfoService.DeviceID,
				}), false);
		}
	}
}
