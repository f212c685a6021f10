using System;
using System.Runtime.InteropServices;
namespace MEC.Configuration.Base
{
    public enum SCANDIRECTION
    {
        INBOUND,
        OUTBOUND,
        INTERNAL,
        DOWNLOADED,
        MIXED,
        UNKNOWN
    }

    public enum SCANRESULT
    {
        SMTP_ERR,
        SMTP_BLK,
        MSEC_ERR,
        MSEC_BLK,
        ME_ERR,
        ME_BLK,
        SUCCESS
    }
    [Flags]
    public enum SCANACTION
    {
        FAILED = 0,
        DELETE = 1,
        MOVE_TO_INBOX = 512,
        MOVE_TO_EXCHANGE_FOLDER = 4,
        MOVE_TO_JUNK = 16,
        SAVE_TO_FOLDER = 2,
        FORWARD_EMAIL = 8,
        MOVE_TO_QUARANTINE = 2048,
        DELAY_TRANSMISSION = 4096,
        MS365_PASSTHROUGH_QUARANTINE = 8192,
        TAG_SUBJECT = 32,
        ADD_BLOCK_REPORT = 1024,
        WRITE_CSV_RECORD = 64,
        SEND_FAKE_NDR = 128,
        WHITELISTED = 256,
    }

    public enum SCANACTIONCAT
    {
        OK,
        QUARANTINED,
        BLOCKED,
        FAILED
    }

    [ComVisible(true)]
    public enum SCANMODULE
    {
        NONE = -1,
        ZENVIVIO = 0,
        BITDEFENDER = 1,
        KASPERSKKY = 2,
        AVIRA = 3,
        MCAFEE = 4,
        TROJAN = 5,
        EMAIL_EXPLOIT = 6,
        SPAMRAZER = 7,
        ANTIPHISHING = 8,
        DH = 9,
        EMAIL_BLOCKLIST = 10,
        IPDNS = 11,
        URIDNS = 12,
        SPF = 13,
        GREYLIST = 14,
        HEADER_CHECKING = 15,
        BAYES = 16,
        WHITELIST = 17,
        KEYWORD_FILTER = 18,
        ATTACHMENT_FILTER = 19,
        DECOMPRESSION = 20,
        ADV_CONTENT_FILTER = 21,
        NEW_SENDERS = 22,
        HTML_SANITIZER = 23,
        KeyCheck = 24,
        VirusScanningEngine = 25,
        AntiSpoofing = 26,
        PersonalBlocklist = 27,
        PersonalWhitelist = 28,
        IPBlocklist = 29,
        LanguageDetection = 30,
        SOPHOS = 31
    }
};
