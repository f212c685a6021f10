using System;
using MEC.ConfigurationServices;
using SelraNix.ML.NS;
using SelraNix.ML.SVC;
using System.Diagnostics;

namespace SelraNix.ML.PS
{
	/// <summary>
	/// Summary description for Downloader.
	/// </summary>
	internal class Downloader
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
		/// create a new object and give it a context object as an argument.
		/// The context object is valid until the service is signaled to stop.
		/// </summary>
		/// <param name="ctx"></param>
		public Downloader(Context ctx)
		{
			m_ctx = ctx;

		}


		/// <summary>
		/// Check() initializes the interface to the patchcheck.dll, checks for
		/// new patches supplying the product syspatchid and the buildnumber, and
		/// stores each number and content of a patch in the patchlist of the 
		/// context object. 
		/// </summary>
		public bool Check()
		{
			int  number_of_patches		= 0;
			AutoPatchCheck	autopatch	= null;

			try
			{
				autopatch = new AutoPatchCheck();
				if( autopatch.Init() == 0 )
				{

					autopatch.CheckPatchUpdates( m_ctx.ProductID, m_ctx.BuildNumber, ref number_of_patches );
					Trace.WriteLine( "Number of patches: " + number_of_patches, CATEGORY );

					for(uint i = 0; i < number_of_patches; i++)
					{
						PATCHENTRY tmp;

						tmp.patchlink        = ((string)autopatch.GetPatchField( i, "patchlink" ));
						tmp.patchnameid      = ((string)autopatch.GetPatchField( i, "patchnameid" ));
						tmp.patchcreationdate= ((DateTime)autopatch.GetPatchField( i, "patchcreationdate"));
						tmp.kblink           = ((string)autopatch.GetPatchField( i, "kblink" ));
						tmp.minbuildnumber   = ((int)autopatch.GetPatchField( i, "minbuildnumber" ));
						tmp.maxbuildnumber   = ((int)autopatch.GetPatchField( i, "maxbuildnumber" ));
						tmp.instdesc         = ((string)autopatch.GetPatchField( i, "instdesc" ));
						tmp.productid        = ((string)autopatch.GetPatchField( i, "productid" ));
						tmp.patchurl         = ((string)autopatch.GetPatchField( i, "patchurl" ));

						m_ctx.PatchList.Add( tmp );
					}

					return true;
				}
				else
				{
					Trace.WriteLine( "Failed to initialize patch checking component", CATEGORY );
					return false;
				}
			}
			catch( Exception e )
			{
				Trace.WriteLine( "Failed to check for new patches: " + e.ToString(), CATEGORY );
				return false;
			}
			finally
			{
				if ( autopatch != null )
				{
					autopatch.Dispose();
				}
			}
		}
	}
}
