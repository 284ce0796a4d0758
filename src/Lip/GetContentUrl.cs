using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using Lip;
using Newtonsoft.Json.Linq;

namespace Lip {
	public static class GetContentUrl {
		/// <summary>
		/// JObject.FromObject writes the type as its number: 0 Download, 1 Streaming.
		/// </summary>
		public enum DownloadType {
			Download,
			Streaming,
		}

		public class Request {
			public string Identify { get; set; }
			public string ContentID { get; set; }
			public DownloadType Type { get; set; }
		}

		/// <summary>
		/// A download fetches Uri + "/" + each name of FileList; streaming reads under Uri. Cookie goes
		/// with every request.
		/// </summary>
		public class Response {
			public string State { get; set; }
			public string ContentsID { get; set; }
			public List<string> FileList { get; set; }
			public string Uri { get; set; }
			public string Cookie { get; set; }
		}

		public static IObservable<RestResponse<GetContentUrl.Response>> RequestAsync(string contentID, DownloadType type) {
			return RestClient.Post<GetContentUrl.Response>(
				new Uri(Const.ApiServerUri, "content/url"),
				Newtonsoft.Json.Linq.JObject.FromObject(new GetContentUrl.Request() {
					Identify = CredentialDataRepository.Identify,
					ContentID = contentID,
					Type = type,
				}), false);
		}
	}
}
