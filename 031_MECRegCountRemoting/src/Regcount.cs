using System;
using System.IO;
using System.Diagnostics;
using System.Configuration;
using MEC.Exceptions;

namespace MEC.RegCountRemoting
{
	/// <summary>
	/// This class wraps the functionality of both RegCount and UserCount, and can be
	/// accessed as a Remoting object.
	/// </summary>
	public class Regcount : MarshalByRefObject , IDisposable
	{
		private const string strCat = "RC Remote";

		// Flag bits (IsFlagSet) and editions (Edition) of a licence key that the licence service (038)
		// asks for; the numbers the real keys use are not known here.
		public const uint E_PARTIAL_EVALUATION = 0x1;
		public const uint E_NOT_FOR_RESALE = 0x2;
		public const int E_ELMSG = 1;
		public const int E_ASAPI = 2;

		private int iProductID;

		private LANDETRO.Licensing.CheckLicense cl;

		private string strKey = "";

		/// <summary>
		/// Create a RegCount object using the shared key stored in the local registry
		/// </summary>
		public Regcount()
		{
			try
			{
				Trace.WriteLine("Client connected",strCat);

				// Load the key
				strKey = LoadKey();

				// Path is stored in an appsetting (App.config)
				string strPath = ConfigurationManager.AppSettings["ProductPath"];

				// We need to load the product id
				LANDETRORegistry gr = new LANDETRORegistry(strPath + @"\registrykey.ini");

				// Determine what register key to read
				string strAppPath = ConfigurationManager.AppSettings["ProductType"];

				string strKeyPath = "Param" + strAppPath;

				// Retrive the product id
				iProductID = gr.GetIntVal("Attendant",strKeyPath);

				cl = new LANDETRO.Licensing.CheckLicense((uint)iProductID,strKey,strPath);
			}
			catch
			{
				throw(new LicException(LicErrors.FailedToCreateRegCount));
			}
		}


		/// <summary>
		/// Create a RegCount object using an explicit key
		/// </summary>
		/// <param name="key">Licensing key</param>
		public Regcount(string key)
		{
			try
			{
				Trace.WriteLine("Client connected. Key passed",strCat);

				strKey = key;

				// Path is stored in an appsetting (App.config)
				string strPath = ConfigurationManager.AppSettings["ProductPath"];

				// We need to load the product id
				LANDETRORegistry gr = new LANDETRORegistry(strPath + @"\registrykey.ini");

				// Determine what register key to read
				string strAppPath = ConfigurationManager.AppSettings["ProductType"];

				string strKeyPath = "Param" + strAppPath;

				// Retrive the product id
				iProductID = gr.GetIntVal("Attendant",strKeyPath);

				cl = new LANDETRO.Licensing.CheckLicense((uint)iProductID,strKey,strPath);
			}
			catch
			{
				throw(new LicException(LicErrors.FailedToCreateRegCount));
			}
		}

		/// <summary>
		/// Prevents .NET remoting timing out after 5 minutes
		/// </summary>
		/// <returns></returns>
		public override object InitializeLifetimeService()
		{
			try
			{
				return null;
			}
			catch
			{
				throw(new LicException(LicErrors.FailedToCreateRegCount));
			}
		}

		// Refer to RegCount Reference Guide for more info about each property

