using System;
using System.Web;

namespace LANDETRO.Common.Web.FECore
{
	/// <summary>
	/// Gives every page request of the front end its FEHost (Context.Items["FEHost"]), which the
	/// tree page (navigation.aspx), redirect.aspx and the context pages read. Registered in web.config
	/// (system.web/httpModules).
	/// </summary>
	public class FEModule : IHttpModule
	{
		public void Init(HttpApplication app)
		{
			app.PostAcquireRequestState += (sender, e) =>
			{
				HttpContext ctx = ((HttpApplication)sender).Context;
				if (ctx.Items["FEHost"] == null && ctx.Request.FilePath.EndsWith(".aspx", StringComparison.OrdinalIgnoreCase))
					new FEHost(ctx.Request.ApplicationPath, ctx.Request.FilePath, "").ParseRequest();
			};
		}

		public void Dispose()
		{
		}
	}
}
