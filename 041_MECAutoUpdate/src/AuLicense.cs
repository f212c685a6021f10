using LANDETRO.Common.AutoUpdate.Base;
using System;
using System.Collections;
using System.Text;
using System.Runtime.InteropServices;
using System.Diagnostics;
using MEC.RegCountRemoting;

namespace MEC.AutoUpdate
{
	/// <summary> 
	/// AuLicense plugin.   Version 1.0.0.1
	/// This object validates the license key is valid and  determines which engines 
	/// are licensed and also whether the product is under evaluation or not.
	/// </summary>

	public class AuLicense : IAUPlugin
	{
        private const string CATEGORY = "AutoUpdate";// Constant used for the logging

        //pre N software with '30 days of free AV updates after your software has been installed onsite'
        private const int ONEYEARFREEAVUPDATES = 2;
        private const int AVUPDATECONTRACT = 4;

        [DllImport("kernel32", CharSet=CharSet.Auto, SetLastError=true)]
        public static extern int GetPrivateProfileString ( 
            string appName, 
            string keyName, 
            string Default, 
            StringBuilder ReturnedString,
            int Size, 
            string FileName);

        /// <summary>
        /// The constructor 
        /// </summary>
		public AuLicense()
		{
			Trace.WriteLine("AuLicense::AuLicense()", CATEGORY);
		}

        /// <summary>
        /// Description: Common interface function for an IAUPlugin object.  Called directly after the object is created.
        /// </summary>
		/// <returns> The function returns a boolean to indicate if the initialization was sucessfull</returns>
		public bool Init()
		{
			Trace.WriteLine("AuLicense::Init()", CATEGORY);

			return true;
		}

        /// <summary>
        /// Description: Common interface function for an IAUPlugin object.  The core will call this function after the Init call.
        /// This function takes two parameters, the hash table and the core, as shown below parm, parm is the hash table containing 
        /// the relavent parameters used to do the licensing check..  Additionally, after this call is made by the core, the core 
        /// checks one flag in the hashtable.  LICENSETRUE-to indicate licensing was sucessfull or LICENSEFALSE.
        /// </summary>
		/// <returns> 
        ///The function returns the licensing results for each parameter neccessary to boot strap Security Essentials for a given component
        /// and for a given license key.  The parameters set in this function ARE USED by the core to to determine the different aspects of the
        /// license.  
        /// </returns>
		public void DoWork(Hashtable parm, IAUCoreContext aucore)
		{
            Trace.WriteLine("AuLicense::DoWork()", CATEGORY);
            
            if(CheckLicense(parm) == true)
            {
                parm["LICENSEFINALSTATE"] = LICENSEFINALSTATE.LICENSETRUE;
            }
            else
            {
                parm["LICENSEFINALSTATE"] = LICENSEFINALSTATE.LICENSEFALSE;
            }
		}

        /// <summary>
        /// Description: Common interface function for an IAUPlugin object, currently not used.
        /// </summary>
		public void Uninit()
		{
		}

        // Added this function in response to NFA-9549 - McAfee Site License ends, but still see McAfee Protection Enabled in the OE.
        // The problem was KAS AVR was kicking in even if the customer is still using NA (note NA does not have an AVR functionality)
        // Returns false when the key was last counted more than 30 days ago.
        private bool Check30days(Hashtable parm)
        {
              try 
            {
                using (Regcount rc = new Regcount((String) parm[CommonDefines.LICENSEKEY]))
                {
                    int days = rc.LastCountedTime;

                     if(days > 30) //current date is greater
                         return false;
                     else return true;
                }
            }
            catch(Exception e)
            {
                Trace.WriteLine("error: Number of days exception: " + e.Message.ToString(), CATEGORY);
                return false;
                
            }
          
        }