		/// <summary>
		/// Is the license key passed valid?
		/// </summary>
		public bool IsLicKeyValid { get { try { return cl.IsLicKeyValid;} catch {throw(new LicException(LicErrors.FailedToCreateRegCount));}}}
		/// <summary>
		/// Is this an evaluation copy of the product?
		/// </summary>
		public bool IsEvaluation { get { try { return cl.IsEvaluation;} catch {throw(new LicException(LicErrors.FailedToCreateRegCount));}}}
		/// <summary>
		/// Number of days evaluation period is set for
		/// </summary>
		public int EvaluationPeriod { get { try { return cl.EvaluationPeriod;} catch {throw(new LicException(LicErrors.FailedToCreateRegCount));}}}
		/// <summary>
		/// Have we passed the evaluation period?
		/// </summary>
		public bool IsEvalExpired { get { try { return cl.IsEvalExpired;} catch {throw(new LicException(LicErrors.FailedToCreateRegCount));}}}
		/// <summary>
		/// Is this a free version which has expired?
		/// </summary>
		public bool IsFreeVersionExpired { get { try { return cl.IsFreeVersionExpired;} catch {throw(new LicException(LicErrors.FailedToCreateRegCount));}}}
		/// <summary>
		/// Has the grace period passed?
		/// </summary>
		public bool IsGracePeriodExpired { get { try { return cl.IsGracePeriodExpired;} catch {throw(new LicException(LicErrors.FailedToCreateRegCount));}}}
		/// <summary>
		/// Number of users using product above licensed count?
		/// </summary>
		public bool IsAboveUserLimit { get { try { return cl.IsAboveUserLimit;} catch {throw(new LicException(LicErrors.FailedToCreateRegCount));}}}
		/// <summary>
		/// Number of users authorized in key
		/// </summary>
		public int LicensedUsers { get { try { return cl.LicensedUsers;} catch {throw(new LicException(LicErrors.FailedToCreateRegCount));}}}
		/// <summary>
		/// Is this an unlimited user key?
		/// </summary>
		public bool IsUnlimited { get {
										try 
										{ 
											return cl.IsUnlimited;
										} 
										catch 
										{
											throw(new LicException(LicErrors.FailedToCreateRegCount));
										}
									}
		}

		/// <summary>
		/// Dispose of CheckLicense object
		/// </summary>
		public void Dispose()
		{
			cl.Dispose();
		}

		/// <summary>
		/// Sets user count parameters
		/// </summary>
		/// <param name="dwParam1">User parameter 1 for application</param>
		/// <param name="dwParam2">User parameter 2 for application</param>
		public void SetParams(uint dwParam1, ref uint dwParam2)
		{
			try
			{
				// Path is stored in an appsetting (App.config)
				string strPath = ConfigurationManager.AppSettings["ProductPath"];
				Trace.WriteLine("SetParams. Config path: " + strPath,strCat);
				LANDETRO.Licensing.UserCount uc = new LANDETRO.Licensing.UserCount((uint)iProductID,strPath);

				//?? Hmm... according to the docs this should be defined
				// in the app.config file
				uint dwAppMajorVersion = 0;
				uint dwAppMinorVersion = 0;

				uc.SetParams(dwAppMajorVersion, ref dwAppMinorVersion);
				uc.Dispose();
			}
			catch (System.Exception)
			{
				throw(new LicException(LicErrors.FailedToCreateRegCount));
			}

		}

		/// <summary>
		/// When the license data was last verified
		/// </summary>
		public int LastCountedTime 
		{
			get
			{
				try
				{
					string strPath = ConfigurationManager.AppSettings["ProductPath"];
					Trace.WriteLine("LastCountedTime. Config path: " + strPath,strCat);
					LANDETRO.Licensing.UserCount uc = new LANDETRO.Licensing.UserCount((uint)iProductID,strPath);
					int lTime = uc.LastCountedTime;
					uc.Dispose();
					return lTime;
				}
				catch (System.Exception)
				{
					throw(new MEC.Exceptions.LicException(LicErrors.FailedToCreateRegCount));
				}
			}
		}

		/// <summary>
		/// Number of users last found with license data
		/// </summary>
		public int LastCountedUsers
		{
			get
			{
				try
				{
					string strPath = ConfigurationManager.AppSettings["ProductPath"];
					Trace.WriteLine("LastCountedUsers. Config path: " + strPath,strCat);
					LANDETRO.Licensing.UserCount uc = new LANDETRO.Licensing.UserCount((uint)iProductID,strPath);
					int cUsers = uc.LastCountedUsers;
					uc.Dispose();
					return cUsers;
				}
				catch (System.Exception)
				{
					throw(new LicException(LicErrors.FailedToCreateRegCount));
				}
			}
		}

		private string LoadKey()
		{
			try
			{
				Trace.WriteLine("Loading key from settings",strCat);

				return "";
			}
			catch
			{
				throw(new LicException(LicErrors.FailedToCreateRegCount));
			}
		}
		
		/// <summary>
		/// Checks what mode the software is running in.
		/// This will also poulate the 'Edition' property of
		/// the license key that was used.
		/// </summary>
		public static Mode SoftwareMode 
		{ 
			get
			{
				// Load RegCount 
				using(Regcount regcount = new Regcount())
				{
					// Check for valid license key
					if(!regcount.IsLicKeyValid)
						return Mode.Expired;
					// Check for grace period expired
					else if(regcount.IsGracePeriodExpired)
						return Mode.Expired;
					// Evaluation
					else if((regcount.IsEvaluation) || (regcount.IsAboveUserLimit))
						return Mode.Evaluation;
					// Full version
					else
						return Mode.Full;
				}
			} // get
		} // Mode


