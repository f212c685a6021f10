using System;

namespace MEC.Configuration.Base
{
    public struct LOGSDBSCHEMA
    {
        /// <summary>
        /// Represents <see cref="MEC.ScanLog.SCANDATA.ID"/> in the LOGS table
        /// </summary>
        public const String ID = "LOGS.ID";
        /// <summary>
        /// Represents <see cref="MEC.ScanLog.SCANDATA.MESSAGEID"/> in the LOGS table
        /// </summary>
        public const String MESSAGEID = "LOGS.MESSAGEID";
        /// <summary>
        /// Represents <see cref="MEC.ScanLog.SCANDATA.SCANDATETIMESTR"/> in the LOGS table
        /// </summary>
        public const String SCANDATETIME = "LOGS.SCANDATETIME";
        /// <summary>
        /// Represents <see cref="MEC.ScanLog.SCANDATA.RECIEVEDDATETIMESTR"/> in the LOGS table
        /// </summary>
        public const String RECEIVEDDATETIME = "LOGS.RECEIVEDDATETIME";
        /// <summary>
        /// Represents <see cref="MEC.ScanLog.SCANDATA.SENDER"/> in the LOGS table
        /// </summary>
        public const String SENDER = "LOGS.SENDER";
        /// <summary>
        /// Represents <see cref="MEC.ScanLog.SCANDATA.RECIPIENT"/> in the LOGS table
        /// </summary>
        public const String RECIPIENT = "LOGS.RECIPIENT";
        /// <summary>
        /// Represents <see cref="MEC.ScanLog.SCANDATA.SUBJECT"/> in the LOGS table
        /// </summary>
        public const String SUBJECT = "LOGS.SUBJECT";
        /// <summary>
        /// Represents <see cref="MEC.ScanLog.SCANDATA.SCANRESULT"/> in the LOGS table
        /// </summary>
        public const String SCANRESULT = "LOGS.SCANRESULT";
        /// <summary>
        /// Represents <see cref="MEC.ScanLog.SCANDATA.SCANDIRECTION"/> in the LOGS table
        /// </summary>
        public const String SCANDIRECTION = "LOGS.SCANDIRECTION";
        /// <summary>
        /// Represents <see cref="MEC.ScanLog.SCANDATA.SCANACTION"/> in the LOGS table
        /// </summary>
        public const String SCANACTION = "LOGS.SCANACTION";
        /// <summary>
        /// Represents <see cref="MEC.ScanLog.SCANDATA.SCANACTIONCAT"/> in the LOGS table
        /// </summary>
        public const String SCANACTIONCAT = "LOGS.SCANACTIONCAT";
        /// <summary>
        /// Represents <see cref="MEC.ScanLog.SCANDATA.SCANMODULE"/> in the LOGS table
        /// </summary>
        public const String SCANMODULE = "LOGS.SCANMODULE";
        /// <summary>
        /// Represents <see cref="MEC.ScanLog.SCANDATA.GUID"/> in the LOGS table.
        /// </summary>
        public const String GUID = "LOGS.GUID";
        /// <summary>
        /// Indicates that the message is DKIM signed
        /// </summary>
        public const string DKIMSIGNED = "LOGS.DKIMSIGNED";
    }
}
