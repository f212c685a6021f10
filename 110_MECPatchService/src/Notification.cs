/*
 * Emails the administrator a report of the patches in Context.PatchList. Notify does nothing when
 * the list is empty. Otherwise it builds an XML document from the context and the patch entries,
 * resolves a localized template with it and submits a message whose sender and recipient are both
 * the administrator address. get_xml also saves a copy of the document to a fixed file path and
 * ignores failures in that save.
 */
using System.Diagnostics;

// localization
using LANDETRO.Common.Win.Localization;

using MEC.NotificationServices;

namespace MEC.PatchService
{
	class Notification
	{
		private const string CATEGORY = "PatchSvc";

		private Context m_ctx;		

		public Notification(Context ctx)
		{
			this.m_ctx = ctx;
		}

		public void Notify()
		{		
			// This guard also protects get_xml, which reads PatchList[0] for the header.
			if (m_ctx.PatchList.Count > 0)
			{
				// The localization provider's template name for "MEComplete" is joined directly to
				// "patchsvcnewpatch", with no separator.
				string template = string.Format("{0}patchsvcnewpatch", LocalizationProvider.GetLocalizedTemplateName("MEComplete"));
				Trace.WriteLine("template: [" + template + "]", CATEGORY);

				// The using block disposes the notification object once Submit returns or throws.
				using(NotificationObject no = new NotificationObject(template))
				{
					MessageEnvelope me = new MessageEnvelope();
					me.Sender = m_ctx.Administrator;
					me.AddRecipient(m_ctx.Administrator);

					no.ResolveTemplates(get_xml());
					
					no.Submit(me);
				}
			}
		}

		/// <summary>
		/// Builds a plain-text block per patch, with CRLF line ends and a "---" line after each
		/// one. The kblink field must not be null, because its Length is read.
		/// </summary>
		private string get_patch_body()
		{
			string body = "";

			for (int i = 0; i < m_ctx.PatchList.Count; i++)
			{
				PATCHENTRY pe = (PATCHENTRY) m_ctx.PatchList[i];

				body = body + "Patch: " + pe.patchnameid + "\r\n";
				body = body + "Patch Date: " + pe.patchcreationdate.ToString() + "\r\n";
				body = body + "Patch download link: " + pe.patchlink + "\r\n";
				// The Knowledge Base line appears only when the link is not empty.
				if(pe.kblink.Length>0)
				{
					body = body + "Knowledge Base link: " + pe.kblink + "\r\n";
				}

				body = body + "Installation notes:\r\n\r\n" + pe.instdesc + "\r\n";
				body += "---\r\n\r\n";
			}			
		
			return body;
		}

		/// <summary>
		/// Produces a patchreport root that holds a header (short product name and patch URL) and a
		/// patches element with one patch child per list entry, in list order.
		/// </summary>
		private string get_xml()
		{
			System.Xml.XmlDocument doc = new System.Xml.XmlDocument();

			// xml header
			System.Xml.XmlProcessingInstruction xmlpi = doc.CreateProcessingInstruction("xml", "version=\"1.0\"");	
			doc.AppendChild(xmlpi);

			// root element
			System.Xml.XmlElement root = doc.CreateElement("patchreport");
			doc.AppendChild(root);

			//header element
			System.Xml.XmlElement header = doc.CreateElement("header");

			System.Xml.XmlElement header_product = doc.CreateElement("product");	
			System.Xml.XmlElement header_patchurl = doc.CreateElement("patchurl");	

			System.Xml.XmlText textNode;

			textNode = doc.CreateTextNode(this.m_ctx.ProductNameShort);
			header_product.AppendChild(textNode);

			// The header's patchurl comes only from the first entry, even when several patches are
			// listed.
			textNode = doc.CreateTextNode(((PATCHENTRY)m_ctx.PatchList[0]).patchurl);
			header_patchurl.AppendChild(textNode);

			header.AppendChild(header_product);
			header.AppendChild(header_patchurl);

			root.AppendChild(header);


			// patches
			System.Xml.XmlElement patches = doc.CreateElement("patches");

			// patch entries
			for (int i = 0; i < m_ctx.PatchList.Count; i++)
			{
				PATCHENTRY patch_entry = (PATCHENTRY) m_ctx.PatchList[i];

				System.Xml.XmlElement patch = doc.CreateElement("patch");

				System.Xml.XmlElement patch_patchlink = doc.CreateElement("patchlink");
				System.Xml.XmlElement patch_patchnameid = doc.CreateElement("patchnameid");
				System.Xml.XmlElement patch_patchcreationdate = doc.CreateElement("patchcreationdate");
				System.Xml.XmlElement patch_kblink = doc.CreateElement("kblink");
				System.Xml.XmlElement patch_minbuildnumber = doc.CreateElement("minbuildnumber");
				System.Xml.XmlElement patch_maxbuildnumber = doc.CreateElement("maxbuildnumber");
				System.Xml.XmlElement patch_instdesc = doc.CreateElement("instdesc");
				System.Xml.XmlElement patch_productid = doc.CreateElement("productid");
				System.Xml.XmlElement patch_patchurl = doc.CreateElement("patchurl");


				textNode = doc.CreateTextNode(patch_entry.patchlink);
				patch_patchlink.AppendChild(textNode);

				textNode = doc.CreateTextNode(patch_entry.patchnameid);
				patch_patchnameid.AppendChild(textNode);

				// DateTime.ToString() uses the current culture, so the date text depends on the
				// service's locale.
				textNode = doc.CreateTextNode(patch_entry.patchcreationdate.ToString());
				patch_patchcreationdate.AppendChild(textNode);

				textNode = doc.CreateTextNode(patch_entry.kblink);
				patch_kblink.AppendChild(textNode);

				textNode = doc.CreateTextNode(patch_entry.minbuildnumber.ToString());
				patch_minbuildnumber.AppendChild(textNode);

				textNode = doc.CreateTextNode(patch_entry.maxbuildnumber.ToString());
				patch_maxbuildnumber.AppendChild(textNode);

				textNode = doc.CreateTextNode(patch_entry.instdesc);
				patch_instdesc.AppendChild(textNode);

				textNode = doc.CreateTextNode(patch_entry.productid);
				patch_productid.AppendChild(textNode);

				textNode = doc.CreateTextNode(patch_entry.patchurl);
				patch_patchurl.AppendChild(textNode);


				// The child elements always follow this fixed field order, whatever the entry's
				// values.
				patch.AppendChild(patch_patchlink);
				patch.AppendChild(patch_patchnameid);
				patch.AppendChild(patch_patchcreationdate);
				patch.AppendChild(patch_kblink);
				patch.AppendChild(patch_minbuildnumber);
				patch.AppendChild(patch_maxbuildnumber);
				patch.AppendChild(patch_instdesc);
				patch.AppendChild(patch_productid);
				patch.AppendChild(patch_patchurl);

				patches.AppendChild(patch);
			}

			root.AppendChild(patches);

			// A failed save is traced only, and the returned XML is unaffected.
			try
			{
				doc.Save(@"c:\notify.xml");
			}
			catch (System.Exception e)
			{
				Trace.WriteLine("could not save notify.xml: " + e.Message, CATEGORY);
			}

			// OuterXml includes the xml processing instruction added first.
			return doc.OuterXml;
		}
	}
}
