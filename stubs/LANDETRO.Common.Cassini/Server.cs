// Stand-in for the Cassini web server library (LANDETRO.Common.Cassini.Server), which is not served.
// It really serves an ASP.NET application: an ASP.NET application domain is created for the
// physical folder under the virtual path, and an HttpListener on 127.0.0.1:<port> inside that
// domain hands every request to HttpRuntime.ProcessRequest (a folder's address: its default page). Its own assembly is copied into the
// site's bin folder so that ASP.NET can load it there.
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Web;
using System.Web.Configuration;
using System.Web.Hosting;

namespace LANDETRO.Common.Cassini
{
	public class Server
	{
		private readonly int port;
		private readonly string virtualPath;
		private readonly string physicalPath;
		private Host host;

		public Server(int port, string virtualPath, string physicalPath)
		{
			this.port = port;
			this.virtualPath = virtualPath;
			this.physicalPath = Path.GetFullPath(physicalPath);
		}

		public void Start()
		{
			if (!Directory.Exists(physicalPath))
				throw new DirectoryNotFoundException("Site folder not found: " + physicalPath);
			// ASP.NET loads the host type in the new domain from the site's bin folder (or the GAC)
			string source = typeof(Host).Assembly.Location;
			string target = Path.Combine(physicalPath, "bin", Path.GetFileName(source));
			if (source != target)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(target));
				File.Delete(target); // a link to the source (setup.sh links the site's bin to bin/): copied through, it would empty the source
				File.Copy(source, target, true);
			}
			host = (Host)ApplicationHost.CreateApplicationHost(typeof(Host), virtualPath, physicalPath);
			host.Start(port, virtualPath, physicalPath);
		}

		public void Stop()
		{
			if (host == null)
				return;
			AppDomain domain = host.Stop();
			host = null;
			AppDomain.Unload(domain);
		}
	}

	/// <summary>Lives in the ASP.NET application domain: the listener loop.</summary>
	internal class Host : MarshalByRefObject
	{
		private HttpListener listener;

		public override object InitializeLifetimeService() { return null; }

		public void Start(int port, string virtualPath, string physicalPath)
		{
			// Mono's ASP.NET reads the site's <hostingEnvironment> only for a site at "/" (at another path, the root's,
			// shadow copying on): a site whose web.config turns shadowCopyBinAssemblies off loads its bin/ where it lies.
			if (!((HostingEnvironmentSection)WebConfigurationManager.GetSection("system.web/hostingEnvironment", virtualPath)).ShadowCopyBinAssemblies)
				AppDomain.CurrentDomain.SetShadowCopyPath("");
			listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			new Thread(() => Loop(virtualPath, physicalPath)) { IsBackground = true }.Start();
		}

		public AppDomain Stop()
		{
			listener.Close();
			return AppDomain.CurrentDomain;
		}

		private void Loop(string virtualPath, string physicalPath)
		{
			while (listener.IsListening)
			{
				HttpListenerContext ctx;
				try { ctx = listener.GetContext(); }
				catch { return; }
				string path = ctx.Request.Url.AbsolutePath;
				string vdir = virtualPath.TrimEnd('/');
				if (path.StartsWith(vdir + "/", StringComparison.OrdinalIgnoreCase) || path.Equals(vdir, StringComparison.OrdinalIgnoreCase))
					// A thread of its own for each request: Mono's ASP.NET aborts the thread a request ran on (Response.End,
					// Redirect, Transfer, and its request timer executionTimeout after the request began), and on a pooled
					// thread such an abort reached later requests.
					new Thread(() => HttpRuntime.ProcessRequest(new Request(ctx, virtualPath, physicalPath))) { IsBackground = true }.Start();
				else
				{
					ctx.Response.StatusCode = 404;
					ctx.Response.Close();
				}
			}
		}
	}

	/// <summary>One HttpListener request seen as an ASP.NET worker request.</summary>
	internal class Request : SimpleWorkerRequest
	{
		private readonly HttpListenerContext ctx;
		private readonly string filePath, pathInfo, physicalPath;
		private readonly int vdirLength;
		private bool closed;

		public Request(HttpListenerContext ctx, string virtualPath, string physicalPath)
			: base(ctx.Request.Url.AbsolutePath.Substring(virtualPath.TrimEnd('/').Length).TrimStart('/'), ctx.Request.Url.Query.TrimStart('?'), TextWriter.Null)
		{
			this.ctx = ctx;
			this.physicalPath = physicalPath;
			// split "/vdir/page.aspx/extra" into the file path and the path info after an existing file
			string path = Uri.UnescapeDataString(ctx.Request.Url.AbsolutePath);
			filePath = path;
			pathInfo = "";
			string vdir = virtualPath.TrimEnd('/');
			vdirLength = vdir.Length;
			for (int i = path.IndexOf('/', Math.Min(vdir.Length + 1, path.Length)); i > 0; i = path.IndexOf('/', i + 1))
				if (File.Exists(Path.Combine(physicalPath, path.Substring(vdir.Length + 1, i - vdir.Length - 1))))
				{
					filePath = path.Substring(0, i);
					pathInfo = path.Substring(i);
					break;
				}
			// a folder's address ("/vdir/") serves the folder's default page, as Cassini does
			string folder = Path.Combine(physicalPath, path.Substring(Math.Min(vdir.Length + 1, path.Length)));
			if (path.EndsWith("/") && Directory.Exists(folder))
				foreach (string page in new[] { "default.aspx", "default.htm" })
					if (File.Exists(Path.Combine(folder, page)))
					{
						filePath = path + page;
						break;
					}
		}

		public override string GetUriPath() { return filePath + pathInfo; }
		public override string GetFilePath() { return filePath; }
		public override string GetPathInfo() { return pathInfo; }
		public override string GetFilePathTranslated() { return Path.Combine(physicalPath, filePath.Substring(vdirLength).TrimStart('/').Replace('/', Path.DirectorySeparatorChar)); }
		public override string GetRawUrl() { return ctx.Request.RawUrl; }
		public override string GetHttpVerbName() { return ctx.Request.HttpMethod; }
		public override string GetHttpVersion() { return "HTTP/" + ctx.Request.ProtocolVersion; }
		public override string GetRemoteAddress() { return ctx.Request.RemoteEndPoint.Address.ToString(); }
		public override int GetRemotePort() { return ctx.Request.RemoteEndPoint.Port; }
		public override string GetLocalAddress() { return ctx.Request.LocalEndPoint.Address.ToString(); }
		public override int GetLocalPort() { return ctx.Request.LocalEndPoint.Port; }
		// GATEWAY_INTERFACE reads CGI/1.1, as under IIS: for a server that gives none, Mono's HttpResponse frames an answer
		// flushed without a length in chunks itself, and HttpListener, which sends it, framed it once more.
		public override string GetServerVariable(string name) { return name == "GATEWAY_INTERFACE" ? "CGI/1.1" : base.GetServerVariable(name); }
		public override string GetKnownRequestHeader(int index) { return ctx.Request.Headers[GetKnownRequestHeaderName(index)]; }
		public override string GetUnknownRequestHeader(string name) { return ctx.Request.Headers[name]; }

		public override string[][] GetUnknownRequestHeaders()
		{
			var headers = new System.Collections.Generic.List<string[]>();
			foreach (string name in ctx.Request.Headers.AllKeys)
				if (GetKnownRequestHeaderIndex(name) < 0)
					headers.Add(new[] { name, ctx.Request.Headers[name] });
			return headers.ToArray();
		}

		public override byte[] GetPreloadedEntityBody() { return null; }
		public override bool IsEntireEntityBodyIsPreloaded() { return false; }
		public override int ReadEntityBody(byte[] buffer, int size) { return ReadEntityBody(buffer, 0, size); }
		public override int ReadEntityBody(byte[] buffer, int offset, int size) { return ctx.Request.InputStream.Read(buffer, offset, size); }

		public override void SendStatus(int statusCode, string statusDescription)
		{
			if (closed) return;
			ctx.Response.StatusCode = statusCode;
			ctx.Response.StatusDescription = statusDescription;
		}

		public override void SendKnownResponseHeader(int index, string value)
		{
			if (closed) return;
			if (index == HeaderContentLength)
				ctx.Response.ContentLength64 = long.Parse(value);
			else if (index != HeaderTransferEncoding && index != HeaderConnection && index != HeaderKeepAlive)
				ctx.Response.AppendHeader(GetKnownResponseHeaderName(index), Typed(GetKnownResponseHeaderName(index), value));
		}

		public override void SendUnknownResponseHeader(string name, string value) { if (!closed) ctx.Response.AppendHeader(name, Typed(name, value)); }

		// Mono's HttpResponse sends a page's text type without the charset of the text it writes, which .NET adds: a
		// browser then read the UTF-8 text as Windows-1252 (a copyright sign as two characters).
		static string Typed(string name, string value)
		{
			return string.Equals(name, "Content-Type", StringComparison.OrdinalIgnoreCase) && value.StartsWith("text/") && value.IndexOf("charset=") < 0
				? value + "; charset=" + HttpContext.Current.Response.Charset : value;
		}

		public override void SendResponseFromMemory(byte[] data, int length) { if (!closed) ctx.Response.OutputStream.Write(data, 0, length); }

		public override void SendResponseFromFile(string filename, long offset, long length)
		{
			if (closed) return;
			byte[] data = File.ReadAllBytes(filename);
			ctx.Response.OutputStream.Write(data, (int)offset, length < 0 ? data.Length - (int)offset : (int)length);
		}

		public override void FlushResponse(bool finalFlush) { if (!closed) ctx.Response.OutputStream.Flush(); }

		// A page that closes its response (Response.Close, after a download) ends it here; what ASP.NET sends after
		// that is dropped, and the response is closed once.
		public override void CloseConnection() { EndOfRequest(); }

		public override void EndOfRequest()
		{
			if (closed) return;
			closed = true;
			ctx.Response.Close();
		}
	}
}
