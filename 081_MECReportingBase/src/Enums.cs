using System;

namespace MEC.Reporting.Base
{
    public enum REPORTDB { FIREBIRD, MSSQL, UNKNOWN };
    [Serializable]
    public enum FILETYPE { Xlsx, Rtf, Mht, Html, Csv, Png, Image, Pdf, None };
    [Serializable]
    public enum REPORTTYPE { EmailDirectionGraph, EmailsBlocked, EmailsBlockedGraph, EmailDirection, UserReport, LocalEmailReport, SpamFilterReport, SpamFilterGraph, None };
    [Serializable]
    public enum USERTYPE { Recipient = 1, Sender, Both, None };
    [Serializable]
    public enum FILTER_RANGE { Custom, Today, Yesterday, Last_7_days, Last_30_days, None };
    [Serializable]
    public enum FILTER_DIRECTION { AllDirections = -1, Inbound, Outbound, Internal, None, Mixed };
    [Serializable]
    public enum FILTER_GROUP { Day, Week, Month, Year, None };
    [Serializable]
    public enum PROGRESS { Idle, InProgress, Done, Failed };
    [Serializable]
    public enum UcrResult { OutOfMemory, Idle, InProgress, Done, Failed };

    public enum ANTISPAM
    {
        BLACK_LIST_A = 1,
        HEADER_CHECKING = 2,
        KEYWORD_CHECKING = 3,
        BAYESIAN = 4,
        IP_DNS_BLOCKLIST = 5,
        SPF = 6,
        DIRECTORY_HARVESTING = 7,
        URI_BLOCKLIST = 8,
        NEW_SENDERS = 9,
        ANTI_PHISPHING = 10,
        SPAMRAZER = 11,
        GREY_LIST = 12,
        ANTI_SPOOFING = 13,
        BLACK_LIST_B = 14,
        IP_BLOCKLIST = 16,
        LANGUAGE_ANALYZER = 30
    }
}
