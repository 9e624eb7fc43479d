/*
 * Blocking HTTP helper. Get and Post share Request, which uses no proxy, applies one timeout to
 * both the response and reading, and reads the whole body as UTF-8. Exceptions never escape: the
 * message goes into WebResult.Error, Success stays empty, and IsDone is set on every return.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace AlleMex {
	public class WebResult {
		public string Success = string.Empty;
		public string Error = string.Empty;
		public bool IsDone = false;

		public void Clear() {
			Success = string.Empty;
			Error = string.Empty;
			IsDone = false;
		}
	}

	public class WebMgr {
		public WebResult Get(string Url, int TimeoutMs) {
			return Request(Url, null, TimeoutMs, string.Empty);
		}

		public WebResult Post(string Url, string PostData, int TimeoutMs, string ContentType) {
			return Request(Url, PostData, TimeoutMs, ContentType);
		}

		private WebResult Request(string Url, string PostData, int TimeoutMs, string ContentType) {
			WebResult Result = new WebResult();

			try {
				HttpWebRequest Req = (HttpWebRequest)WebRequest.Create(Url);
				Req.Proxy = null;
				Req.Timeout = TimeoutMs;
				Req.ReadWriteTimeout = TimeoutMs;
				// A null body means GET, HttpWebRequest's default method; an empty string still
				// sends a POST.
				if(PostData != null) {
					byte[] Data = Encoding.UTF8.GetBytes(PostData);
					Req.Method = "POST";
					Req.ContentType = string.IsNullOrEmpty(ContentType) ? "application/x-www-form-urlencoded" : ContentType;
					Req.ContentLength = Data.Length;
					using(Stream ReqStream = Req.GetRequestStream()) {
						ReqStream.Write(Data, 0, Data.Length);
					}
				}
				using(WebResponse Res = Req.GetResponse())
				using(StreamReader Reader = new StreamReader(Res.GetResponseStream(), Encoding.UTF8)) {
					Result.Success = Reader.ReadToEnd();
				}
			}
			catch(Exception e) {
				Result.Error = e.Message;
			}
			Result.IsDone = true;
			return Result;
		}
	}
}
