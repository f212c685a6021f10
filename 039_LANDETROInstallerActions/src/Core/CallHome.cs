/*
 * Sends one HTTP GET to an update service check page. The query string reports product code, check
 * type, language, a free-text value, evaluation state, key, install id and an optional lead id.
 * The constructor fills in defaults, including the base address and credentials, and callers may
 * override any property before Execute. Execute builds the URL, attaches Basic credentials and
 * proxy settings, and logs a failed response instead of throwing from it.
 */
using System;
using System.Runtime.InteropServices;
using System.Net;
using System.Text;
using MailEssentials.Logger;

namespace LANDETRO.Installer.Actions.Core
{
	public class CallHome
	{
		public CallHome(CallHomeType checkType, string value)
		{ 
			Type = checkType;
			Value = value;

			// The service root comes from the native constant store, and the check page path is
			// appended to it.
			Address = new Uri(GetCentralizedConstant("MEUPDATE_SRVS") + "/update/servicecheck.php");
			ProductCode = "ME2014R2";
			ProductKey = "None";
			RemainingEvaluationDays = 0;
			IsEvaluation = false;
			LanguageId = 1033;
			InstallId = Guid.Empty;
			
			Credentials = new NetworkCredential("UPDATE_USER_PLACEHOLDER", "UPDATE_PASSWORD_PLACEHOLDER");
			
			UseProxy = true;
			UseSystemProxy = true;
		}

		/// <summary>
		/// Reads a named constant from the native library as a BSTR. Both Address and the second
		/// credential URI in Execute depend on it.
		/// </summary>
		[DllImport("landetroCentralizedVarManager.dll")]
		[return: MarshalAs(UnmanagedType.BStr)]
		private static extern string GetCentralizedConstant([MarshalAs(UnmanagedType.BStr)]string bstrConstantName);

		private static readonly ILogger Log = LogManager.GetLogger("CallHome");

		#region Properties
		public Uri Address { get; set; }
		public int LanguageId { get; set; }
		public string ProductKey { get; set; }
		public Guid InstallId { get; set; }
		public bool IsEvaluation { get; set; }
		public int RemainingEvaluationDays { get; set; }
		public string Value { get; set; }
		public CallHomeType Type { get; set; }
		public CallHomeMode Mode { get; set; }
		public string ProductCode { get; set; }
		public NetworkCredential Credentials { get; set; }
		public bool UseProxy { get; set; }
		public bool UseSystemProxy { get; set; }
		public string ProxyAddress { get; set; }
		public int ProxyPort { get; set; }
		public Guid? LeadId { get; set; }
		public NetworkCredential ProxyCredentials { get; set; }
		#endregion

		#region Call home methods
		public void Execute()
		{
			HttpWebRequest httpRequest = null;
			
			var sb = new StringBuilder(255);
			
			sb.Append( Address ); // The URL
			
			//The product code and value should be URL encoded, but here is free-text filled by the app, so we make sure that the product code is free of spaces when we create it and we wont bother escaping the value here.
			sb.AppendFormat("?prodcode={0}&checktype={1}&langid={2}&value={3}&eval={4}&evaldays={5}&key={6}&installid={7}",
							ProductCode,
							(int)Type, 
							LanguageId,
							Value, //The value shouldn't contain & or ?
							(IsEvaluation ? 1 : 0),
							RemainingEvaluationDays,
							string.IsNullOrEmpty(ProductKey) ? "None" : ProductKey, //We need to send a value if not, IIS trims the ? and the content of the querystring.
							InstallId.ToString("D")
							);

			// A null or empty LeadId still adds the parameter with no value, so the URL always
			// ends with "ProductLeadId=" followed by either a GUID or nothing.
			if (LeadId != null && LeadId != Guid.Empty)
			{
				sb.AppendFormat("&ProductLeadId={0}", LeadId.Value.ToString("D"));
			}
			else
			{
				sb.AppendFormat("&ProductLeadId=");
			}

			Log.Info("CallHome URL: {0}", sb);
			
			httpRequest = (HttpWebRequest)WebRequest.Create(sb.ToString());

			// The Basic credentials are registered both for the full request URI and for the
			// server address read from MEUPDATE_SRV.
			if (Credentials != null)
			{
				var cache = new CredentialCache();
				cache.Add(httpRequest.RequestUri, "Basic", Credentials);
				cache.Add(new Uri(GetCentralizedConstant("MEUPDATE_SRV")), "Basic", Credentials);
				httpRequest.Credentials = cache;
				httpRequest.PreAuthenticate = true;
			}

			// With UseProxy false no proxy is set here, and the request keeps whatever proxy it
			// was created with.
			if(UseProxy)
			{
				if (UseSystemProxy)
				{
					httpRequest.Proxy = WebRequest.DefaultWebProxy;
				}
				else 
				{
					httpRequest.Proxy = new WebProxy(ProxyAddress, ProxyPort);
					if (ProxyCredentials != null)
					{
						httpRequest.Proxy.Credentials = ProxyCredentials;
					}
				}
			}
			
			httpRequest.Method = "GET";
			httpRequest.ContentType = "application/x-www-form-urlencoded";
			httpRequest.ServicePoint.Expect100Continue = false;

			//Wait for responce...
			try
			{
				// Most non-success statuses make GetResponse throw a WebException, which ends in
				// the catch. The status check only catches non-OK codes that do not throw.
				using (HttpWebResponse httpResponce = (HttpWebResponse)httpRequest.GetResponse())
				{
				if(httpResponce.StatusCode != HttpStatusCode.OK)
				{
					Log.Warn("Failed to submit call home [{0}]", httpResponce.StatusCode);
				}
				}
			}
			catch(Exception e)
			{ 
				Log.Error("Failed to get CallHome response, Exception: {0}", e);
			}
		}
		#endregion
	}
}
