namespace MEC.Configuration.Base
{
    public enum SpamDigestFrequency { Daily = 1, Weekly = 2, Monthly = 3 }
    public enum SpamDigestSendToList { SendOnlyToUsersInList = 1, SendAllUserExceptList = 2 }
    //monday 1, sunday 7    
    public enum SpamDigestWeekFrequency { Monday = 1, Tuesday, Wednesday, Thursday, Friday, Saturday, Sunday }
    public enum Store { USE_MACHINE_STORE = 1, USE_USER_STORE }

    public enum SenderPolicyBlockLevel { Null, High, Medium, Low, Never }
};
