/*
 * Points the LANDETRO trace listener in an app.config at a debug log directory passed in
 * CustomActionData. GetTracingNode picks the first add element whose type contains the
 * DirectoryListener name. SetupManagedDebugLogging looks among live listeners first, then parses
 * each comment under listeners as XML to find a commented-out listener. The listener it finds gets
 * the new initializeData and the file is saved. If no listener is found, it only logs and still
 * returns Success.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using Microsoft.Deployment.WindowsInstaller;
using LANDETRO.Installer.Actions.Core;

namespace LANDETRO.Installer.Actions
{
    public class FileActions
    {
        static XmlElement GetTracingNode(XmlNodeList nodes)
        {
            // FirstOrDefault yields null when no add element matches, which the caller uses to
            // fall back to comments.
            return nodes.OfType<XmlElement>()
                        .Where(e => e.Name.Equals("add"))
						.Where(e => e.GetAttribute("type").Contains("LANDETRO.Common.DirectoryListener"))
                        .FirstOrDefault();
        }

        /// <summary>
        /// Custom action.
        /// </summary>
        [CustomAction("SetupManagedDebugLogging")]
		public static ActionResult SetupManagedDebugLogging(Session session)
		{
			var logger = session.GetLogger("SetupManagedDebugLogging");

			string path = session.CustomActionData["Path"];
			string dbgLogDir = session.CustomActionData["DbgLogDir"];

			logger.Info("Opening app.config file [{0}]", path);

			var document = new XmlDocument();
			// With no resolver, loading does not fetch external DTDs or entities.
			document.XmlResolver = null;
			document.Load(path);
			// The union returns both comment nodes and element children of listeners, in document
			// order.
			XmlNodeList nodes = document.SelectNodes("configuration/system.diagnostics/trace/listeners/comment() | configuration/system.diagnostics/trace/listeners/*");
			if (nodes == null)
			{
				logger.Info("Could not find trace listeners");
				return ActionResult.Success;
			}

			XmlElement listener = GetTracingNode(nodes);
			XmlNode nodeToReplace = listener;
			if (nodeToReplace == null)
			{
				foreach (var comment in nodes.OfType<XmlComment>())
				{
					if (comment != null)
					{
						var commentDocument = new XmlDocument();
						commentDocument.XmlResolver = null;
						try
						{
							// A commented-out add element parses as a one-element document;
							// comments holding plain text throw and are skipped.
							commentDocument.LoadXml(comment.Value.Trim());
						}
						catch (Exception)
						{
							// not a valid XML, just skip it
							continue;
						}

						listener = GetTracingNode(commentDocument.ChildNodes);
						if (listener != null)
						{
							nodeToReplace = comment;
							break;
						}
					}
				}

				if (listener == null)
				{
					logger.Info("Could not find LANDETRO specific trace listener");
					return ActionResult.Success;
				}
			}

			logger.Info("Setting up trace listener [{0}]", dbgLogDir);
			listener.SetAttribute("initializeData", dbgLogDir);
			// When found in a comment, listener belongs to commentDocument, so editing it leaves
			// document unchanged; the comment's text is replaced with the edited markup, and the
			// listener stays commented out.
			if (!ReferenceEquals(nodeToReplace, listener))
			{
				// was in a comment so we need to set it's inner XML
				nodeToReplace.Value = listener.OuterXml;
			}

			logger.Info("Saving app.config file [{0}]", path);
			document.Save(path);
			return ActionResult.Success;
		}
    }
}
