using SelraNix.ML.NS;
using System.Xml;

namespace SelraNix.ML.PS
{
	/// <summary>
	/// Summary description for Notification.
	/// </summary>
	internal class Notification
	{
		/// <summary>
		/// Category is "PatchSvc"
		/// </summary>
		private const string CATEGORY = "PatchSvc";

		/// <summary>
		/// the context object holds all data needed to check for patches.
		/// </summary>
		private Context m_ctx		= null;

		/// <summary>
		/// create a new object and give it a context object as an argument
		/// </summary>
		/// <param name="ctx"></param>
		public Notification(Context ctx)
		{
			m_ctx = ctx;
		}


		/// <summary>
		/// Notify() create a NotificationObject from a templates and fills the
		/// template fields with values read from the patchlist of the context 
		/// object. The means or patches to be reported is the email notification
		/// service.
		/// </summary>
		public void Notify()
		{
			if( m_ctx.PatchList.Count > 0 )
			{
				using ( NotificationObject obj = new NotificationObject( "http://templates.landetro.com/selranix/patchsvcnewpatch" )  )
				{
					MessageEnvelope envelope = new MessageEnvelope();
					envelope.Sender = m_ctx.Administrator;
					envelope.AddRecipient( m_ctx.Administrator );

					obj.ResolveTemplates( get_xml() );
					obj.Submit( envelope );
				}
			}
		}


		private string get_patch_body()
		{
			string body = "";
			for ( int i = 0; i < m_ctx.PatchList.Count; ++i )
			{
				// build message
				PATCHENTRY p = ((PATCHENTRY)(m_ctx.PatchList[i]));
				body += "Patch: " + p.patchnameid + "\r\n";
				body += "Patch Date: " + p.patchcreationdate.ToString() + "\r\n";
				body += "Patch download link: " + p.patchlink + "\r\n";
				if ( p.kblink.Length > 0 )
				{
					body += "Knowledge Base link: " + p.kblink + "\r\n";
				}
				body += "Installation notes:\r\n\r\n" + p.instdesc + "\r\n";
				body += "---\r\n\r\n";
			}
			return body;
		}


		private string get_xml()
		{
			XmlDocument doc = new XmlDocument();
			XmlProcessingInstruction pi = doc.CreateProcessingInstruction( "xml", "version=\"1.0\"" );
			doc.AppendChild( pi );


			//
			// create the root node
			//
			XmlElement report = doc.CreateElement( "patchreport" );
			doc.AppendChild( report );


			//
			// create the header, containing the product name and the generic patch download link
			//
			XmlElement header	  = doc.CreateElement( "header" );
			XmlElement productname= doc.CreateElement( "product" );
			XmlElement patchurl	  = doc.CreateElement( "patchurl" );
 
			XmlText node;
			node = doc.CreateTextNode( m_ctx.ProductNameShort );
			productname.AppendChild( node );

			node = doc.CreateTextNode( ((PATCHENTRY)m_ctx.PatchList[0]).patchurl );
			patchurl.AppendChild( node );

			header.AppendChild( productname );
			header.AppendChild( patchurl );
			report.AppendChild( header );



			//
			// create the body, containing all patches
			//
			XmlElement patches;
			patches = doc.CreateElement( "patches" );

			for ( int i = 0; i < m_ctx.PatchList.Count; ++i )
			{
				// build message
				PATCHENTRY p = ((PATCHENTRY)(m_ctx.PatchList[i]));

				XmlElement patch;
				XmlElement patchlink;
				XmlElement patchnameid;
				XmlElement patchcreationdate;
				XmlElement kblink;
				XmlElement minbuildnumber;
				XmlElement maxbuildnumber;
				XmlElement instdesc;
				XmlElement productid;
				XmlElement patchurl2;



				patch				 = doc.CreateElement( "patch" );
				patchlink			 = doc.CreateElement( "patchlink" );
				patchnameid			 = doc.CreateElement( "patchnameid" );
				patchcreationdate	 = doc.CreateElement( "patchcreationdate" );
				kblink				 = doc.CreateElement( "kblink" );
				minbuildnumber		 = doc.CreateElement( "minbuildnumber" );
				maxbuildnumber		 = doc.CreateElement( "maxbuildnumber" );
				instdesc			 = doc.CreateElement( "instdesc" );
				productid			 = doc.CreateElement( "productid" );
				patchurl2			 = doc.CreateElement( "patchurl" );


				node = doc.CreateTextNode( p.patchlink );
				patchlink.AppendChild( node );

				node = doc.CreateTextNode( p.patchnameid );
				patchnameid.AppendChild( node );

				node = doc.CreateTextNode( p.patchcreationdate.ToString());
				patchcreationdate.AppendChild( node );

				node = doc.CreateTextNode( p.kblink );
				kblink.AppendChild( node );

				node = doc.CreateTextNode( p.minbuildnumber.ToString() );
				minbuildnumber.AppendChild( node );

				node = doc.CreateTextNode( p.maxbuildnumber.ToString() );
				maxbuildnumber.AppendChild( node );

				node = doc.CreateTextNode( p.instdesc );
				instdesc.AppendChild( node );

				node = doc.CreateTextNode( p.productid );
				productid.AppendChild( node );

				node = doc.CreateTextNode( p.patchurl );
				patchurl2.AppendChild( node );




				patch.AppendChild( patchlink );
				patch.AppendChild( patchnameid );
				patch.AppendChild( patchcreationdate );
				patch.AppendChild( kblink );
				patch.AppendChild( minbuildnumber );
				patch.AppendChild( maxbuildnumber );
				patch.AppendChild( instdesc );
				patch.AppendChild( productid );
				patch.AppendChild( patchurl2 );

				patches.AppendChild( patch );
			}

			report.AppendChild( patches );


			return doc.OuterXml;
		}
	}
}