		#region Grace Period/Eval Notification

		/// <summary>
		/// Returns true if evaluation notification has not been around before
		/// </summary>
		public bool SendEvalNotification
		{
			get
			{
				try
				{
					return cl.SendEvalNotification;
				}
				catch
				{
					throw(new LicException());
				}
			}
		}


		/// <summary>
		/// Returns true if evaluation expired notification has not been given before
		/// </summary>
		public bool SendEvalExpiredNotification
		{
			get
			{
				try
				{
					return cl.SendEvalExpiredNotification;
				}
				catch
				{
					throw(new LicException(LicErrors.FailedToCreateRegCount));
				}
			}
		}


		/// <summary>
		/// Returns number of days in grace period
		/// </summary>
		public int GracePeriodDays 
		{
			get
			{
				try
				{
					return cl.GracePeriodDays;
				}
				catch
				{
					throw(new LicException());
				}
			}
		}



		/// <summary>
		///  Generate notification for expired evaluation.
		///  To be used by services only. This method should only be called once because it enables SendEvalExpiredNotification
		/// </summary>
		/// <param name="daysLeft">Number of days left before Grace Period Expires</param>
		/// <returns>true if evaluation period has expired</returns>
		public bool EvalExpiredNotification(out int daysLeft)
		{
			try
			{
				return cl.EvalExpiredNotification(out daysLeft);
			}
			catch
			{
				throw(new LicException());
			}
		}


		/// <summary>
		///  Generate notification for expired grace period of evaluation.
		///  To be used by services only.
		/// </summary>
		/// <param name="daysLeft">Number of days left before Grace Period Expires</param>
		/// <returns>true</returns>
		public bool EvalGPExpiredNotification(out int daysLeft)
		{
			try
			{
				return cl.EvalGPExpiredNotification(out daysLeft);
			}
			catch
			{
				throw(new LicException());
			}
		}

		/// <summary>
		///  Generate notification for expired grace period of exceeding license count.
		///  To be used by services only.
		/// </summary>
		/// <param name="daysLeft">Days left before license count is over the license agreement</param>
		/// <returns>true</returns>
		public bool AboveUserLimitGPNotification(out int daysLeft)
		{
			// Call CheckLicense
			try
			{
				return cl.AboveUserLimitGPNotification(out daysLeft);
			}
			catch
			{
				throw(new LicException());
			}
		}

		#endregion Grace Period/Eval Notification

		/// <summary>
		/// Gets the time / date as encoded in the registry
		/// </summary>
		public DateTime InstallTime
		{
			get
			{
				try
				{
					return cl.InstallTime;
				}
				catch
				{
					throw(new LicException());
				}
			}
		}

		/// <summary>
		///  Checks if the rogue evaluation grace period has expired as encrypted within registry.
		/// </summary>
		/// <param name="daysleft">Number of days left 'til end of rogue grace period</param>
		/// <returns>true if grace period expired</returns>
		public bool IsExtendedEvalExpired(out int daysleft)
		{
			try
			{
				return cl.IsExtendedEvalExpired(out daysleft);
			}
			catch
			{
				throw(new LicException());
			}

		}

		/// <summary>
		/// Determines if a specific flag for this serial number has been set
		/// </summary>
		/// <param name="flag">Bit in the extended altid which to check</param>
		/// <returns>True if the flag is set, false otherwise</returns>
		public bool IsFlagSet(uint flag)
		{
			try
			{
				return cl.IsFlagSet(flag);
			}
			catch
			{
				throw(new LicException());
			}
		}
		
		/// <summary>
		/// Retrieves the edition of a serial number.  
		/// Edtion is encoded in the extended altid = TTTTTTTT FFFFFFFF EEEEEEEE LLLLLLLL 
		/// </summary>
		public int Edition
		{
			get
			{
				try
				{
					return cl.Edition;
				}
				catch
				{
					throw(new LicException());
				}
			}
		} 

	} // class Regcount
} // namespace MEC.RegCountRemoting
