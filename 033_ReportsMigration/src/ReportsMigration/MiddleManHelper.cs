/*
 * Builds the configuration for a report message queue and uses it to create either a sending
 * object or a receiving object plus its recovery reader. Both public initializers pass the same
 * fixed queue name to one shared builder. The builder reads a key from an ini file one folder
 * above the running assembly, then writes the registry root, queue folder, log file names, queue
 * count and recovery settings into a property bag. The initializers report success through their
 * return value and set their out parameters to null on any failure rather than letting the
 * exception escape.
 */
using System;
using System.Collections.Generic;
using LANDETRO.ML.MiddleMan;
using MailEssentials.Logger;
using MEC;
using System.Runtime.InteropServices;
using System.Reflection;
using System.IO;
using MailEssentials.Utilities.NativeWrappers;

namespace ReportsMigration
{
    static class MiddleManHelper
    {
        /// <summary>
        /// Shared logger for the migration tool; being public and static, other classes in the
        /// program can write through it as well.
        /// </summary>
        public static ILoggerEx Log = LogManager.GetLogger("ReportsMigration");

        /// <summary>
        /// Builds middleman queue reader or writer configuration
        /// </summary>
        private static MailEssentials.Utilities.NativeWrappers.IPropertyBag BuildMiddlemanPropertyBag(string queueName, bool isReader)
        {
            Log.Info("Reading registrykey.ini...");
            // Takes the folder holding the running assembly and cuts it back to its parent,
            // keeping the trailing separator, so an assembly in C:\App\bin gives C:\App\. If the
            // path held no separator, LastIndexOf returns -1, the length becomes 0 and the result
            // is empty.
            string sProductDir = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            sProductDir = sProductDir.Substring(0, sProductDir.LastIndexOf(Path.DirectorySeparatorChar) + 1);
            string s = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            // The ini file is looked up in that same parent folder, so in the example above it is
            // C:\App\registrykey.ini.
            s = s.Substring(0, s.LastIndexOf(Path.DirectorySeparatorChar) + 1) + "registrykey.ini";
            IniFile IRegistryINI = new IniFile(s);
            
            IRegistryINI.Section = "registrykey";
            // A missing entry yields the empty default, which skips the trailing-slash check below
            // and is still written as the registry root.
            string securitykey = IRegistryINI.GetStrVal("emailsecuritykey", "");

            Log.Info("Product Path : " + sProductDir);
            Log.Info("Registry Path: " + securitykey);

            MailEssentials.Utilities.NativeWrappers.IPropertyBag queueConfiguration = MailEssentials.Utilities.NativeWrappers.PropertyBag.CreatePropertyBag();
            object objValue = new object();

            // Removes a single trailing forward slash, so a/b/ becomes a/b; the Length test keeps
            // an empty key from being indexed at -1.
            if (securitykey.Length > 0 && securitykey[securitykey.Length - 1] == '/')
            {
                securitykey = securitykey.Remove(securitykey.Length - 1, 1);
            }

            objValue = securitykey;
            // Write takes its value by ref, so one object variable is reused and reassigned before
            // each property is written.
            queueConfiguration.Write(ItemSchema.LANDETRO_PROPID_RegistryRoot, ref objValue);

            objValue = sProductDir + "\\MiddleQueue";      
            queueConfiguration.Write(ItemSchema.LANDETRO_PROPID_MiddleManFolder, ref objValue);

            // Reader and writer differ only in which log property receives this name; with
            // queueName mereportq the log file is middleman_mereportq and the recovery log further
            // down is middleman_mereportq_rec.
            objValue = "middleman_" + queueName;
            if (isReader)
                queueConfiguration.Write(ItemSchema.LANDETRO_PROPID_RxLogFile, ref objValue);
            else
                queueConfiguration.Write(ItemSchema.LANDETRO_PROPID_TxLogFile, ref objValue);

            objValue = 9;
            queueConfiguration.Write(ItemSchema.LANDETRO_PROPID_NumberOfQueues, ref objValue);

            objValue = "landetro" + queueName;
            queueConfiguration.Write(ItemSchema.LANDETRO_PROPID_QueueNameBase, ref objValue);

            objValue = true;
            queueConfiguration.Write(ItemSchema.LANDETRO_PROPID_RecoveryEnable, ref objValue);

            objValue = "recovery";
            queueConfiguration.Write(ItemSchema.LANDETRO_PROPID_QueueNameRecovery, ref objValue);

            objValue = "middleman_" + queueName + "_rec";
            queueConfiguration.Write(ItemSchema.LANDETRO_PROPID_RecoveryLogFile, ref objValue);

            return queueConfiguration;
        }

        /// <summary>
        /// Writer
        /// </summary>
        public static bool InitializeWriter(out IMiddleManTx middleManTx)
        {
            Log.Info("Initializing MiddleManTx...");
            try
            {
                // The bag is created under one IPropertyBag interface and converted through object
                // to the queue library's interface, so the conversion is checked only at run time;
                // an InvalidCastException would land in the general catch and the method would
                // return false.
                LANDETRO.ML.MiddleMan.IPropertyBag queueConfiguration = (LANDETRO.ML.MiddleMan.IPropertyBag)(object)BuildMiddlemanPropertyBag("mereportq", false);

                middleManTx = new MiddleManTxClass();
                middleManTx.Init(queueConfiguration);
                
                Log.Info("Initializing MiddleMan...ok");
                return true;
            }
            catch (COMException e)
            {
                // COM failures are logged at info level with their HRESULT, once with the message
                // and once with the stack trace; this catch has to stay above the general one
                // because COMException derives from Exception.
                Log.Info("COM exception while initialzing MiddleMan[{0}, {1}]", e.ErrorCode, e.Message);
                Log.Info("COM exception while initialzing MiddleMan[{0}, {1}]", e.ErrorCode, e.StackTrace);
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

        /// <summary>
        /// reader
        /// </summary>
        public static bool InitializeReader(out IMiddleManRx middleManRx, out IMiddleManRxRecovery middlemanRecovery)
        {
            Log.Info("Initializing MiddleMan...");
            try
            {
                LANDETRO.ML.MiddleMan.IPropertyBag queueConfiguration = (LANDETRO.ML.MiddleMan.IPropertyBag)(object)BuildMiddlemanPropertyBag("mereportq", true);

                middleManRx = new MiddleManRxClass();
                middleManRx.Init(queueConfiguration);
                
                Log.Info("Initializing MiddleMan...ok");

                // The recovery reader gets the same property bag and is initialised only after the
                // main reader succeeds; if its Init throws, both out values are set to null,
                // including the reader that was already initialised.
                middlemanRecovery = new MiddleManRxRecoveryClass();
                middlemanRecovery.Init(queueConfiguration);
                Log.Info("Initializing MiddleManRecovery...ok");

                return true;
            }
            catch (COMException e)
            {
                Log.Info("COM exception while initialzing MiddleMan[{0}, {1}]", e.ErrorCode, e.Message);
                Log.Info("COM exception while initialzing MiddleMan[{0}, {1}]", e.ErrorCode, e.StackTrace);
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
    }
}
