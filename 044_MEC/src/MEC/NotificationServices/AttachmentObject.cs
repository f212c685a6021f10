/*
 * Wraps one attachment held by an IAttManage subsystem, identified by the instance number that
 * AddAttachment returns; every write, flush and header access forwards that number, and Dispose
 * hands it back through FreeInstance.
 */
#region Using directives

using System;
using System.Xml.Serialization;
using MEC.NotificationServices;
using LANDETRO.MimeCOM;

#endregion

namespace MEC.NotificationServices
{
    public class AttachmentObject : IDisposable
    {
        protected int _iInstance = -1;
        protected IAttManage _attSubsystem = null;


        internal AttachmentObject(IAttManage attSubsystem, int iMsgInstance, string sContentType, string sFileName)
        {
            _attSubsystem = attSubsystem;
            _iInstance = _attSubsystem.AddAttachment(iMsgInstance, sContentType, sFileName);

        }

        public void Write(string sData)
        {
            _attSubsystem.Write(_iInstance, sData);
        }

        public void Write(string sData, bool bWriteLine)
        {
            _attSubsystem.Write(_iInstance, sData, bWriteLine);
        }

        public void Write(byte[] byData)
        {
            _attSubsystem.Write(_iInstance, byData);
        }

        public void Flush()
        {
            _attSubsystem.Flush(_iInstance);
        }

        /// <summary>
        /// Header reads and writes go straight to the subsystem by instance number; nothing is
        /// cached on this object.
        /// </summary>
        public string this[string sHeader]
        {
            get
            {
                return _attSubsystem.GetAttHeader(_iInstance, sHeader);
            }
            set
            {
                _attSubsystem.SetAttHeader(_iInstance, sHeader, value);
            }
        }

        /// <summary>
        /// Frees only this attachment's instance number, not the subsystem object itself.
        /// </summary>
        public void Dispose()
        {
            _attSubsystem.FreeInstance(_iInstance);
        }
    }
}
