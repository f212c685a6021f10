/*
 * Enums for spam digest schedules and recipient lists, a machine or user store choice, and sender
 * policy block levels, with alias members reusing existing values.
 */
namespace MEC.Configuration.Base
{
    public enum SpamDigestFrequency { Daily = 1, Weekly = 2, Monthly = 3, daily = Daily, weekly = Weekly, monthly = Monthly }
    public enum SpamDigestSendToList { SendOnlyToUsersInList = 1, SendAllUserExceptList = 2, ArchivingSendTo_Only = SendOnlyToUsersInList, ArchivingSendTo_Except = SendAllUserExceptList }
    //monday 1, sunday 7    
    public enum SpamDigestWeekFrequency { Monday = 1, Tuesday, Wednesday, Thursday, Friday, Saturday, Sunday }
    public enum Store { USE_MACHINE_STORE = 1, USE_USER_STORE }

    /// <summary>
    /// DEFAULT equals Medium (2) and DISABLED equals Never (4), so each alias compares equal to its
    /// target.
    /// </summary>
    public enum SenderPolicyBlockLevel { Null, High, Medium, Low, Never, DISABLED = Never, DEFAULT = Medium, SOFTBLOCK = Low, ALLANDSOFTBLOCK = High, EFF_Fail = High, EFF_Neutral = Low }
};
