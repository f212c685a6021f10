/*
 * Builds the property bag that configures the message queue transport for the report queue, then
 * uses it to create and initialize either the writer (Tx) or the reader (Rx) together with its
 * recovery reader. The bag takes the email security registry path from registrykey.ini and the
 * queue folder from under the ProductPath application setting. Its log file and queue names are
 * derived from the queue name. Both initializers catch every exception, log it, set their out
 * parameters to null and return false, so callers must check the result before using the objects.
 */
using System;
using System.Configuration;
using LANDETRO.ML.MiddleMan;
using IMiddleManTx = LANDETRO.ML.MiddleMan.IMiddleManTx;
using MiddleManTxClass = LANDETRO.ML.MiddleMan.MiddleManTxClass;
using IMiddleManRx = LANDETRO.ML.MiddleMan.IMiddleManRx;
using IMiddleManRxRecovery = LANDETRO.ML.MiddleMan.IMiddleManRxRecovery;
using MiddleManRxClass = LANDETRO.ML.MiddleMan.MiddleManRxClass;
using MiddleManRxRecoveryClass = LANDETRO.ML.MiddleMan.MiddleManRxRecoveryClass;
using IPropertyBag = MailEssentials.Utilities.NativeWrappers.IPropertyBag;
using PropertyBag = MailEssentials.Utilities.NativeWrappers.PropertyBag;
using MailEssentials.Logger;
using System.Runtime.InteropServices;

namespace MEC.ReportingActivity
{
    static class MiddleManHelper
    {
        /// <summary>
        /// Public so RegistryHelper can log through the same logger.
        /// </summary>
        public static ILoggerEx Log = MailEssentials.Logger.LogManager.GetLogger("ReportingActivity");

        /// <summary>
        /// For queueName "mereportq" the bag holds the log file "middleman_mereportq" and the
        /// recovery log "middleman_mereportq_rec". It also holds a queue name base of a fixed
        /// prefix followed by "mereportq", and the folder ProductPath\MiddleQueue.
        /// </summary>
        private static IPropertyBag BuildMiddlemanPropertyBag(string queueName, bool isReader)
        {
            Log.Info("Reading registrykey.ini...");
            var productPath = ConfigurationManager.AppSettings["ProductPath"];
            var emailSecurity = RegistryHelper.GetEmailSecurityRegistryPath(productPath);
            var middleManPropertyBag = PropertyBag.CreatePropertyBag();

            var reg_root = new object();
            // A trailing '/' is removed, so "path/" is stored as "path"; an empty path is stored
            // unchanged.
            if (emailSecurity.Length > 0 && emailSecurity[emailSecurity.Length - 1] == '/')
                emailSecurity = emailSecurity.Remove(emailSecurity.Length - 1, 1);
            reg_root = emailSecurity;
            middleManPropertyBag.Write(ItemSchema.LANDETRO_PROPID_RegistryRoot, ref reg_root);

            var middleq_folder = new object();
            middleq_folder = productPath + "\\MiddleQueue";
            middleManPropertyBag.Write(ItemSchema.LANDETRO_PROPID_MiddleManFolder, ref middleq_folder);

            var txlogfile = new object();
            txlogfile = "middleman_" + queueName;
            // The same log file name goes to the Rx property for a reader and to the Tx property
            // for a writer.
            if (isReader)
                middleManPropertyBag.Write(ItemSchema.LANDETRO_PROPID_RxLogFile, ref txlogfile);
            else
                middleManPropertyBag.Write(ItemSchema.LANDETRO_PROPID_TxLogFile, ref txlogfile);

            // Fixed number of queues, written as a boxed int.
            var numberofqueues = new object();
            numberofqueues = 9;
            middleManPropertyBag.Write(ItemSchema.LANDETRO_PROPID_NumberOfQueues, ref numberofqueues);

            var queuenamebase = new object();
            queuenamebase = "landetro" + queueName;
            middleManPropertyBag.Write(ItemSchema.LANDETRO_PROPID_QueueNameBase, ref queuenamebase);

            var recoveryenable = new object();
            recoveryenable = true;
            middleManPropertyBag.Write(ItemSchema.LANDETRO_PROPID_RecoveryEnable, ref recoveryenable);

            var queuenamerecovery = new object();
            queuenamerecovery = "recovery";
            middleManPropertyBag.Write(ItemSchema.LANDETRO_PROPID_QueueNameRecovery, ref queuenamerecovery);

            var recoverylogfile = new object();
            recoverylogfile = "middleman_" + queueName + "_rec";
            middleManPropertyBag.Write(ItemSchema.LANDETRO_PROPID_RecoveryLogFile, ref recoverylogfile);

            return middleManPropertyBag;
        }

        public static bool InitializeWriter(out IMiddleManTx middleManTx)
        {
            Log.Info("Initializing MiddleManTx...");
            try
            {
                // The cast through object turns the wrapper's property bag into the queue
                // library's own interface type. An incompatible object throws
                // InvalidCastException, which the general catch below handles.
                var middlemanpropertybag = (LANDETRO.ML.MiddleMan.IPropertyBag)(object)BuildMiddlemanPropertyBag("mereportq", false);
                middleManTx = new MiddleManTxClass();
                middleManTx.Init(middlemanpropertybag);
                Log.Info("Initializing MiddleMan...ok");
                return true;
            }
            catch (COMException ex)
            {
                Log.Error("COM exception while initialzing MiddleMan[{0}, {1}]", ex.ErrorCode,
                          ex.Message);
                Log.Error("COM exception while initialzing MiddleMan[{0}, {1}]", ex.ErrorCode,
                    ex.StackTrace);
                middleManTx = null;
                return false;
            }
            catch (Exception ex)
            {
                Log.Error("Initializing MiddleMan: {0}", ex.Message);
                Log.Error("Initializing MiddleMan: {0}", ex.StackTrace);
                middleManTx = null;
                return false;
            }

        }

        public static bool InitializeReader(out IMiddleManRx middleManRx, out IMiddleManRxRecovery middlemanRecovery)
        {
            Log.Info("Initializing MiddleMan...");
            try
            {
                // The reader and the recovery reader are initialized with the same bag, so they
                // use the same folder and queue names.
                var middlemanpropertybag = (LANDETRO.ML.MiddleMan.IPropertyBag)(object)BuildMiddlemanPropertyBag("mereportq", true);
                middleManRx = new MiddleManRxClass();
                middleManRx.Init(middlemanpropertybag);
                Log.Info("Initializing MiddleMan...ok");
                middlemanRecovery = new MiddleManRxRecoveryClass();
                middlemanRecovery.Init(middlemanpropertybag);
                Log.Info("Initializing MiddleManRecovery...ok");
                return true;
            }
            catch (COMException ex)
            {
                // If the recovery reader fails after the reader succeeded, the already initialized
                // reader is still handed back as null and false is returned.
                Log.Error("COM exception while initializing MiddleMan[{0}, {1}]", ex.ErrorCode, ex);
                middleManRx = null;
                middlemanRecovery = null;
                return false;
            }
            catch (Exception ex)
            {
                Log.Error("Initializing MiddleMan: {0}", ex.Message);
                Log.Error("Initializing MiddleMan: {0}", ex.StackTrace);
                middleManRx = null;
                middlemanRecovery = null;
                return false;
            }
        }
    } // class MiddleManHelper
} // namespace