        /// <summary>
        /// DESCRIPTION: This function returns true if the licensing bool functino succeeds, returns false if it fails <br/>
        /// NOTE:
        ///   Assumes that the LICENSEKEY has been set as an appropiate value before calling this function
        ///
        /// </summary>
        /// <param name="parm">Holds the parameters necessary to check licensing</param>
        /// <returns>True if the licensing check succeds, false if it fails</returns>
        internal bool CheckLicense(Hashtable parm)
        {
            Trace.WriteLine("CheckLicense()", CATEGORY);            
            //init the parms
            parm[CommonDefines.MSECPROPERTY_LICENSEVALIDKEY] = false;
            parm[CommonDefines.MSECPROPERTY_LICENSEENGINEENABLED] = false;
            parm[CommonDefines.MSECPROPERTY_LICENSEEVALUATION] = true;
            parm[CommonDefines.MSECPROPERTY_LICENSEEVALUATIONEXPIRED] = true;
            parm[CommonDefines.MSECPROPERTY_LICENSEONEYEARFREEUPDATE] = false;
            parm[CommonDefines.MSECPROPERTY_LICENSEAVUPDATECONTRACT] = false;
            parm[CommonDefines.MSECPROPERTY_ABOUTTOEXPIRE] = false;
            parm[CommonDefines.MSECPROPERTY_LICENSEAVEXPIRED] = false;
            parm[CommonDefines.MSECPROPERTY_AVGSPECIALOFFER] = false;

            GFD.Decoder decoder = new GFD.Decoder();

            try
            {
                //Our licensing Regcount assembly
                using (Regcount regcount = new Regcount((String) parm[CommonDefines.LICENSEKEY]))
                {
                if (!decoder.Init((int)parm[CommonDefines.MSECPROPERTY_PRODUCTID]))
                {
                    Trace.WriteLine("Failed to initilize decoder for product: " + (int)parm[CommonDefines.MSECPROPERTY_PRODUCTID],CATEGORY);
                    return false;
                }

                if (!decoder.Decode((String) parm[CommonDefines.LICENSEKEY]))
                {
                    Trace.WriteLine("Failed to decode license key for product: " + (int)parm[CommonDefines.MSECPROPERTY_PRODUCTID],CATEGORY);
                    return false;
                }

                parm[CommonDefines.MSECPROPERTY_LICENSEVALIDKEY] = regcount.IsLicKeyValid;
                if (!regcount.IsLicKeyValid)
                {
                    Trace.WriteLine("Invalid license key",CATEGORY);
                    return false;
                }


                // check engine licensing, similar to VER_N version licensing in HL 
                if((String)parm[CommonDefines.MSECPROPERTY_COMPONENTID] != "EED" && (String)parm[CommonDefines.MSECPROPERTY_COMPONENTID] != "SED"
                    && CheckEngine(parm,decoder) == false)
                {
                    Trace.WriteLine("N ENG:" + (int)parm[CommonDefines.MSECPROPERTY_ENGINEFLAG],CATEGORY);

                    return false;
                }

                Trace.WriteLine("ENG",CATEGORY);

                parm[CommonDefines.MSECPROPERTY_LICENSEENGINEENABLED] = true;


                int days = 0;
                // get the extended eval and purchased flag
                bool lRet1 = regcount.IsExtendedEvalExpired(out days);
                bool bIsPurchaseFlagSet = regcount.IsFlagSet((uint)ONEYEARFREEAVUPDATES);
                int nPurchaseStatus = decoder.GetNum(8);

                Trace.WriteLine(String.Format("PEE: {0}", lRet1?"yes":"no"),CATEGORY);
                Trace.WriteLine(String.Format("PEF: {0}", bIsPurchaseFlagSet?"yes":"no"),CATEGORY);
                Trace.WriteLine(String.Format("ED: {0}", nPurchaseStatus),CATEGORY);

                parm["COUNTEDUSERS"] = regcount.LastCountedUsers.ToString();

                Trace.WriteLine(String.Format("LCU: {0}", regcount.LastCountedUsers),CATEGORY);

                // now check if the license is expired and get the number of days left
                int nDaysLeft = 0;
                bool lRetExpiration = regcount.EvalExpiredNotification(out nDaysLeft); // 0 - not expired, >0 number of days

                // NFA-9249 - MESE & Bitdefender, evaluation key does not expire, though when expired, it shouldnt continue to update...
                // Fixed this by retrieving extra 17day data from KeyCenter, see REGCOUNT1.dll in Common/Modules
                //
                // the eval is expired reported by either the decoder if the evaledate is expired
                // or the expired key data returned right away and eval expired
                if (lRetExpiration || (nPurchaseStatus == 1 && bIsPurchaseFlagSet))
                {
                    if (!lRetExpiration)
                        nDaysLeft = days;
                    // Eval period
                    parm[CommonDefines.MSECPROPERTY_LICENSEEVALUATION] = true;
                    if ((lRetExpiration && nDaysLeft == 0) || lRet1)
                    {
                        Trace.WriteLine("EE: yes",CATEGORY);
                        parm[CommonDefines.MSECPROPERTY_LICENSEEVALUATIONEXPIRED] = true;
                        // Expired license
                        return false;
                    }
                    else
                    {
                         if (nDaysLeft <= 5)
                        {
                            parm["MSECPROPERTY_UPDATEDAYSLEFT"] = nDaysLeft;
                            parm["MSECPROPERTY_ABOUTTOEXPIRE"] = true;
                        }
                         parm[CommonDefines.MSECPROPERTY_LICENSEEVALUATIONEXPIRED] = false;
                       
                        // MC, KAS and AVR engines only update for 30 days after the key was last counted
                        if((int)parm[CommonDefines.MSECPROPERTY_ENGINEFLAG] == 32 || 
                            (int)parm[CommonDefines.MSECPROPERTY_ENGINEFLAG] == 64 || 
                            (int)parm[CommonDefines.MSECPROPERTY_ENGINEFLAG] == 8)
                        {
                            if (Check30days(parm) == false) //updates for 30 days free after key is installed
                            {
                                Trace.WriteLine("MC/KAS/AVR[30]",CATEGORY);
                                Trace.WriteLine("EE: yes",CATEGORY);
                                parm[CommonDefines.MSECPROPERTY_LICENSEEVALUATIONEXPIRED] = true;
                                // Expired license
                                return false;

                            }
                    
                        }
                        Trace.WriteLine("EE: no",CATEGORY);
                        return true;
                    }
                }
                else // draft, purchased, evp
                {
                    parm[CommonDefines.MSECPROPERTY_LICENSEEVALUATION] = false;
                    parm[CommonDefines.MSECPROPERTY_LICENSEAVEXPIRED] = false;

                    if(nPurchaseStatus == 2 || nPurchaseStatus == 3) // purchased or evp
                    {
                        System.DateTime pdate; System.DateTime exp;
                        Trace.WriteLine("AVUC",CATEGORY);
                        parm[CommonDefines.MSECPROPERTY_LICENSEAVUPDATECONTRACT] = true;
                        pdate = new System.DateTime(decoder.GetPurchaseYear(),decoder.GetPurchasemonth(),decoder.GetPurchaseday());
                        Trace.WriteLine("Purchase date: " + pdate.ToString(),CATEGORY);
                        if (decoder.IsMaintenanceExpired()) // Contract Expired
                        {
                            Trace.WriteLine("X",CATEGORY);
                            // Contract Grace Period, 30 days
                            exp = pdate.AddMonths(decoder.GetMaintenanceMonths());
                            exp = exp.AddDays(30.0);
                            if (DateTime.Now < exp)
                            {
                                Trace.WriteLine(String.Format("GP {0}", exp.Date),CATEGORY);
                                return true;
                            }
                            else
                            {
                                Trace.WriteLine(String.Format("GPX {0}", exp.Date),CATEGORY);
                                parm[CommonDefines.MSECPROPERTY_LICENSEAVEXPIRED] = true;
                                return false;
                            }
                        }
                        else
                        {
                            Trace.WriteLine("NX",CATEGORY);
                            // Not expired, update for two days more
                            exp = pdate;
                            exp = exp.AddMonths(decoder.GetMaintenanceMonths());
                            exp = exp.AddDays(2.0);
                        
                            // Warn starting from the 15th day
                            System.DateTime warn;
                            warn = exp.AddDays(-16);
                            if (System.DateTime.Now.CompareTo(warn) > 0)
                            {
                                TimeSpan ts = exp.Subtract(DateTime.Now);
                                parm[CommonDefines.MSECPROPERTY_UPDATEDAYSLEFT] = (int)ts.TotalDays;
                                Trace.WriteLine("AVDL: " + ((int)parm[CommonDefines.MSECPROPERTY_UPDATEDAYSLEFT]).ToString(),CATEGORY);
                                parm[CommonDefines.MSECPROPERTY_ABOUTTOEXPIRE] = true;
                            }
                            // Not expired
                            parm[CommonDefines.MSECPROPERTY_LICENSEAVEXPIRED] = false;
                            return true;
                        }
                    }
                    else
                    {
                        Trace.WriteLine("NFUAVC",CATEGORY);
                        return false;
                    }
                }
                }
            }
            catch(Exception e)
            {
                Trace.WriteLine("error: Checlic exception: " + e.ToString(),CATEGORY);
                return false;
            }
        }

        private bool CheckEngine(Hashtable parm, GFD.Decoder decoder)
        {
            return decoder.IsFlagSet((int)parm[CommonDefines.MSECPROPERTY_ENGINEFLAG]);
        }

        private enum LICTYPE
        {
            AvContract = 0,
            OneYearFree = 1,
        }

	}
}
