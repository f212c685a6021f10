namespace LANDETRO.Directory.Base
{
    using System;

    /// <summary>
    /// LANDETRO Directory Base error IDs - to allow sub components to reuse cross referenced error ids
    /// these are transparent to the client component calling this
    /// each of the error IDs here might be used to instantiate their objects
    /// </summary>
    [Serializable]
    public enum LANDETRODirectoryError
    {
        // LANDETRODirectoryBase errors          : 1000 - 1999

        /// <summary>
        /// Empty value 
        /// </summary>
        Empty = 0,

        /// <summary>
        /// A generic unknown error - might be used in default if exception object is not assigned with an error
        /// </summary>
        Unknown = 1000,

        /// <summary>
        /// The binding data passed as parameter to a BindToContainer method is incomplete
        /// </summary>
        MissingBindingData = 1001,

        /// <summary>
        /// There was a failure while attempting to create a user object
        /// </summary>
        FailedToCreateUser = 1002,

        /// <summary>
        /// The resource specified could not be found
        /// </summary>
        UserNotFound = 1003,

        /// <summary>
        /// Failed to delete resource from AD.
        /// </summary>
        DeleteOperationFailed = 1004,

        /// <summary>
        /// Failed to bind connection
        /// </summary>
        FailedToBind = 1005,

        /// <summary>
        /// Group object not found based on provided data
        /// </summary>
        GroupNotFound = 1006,

        /// <summary>
        /// Entry object not found based on provided data
        /// </summary>
        EntryNotFound = 1007,

        /// <summary>
        /// Failed to retrieve requested data
        /// </summary>
        FailedToRetrieve = 1008,

        /// <summary>
        /// Failed to delete an element
        /// </summary>
        FailedToDeleteItem = 1009,

        /// <summary>
        /// Failed to add an element
        /// </summary>
        FailedToAddItem = 1010,

        /// <summary>
        /// Failed to save changes
        /// </summary>
        FailedToUpdateItem = 1011,

        /// <summary>
        /// A null value was provided as input
        /// </summary>
        NullValueProvided = 1012,

        /// <summary>
        /// Cannot add to external group
        /// </summary>
        ExternalGroupProvided = 1013,

        /// <summary>
        /// The data provided had errors
        /// </summary>
        InvalidData = 1014,

        /// <summary>
        /// The attempt to reset the user password failed.
        /// </summary>
        FailedToResetPassword = 1015,

        /// <summary>
        /// The user that tries to access could not be verified
        /// </summary>
        AuthenticationFailed = 1016,

        /// <summary>
        /// An invalid operation for the physical type 
        /// </summary>
        NotSupportedOperation = 1017,

        /// <summary>
        /// The attempt to unlock the user account failed.
        /// </summary>
        FailedToUnlockAccount = 1018,

        /// <summary>
        /// An operation was attempted on an account that is locked out.
        /// </summary>
        UserLockedOut = 1019,

        /// <summary>
        /// Operation was attempted on an account that cannot log on due to expired credentials.
        /// </summary>
        UserExpired = 1020,

        /// <summary>
        /// Operation was attempted on an account that must change their password but did not do so.  
        /// </summary>
        UserPasswordMustBeChanged = 1021,

        /// <summary>
        /// Adding a group to itself (directly or indirectly) is not allowed
        /// </summary>
        RecursiveNestingNotAllowed = 1022,

        /// <summary>
        /// The new password specified matches a password in the password history.
        /// </summary>
        PasswordHistConflict = 1023,

        /// <summary>
        /// The specified new password is incorrect for the user. Thrown when the user changes its own pwd
        /// </summary>
        PrincipalPasswordChanged = 1024,

        /// <summary>
        /// Incorrect permissions to allow for administrative operations to be carried out
        /// </summary>
        NotLocalAdministrator = 1025,

        /// <summary>
        /// The userPWd property for the user cannot be changed at this time. Using passwords that are too recent is not allowed.
        /// </summary>
        PasswordTooRecent = 1026,

        /// <summary>
        /// The token passed for a function call is invalid.
        /// </summary>
        TokenInvalid = 1027,

        /// <summary>
        /// The token passed has expired. 
        /// </summary>
        TokenExpired = 1028,

        /// <summary>
        /// The caller could not be verified as a user of the directory
        /// </summary>
        InvalidUser = 1029,

        /// <summary>
        /// The user name or the password is wrong
        /// </summary>
        InvalidUsernameOrPassword = 1030,

        /// <summary>
        /// The password was changed after the identity was issued
        /// </summary>
        PasswordChanged = 1031,

        /// <summary>
        /// The password has expired
        /// </summary>
        PasswordExpired = 1032,

        /// <summary>
        /// The password has not been set yet (it must be set at the next logon)
        /// </summary>
        PasswordNotSet = 1033,

        /// <summary>
        /// The identity or the account has expired
        /// </summary>
        EntryExpired = 1034,
    };

    /// <summary>
    /// LANDETRO Directory Base validation error IDs - to allow sub components to reuse cross referenced error ids
    /// these are transparent to the client component calling this
    /// each of the error IDs here might be returned by password validation
    /// </summary>
    public enum PasswordValidation
    {
        // LANDETRODirectoryBase validations     : 2000 - 2999

        /// <summary>
        /// The new password specified matches a password in the password history.
        /// </summary>
        PasswordHistConflict = 2001,

        /// <summary>
        /// Password is smaller than the minimum length specified in the policy
        /// </summary>
        PasswordTooShort = 2002,

        /// <summary>
        /// Password is greater than the maximum length specified in the policy
        /// </summary>
        PasswordTooLong = 2003,

        /// <summary>
        /// Password is not complex enough as per policy
        /// </summary>
        PasswordNotComplexEnough = 2004,

        /// <summary>
        /// Password does not validate as per policy
        /// </summary>
        PasswordFailedPolicy = 2005,

        /// <summary>
        /// Password is valid for the given policy
        /// </summary>
        PasswordValid = 2006,

        /// <summary>
        /// Password cannot be validated
        /// </summary>
        PasswordCouldNotBeValidated = 2007,
    }
}
