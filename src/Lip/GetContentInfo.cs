using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using Lip;
using Newtonsoft.Json.Linq;

namespace Lip {
	public static class GetContentInfo {
		public class Response {
			public string State { get; set; }
			public List<ContentInfo> Contents { get; set; }
		}

		/// <summary>
		/// The catalogue needs no user, so the body is empty.
		/// </summary>
		public static IObservable<RestResponse<GetContentInfo.Response>> RequestAsync() {
			return RestClient.Post<GetContentInfo.Response>(
				new Uri(Const.ApiServerUri, "contents"),
				new Newtonsoft.Json.Linq.JObject(), false);
		}
	}
}
