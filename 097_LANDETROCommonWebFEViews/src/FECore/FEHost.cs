using System;
using System.Collections.Specialized;
using System.IO;
using System.Web;
using System.Xml;
using System.Xml.XPath;

namespace LANDETRO.Common.Web.FECore
{
	/// <summary>
	/// The front end's view of one request: the node of the navigation tree (settings/feconfig-FE.xml)
	/// that the requested page belongs to, and the parameters the tree gives that node.
	/// Tree: &lt;Tree&gt; with &lt;Param Name Value/&gt; and nested &lt;Node Name Page [Path] [User]&gt;.
	/// Page is the page of the node (with its query), in the folder that the Path attributes of the node
	/// and its ancestors make (relative to the application); Name is the text shown ("$key": a string id);
	/// User marks a node that a user added (e.g. a search folder). A parameter is the nearest Param of
	/// the node, its ancestors or the tree. Parsing a request puts the host in Context.Items["FEHost"].
	/// </summary>
	public class FEHost
	{
		public const string DefaultTreeFile = "~/settings/feconfig-FE.xml";
		static readonly object fileLock = new object();

		readonly string appPath;
		readonly string path;
		readonly string treeFile;
		XmlDocument tree;
		XmlElement node;
		string originalPath;

		/// <param name="appPath">virtual path of the application</param>
		/// <param name="path">virtual path of the page that serves the request (GetNewPath)</param>
		/// <param name="treeFile">navigation tree file; empty: DefaultTreeFile</param>
		public FEHost(string appPath, string path, string treeFile)
		{
			this.appPath = (appPath ?? "/").TrimEnd('/') + "/";
			this.path = path;
			this.treeFile = string.IsNullOrEmpty(treeFile) ? DefaultTreeFile : treeFile;
		}

		/// <summary>Reads the tree, finds the node of the requested page and registers the host in
		/// the request. False when the request is not in the application or the tree cannot be read.</summary>
		public bool ParseRequest()
		{
			HttpContext ctx = HttpContext.Current;
			originalPath = ctx.Request.Path.Substring(0, ctx.Request.Path.Length - ctx.Request.PathInfo.Length);
			if (!(originalPath + "/").StartsWith(appPath, StringComparison.OrdinalIgnoreCase))
				return false;
			try
			{
				tree = Load(MapPath(treeFile));
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("FEHost: cannot read the navigation tree " + treeFile + ": " + ex.Message, "FEHost");
				return false;
			}
			node = FindNode(originalPath, ctx.Request.QueryString);
			ctx.Items["FEHost"] = this;
			return true;
		}

		/// <summary>The page that serves the request.</summary>
		public string GetNewPath()
		{
			return path;
		}

		/// <summary>The path the browser asked for (without query).</summary>
		public string GetOriginalPath()
		{
			return originalPath;
		}

		public IXPathNavigable GetTree()
		{
			return tree;
		}

		/// <summary>The tree node of the requested page, or null.</summary>
		public XmlNode GetNode()
		{
			return node;
		}

		/// <summary>The nearest parameter of that name for the requested page, or null.</summary>
		public string GetParameter(string name)
		{
			XmlNode scope = (XmlNode)node ?? (tree == null ? null : tree.DocumentElement);
			for (; scope is XmlElement; scope = scope.ParentNode)
			{
				foreach (XmlNode child in scope.ChildNodes)
				{
					XmlElement param = child as XmlElement;
					if (param != null && param.Name == "Param" && param.GetAttribute("Name") == name)
						return param.GetAttribute("Value");
				}
			}
			return null;
		}

		/// <summary>Removes the user-added nodes of the page (of that user; "" any user) and saves the tree.</summary>
		public void RemoveUserNode(string page, string user = "")
		{
			lock (fileLock)
			{
				string file = MapPath(treeFile);
				XmlDocument doc = Load(file);
				bool removed = false;
				foreach (XmlElement n in doc.SelectNodes("//Node[@User]"))
				{
					if (string.Equals(n.GetAttribute("Page"), page, StringComparison.OrdinalIgnoreCase) &&
						(string.IsNullOrEmpty(user) || string.Equals(n.GetAttribute("User"), user, StringComparison.OrdinalIgnoreCase)))
					{
						n.ParentNode.RemoveChild(n);
						removed = true;
					}
				}
				if (removed)
					doc.Save(file);
				tree = doc;
				if (node != null && !string.IsNullOrEmpty(originalPath))
					node = FindNode(originalPath, HttpContext.Current == null ? new NameValueCollection() : HttpContext.Current.Request.QueryString);
			}
		}

		/// <summary>Adds a user node of the page beside the node of the requested page (in place of the user
		/// nodes of that page, so a renamed search folder keeps one node) and saves the tree.</summary>
		public void AddUserNode(string name, string page, string user)
		{
			lock (fileLock)
			{
				RemoveUserNode(page);
				XmlElement added = tree.CreateElement("Node");
				added.SetAttribute("Name", name);
				added.SetAttribute("Page", page);
				added.SetAttribute("User", user);
				node.ParentNode.AppendChild(added);
				tree.Save(MapPath(treeFile));
			}
		}

		/// <summary>The node whose page is the path and whose query values the request carries
		/// (the one that names the most values when several match).</summary>
		XmlElement FindNode(string requestPath, NameValueCollection query)
		{
			XmlElement best = null;
			int bestCount = -1;
			foreach (XmlElement n in tree.SelectNodes("//Node[@Page]"))
			{
				string page = n.GetAttribute("Page");
				string pageQuery = "";
				int q = page.IndexOf('?');
				if (q >= 0)
				{
					pageQuery = page.Substring(q + 1);
					page = page.Substring(0, q);
				}
				if (!string.Equals(appPath + Folder(n) + page, requestPath, StringComparison.OrdinalIgnoreCase))
					continue;
				NameValueCollection values = HttpUtility.ParseQueryString(pageQuery);
				bool match = true;
				foreach (string key in values.AllKeys)
					if (key != null && !string.Equals(values[key], query[key], StringComparison.OrdinalIgnoreCase))
						match = false;
				if (match && values.Count > bestCount)
				{
					best = n;
					bestCount = values.Count;
				}
			}
			return best;
		}

		/// <summary>Folder of a node from the Path attributes of its ancestors and itself: "" or "a/b/".</summary>
		static string Folder(XmlElement n)
		{
			string folder = "";
			for (XmlElement e = n; e != null; e = e.ParentNode as XmlElement)
			{
				string p = e.GetAttribute("Path").Trim('/');
				if (p.Length > 0)
					folder = p + "/" + folder;
			}
			return folder;
		}

		static XmlDocument Load(string file)
		{
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.Load(file);
			return doc;
		}

		static string MapPath(string file)
		{
			if (Path.IsPathRooted(file) && !file.StartsWith("/"))
				return file;
			if (file.StartsWith("~") || file.StartsWith("/"))
			{
				if (File.Exists(file))
					return file;
				return HttpContext.Current.Server.MapPath(file);
			}
			return Path.Combine(HttpRuntime.AppDomainAppPath ?? AppDomain.CurrentDomain.BaseDirectory, file);
		}
	}
}
