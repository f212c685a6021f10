using System;

namespace MailEssentials.Configuration.Model
{
    /// <summary>
    /// Lists possible antispam actions that can be taken.
    /// </summary>
    [Flags]
    public enum AntispamAction
    {
        Failed = 0,
        Delete = 1,
        MoveToInbox = 1 << 9,
        MoveToExchangeFolder = 1 << 2,
        MoveToJunk = 1 << 4,
        SaveToFolder = 1 << 1,
        ForwardEmail = 1 << 3,
        MoveToQuarantine = 1 << 11,
        DelayTransmission = 1 << 12,
        TagSubject = 1 << 5,
        AddBlockReport = 1 << 10,
        WriteCsvRecord = 1 << 6,
        SendFakeNdr = 1 << 7,
        Whitelisted = 1 << 8
    }

    public enum AntispamActionTagPosition
    {
        PrependToSubject = 0,
        AppendToSubject = 1
    }

    /// <summary>
    /// The MailEssentials database locations
    /// </summary>
    public enum MailEssentialsDatabase
    {
        AntispamConfiguration,
        MalwareConfiguration,
        ReportingConfiguration
    }

    public enum MalwareAction
    {
        Quarantine = 0,
        Delete,
        DeleteAttachmentOnly,
        MoveToDirectory,
        MoveToPublicFolder,
        SkipModules,
        TagAndDeliver,
        MoveToQuarantine = Quarantine
    }

    /// <summary>
    /// Determines how the primary key is generated.
    /// </summary>
    public enum PrimaryKeyType
    {
        /// <summary>Identity type (auto-increment depending on the DB)</summary>
        Identity,
        HiLo,
        Max,
        /// <summary>Assumes manual primary key assignment (set it in code before saving!)</summary>
        Manual
    }

    public enum ReportingBackendType
    {
        [Obsolete]
        MicrosoftAccessDb,
        MircosoftSqlServerDb,
        FirebirdDb,
        // spellings the reporting parts (018, 022, 039) use
        SqlServer = MircosoftSqlServerDb, MsSql = MircosoftSqlServerDb, MsSQL = MircosoftSqlServerDb, SQLServer = MircosoftSqlServerDb,
        Firebird = FirebirdDb, FirebirdDatabase = FirebirdDb,
        // the Access back end is no longer written to: reporting has no database
        Disabled = MicrosoftAccessDb
    }
}
