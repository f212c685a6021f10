using System;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;
using MEC.Configuration.Base;

namespace MEC.Configuration
{
	/// <summary>
	/// Notification templates (a folder per template under the templates folder: subject.txt,
	/// text.txt, html.txt and img\), their image files, and the public folder scanning (an IMAP
	/// login test here; the scans themselves through the IMAPT scanner assembly).
	/// </summary>
	public partial class RemotingHelper
	{
		public TemplateObj GetTemplate(string templateId)
		{
			if (string.IsNullOrEmpty(templateId))
				throw new ArgumentNullException("templateId");
			return new TemplateObj(templateId);
		}

		/// <summary>Writes the parts the template has (non-null), and with withImages its images into img\.</summary>
		public void SaveTemplate(TemplateObj template, bool withImages)
		{
			if (template == null || string.IsNullOrEmpty(template.Name))
				throw new ArgumentNullException("template");
			string folder = Path.Combine(TemplateObj.TemplatesFolder, template.Name);
			if (!Directory.Exists(folder))
				throw new DirectoryNotFoundException("Template not found: " + template.Name);

			if (template.Subject != null)
				File.WriteAllText(template.SubjectFilePath, template.Subject);
			if (template.Text != null)
				File.WriteAllText(template.TextFilePath, template.Text);
			if (template.HTML != null)
				File.WriteAllText(template.HtmlFilePath, template.HTML);

			if (withImages && template.Images != null)
			{
				Directory.CreateDirectory(template.ImagesPath);
				foreach (var image in template.Images)
					File.WriteAllBytes(Path.Combine(template.ImagesPath, Path.GetFileName(image.Key)), image.Value);
			}
			Log.Info("SaveTemplate: {0} saved", template.Name);
		}

		/// <summary>Content of a file of the templates folder (a template image); null for any other path or a missing file.</summary>
		public byte[] FileContent(string filePath)
		{
			if (string.IsNullOrEmpty(filePath))
				return null;
			try
			{
				string root = Path.GetFullPath(TemplateObj.TemplatesFolder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
				string full = Path.GetFullPath(filePath);
				if (!full.StartsWith(root, StringComparison.OrdinalIgnoreCase) || !File.Exists(full))
					return null;
				return File.ReadAllBytes(full);
			}
			catch (Exception ex)
			{
				Log.Error("FileContent({0}): {1}", filePath, ex.Message);
				return null;
			}
		}

		/// <summary>Whether the IMAP server accepts the login (LOGIN, then LOGOUT).</summary>
		public bool TestPublicFolderIMAP(string server, string username, string password, int port, bool useSSL)
		{
			if (string.IsNullOrEmpty(server) || string.IsNullOrEmpty(username))
				return false;
			try
			{
				using (TcpClient client = new TcpClient())
				{
					client.ReceiveTimeout = client.SendTimeout = 30000;
					client.Connect(server, port);
					Stream stream = client.GetStream();
					if (useSSL)
					{
						SslStream ssl = new SslStream(stream, false);
						ssl.AuthenticateAsClient(server);
						stream = ssl;
					}
					using (stream)
					using (StreamReader reader = new StreamReader(stream, Encoding.ASCII))
					{
						string greeting = reader.ReadLine();
						if (greeting == null || !greeting.StartsWith("* OK", StringComparison.OrdinalIgnoreCase))
							return false;
						bool ok = ImapCommand(stream, reader, "a1", "LOGIN " + ImapQuote(username) + " " + ImapQuote(password ?? string.Empty));
						if (ok)
							ImapCommand(stream, reader, "a2", "LOGOUT");
						return ok;
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error("TestPublicFolderIMAP({0}:{1}): {2}", server, port, ex.Message);
				return false;
			}
		}

		/// <summary>Sends a tagged command; true when its tagged answer is OK.</summary>
		private static bool ImapCommand(Stream stream, StreamReader reader, string tag, string command)
		{
			byte[] bytes = Encoding.ASCII.GetBytes(tag + " " + command + "\r\n");
			stream.Write(bytes, 0, bytes.Length);
			stream.Flush();
			string line;
			while ((line = reader.ReadLine()) != null)
			{
				if (line.StartsWith(tag + " ", StringComparison.Ordinal))
					return line.Substring(tag.Length + 1).StartsWith("OK", StringComparison.OrdinalIgnoreCase);
			}
			return false;
		}

		private static string ImapQuote(string value)
		{
			return "\"" + value.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
		}

		/// <summary>Scans the public folders over IMAP with the IMAPT scanner (IMAPScan.ScanNow).</summary>
		public bool ScanPublicFolderIMAP(string server, string username, string password, int port, bool useSSL)
		{
			return RunPublicFolderScan("IMAPScan, IMAPT", new[] { typeof(string), typeof(string), typeof(string), typeof(int), typeof(bool) },
				new object[] { server, username, password, port, useSSL });
		}

		/// <summary>Scans the public folders over MAPI with the IMAPT scanner (MAPIScan.ScanNow).</summary>
		public bool ScanPublicFolderMAPI()
		{
			return RunPublicFolderScan("MAPIScan, IMAPT", Type.EmptyTypes, new object[0]);
		}

		private static bool RunPublicFolderScan(string scannerType, Type[] types, object[] arguments)
		{
			try
			{
				Type type = Type.GetType(scannerType, false);
				if (type == null)
					throw new InvalidOperationException("The public folder scanner (" + scannerType + ") is not installed.");
				object scanner = Activator.CreateInstance(type);
				try
				{
					return (bool)type.GetMethod("ScanNow", types).Invoke(scanner, arguments);
				}
				finally
				{
					IDisposable disposable = scanner as IDisposable;
					if (disposable != null)
						disposable.Dispose();
				}
			}
			catch (Exception ex)
			{
				Log.Error("Public folder scan ({0}): {1}", scannerType, ex.InnerException != null ? ex.InnerException.Message : ex.Message);
				return false;
			}
		}
	}
}
