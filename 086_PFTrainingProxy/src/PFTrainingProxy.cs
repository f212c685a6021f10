/*
 * Exposes a COM-visible helper that connects to a remote IPublicFolderTraining object over .NET
 * Remoting and forwards scan and configuration-test requests, returning HRESULT-style codes. init
 * must run first: it registers a channel chosen from the URL and stores the proxy that scannow and
 * test call. Exceptions from those calls become the failure code.
 */
using SelraNix.ML.AST.WdPFolders.Base;
using System;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting.Channels.Tcp;

namespace PFTrainingProxy
{
    [ComVisible(true)]
    [Guid("F62B2BE6-A469-4921-A21B-D02A5EEC72E5")]
    public interface IPFTrainingHelper
    {
        uint init(string url);
        uint scannow();
        uint test();
    }

    [ClassInterface(ClassInterfaceType.None)]
    [Guid("94059927-594D-4173-88F9-BBB613A3C17F")]
    [ComVisible(true)]
    public class PFTrainingHelper : IPFTrainingHelper
    {
        private const UInt32 s_ok = 0;
        /// <summary>
        /// Same value as the COM E_FAIL HRESULT, just as s_ok matches S_OK.
        /// </summary>
        private const UInt32 s_fail = 0x80004005;
        private IPublicFolderTraining pftrain = null;
        private string url;

        public PFTrainingHelper() { }

        private void createPFTrain(string url)
        {
            try
            {
                
                string lower = url.ToLower();
                IChannel ichannel = null;
                if (lower.StartsWith("ipc"))
                {
                    ichannel = new IpcChannel();
                }
                else
                {
                    ichannel = new TcpChannel();
                }

                // Registering an already registered channel throws; the empty catch ignores that
                // so the proxy is still created.
                ChannelServices.RegisterChannel(ichannel, false);
            }
            catch { }



            
            // GetObject only builds a proxy, so an unreachable server shows up as a failure on the
            // first remote call, not here.
            this.pftrain = (IPublicFolderTraining)Activator.GetObject(typeof(IPublicFolderTraining), url);
           
        }
        
        public UInt32 init( string url)  {
            // Once a proxy exists, init refuses a second call.
            if (pftrain!=null){
                return s_fail;
            }
            try
            {
                createPFTrain(url);
                this.url = url;
                return s_ok;
            }
            catch (Exception)
            {
                pftrain = null;
                return s_fail;
            }

        }

        
        public UInt32 scannow()
        {
            try
            {
                // Before a successful init pftrain is null; the resulting exception is caught and
                // reported as s_fail.
                bool ret = pftrain.ScanNow();
                if (!ret)
                {
                    return s_fail;
                }
            }
            catch (Exception )
            {
                return s_fail;
            }
            return s_ok;
        }
        public UInt32 test()
        {
            try
            {
                bool ret = pftrain.TestConfig();
                if (ret)
                {
                    return s_ok;
                }
                else {
                    return s_fail;
                }
            }
            catch (Exception )
            {
            }
            return s_fail;
        }
        
       
    }
}
