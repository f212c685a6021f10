namespace LANDETRO.Directory.Data
{
    /// <summary>
    /// WCD Service error IDs - to allow sub components to reuse cross referenced error ids
    /// these are transparent to the client component calling this
    /// </summary>
    public enum WCFError
    {
        // WCD: LANDETRODirectoryData            : 6101 - 6150

        /// <summary>
        /// Empty value 
        /// </summary>
        Empty = 0,

        /// <summary>
        /// A generic unknown error - might be used in default if exception object is not assigned with an error
        /// </summary>
        Unknown = 6101,

        /// <summary>
        /// WCD Initialization failed after all retries 
        /// </summary>
        InitRetriesFailed = 6102,

        /// <summary>
        /// WCD Settings (all or partially) could not be loaded
        /// </summary>
        SettingsLoadFailed = 6103,

        /// <summary>
        /// WCD assembly being loaded was not found
        /// </summary>
        AssemblyNotFound = 6104,

        /// <summary>
        /// WCD type being loaded was not found in the assembly or was not assignable
        /// </summary>
        TypeNotFound = 6105,

        /// <summary>
        /// WCD type loaded was not supported because its not implementing a valid class/interface
        /// </summary>
        TypeNotSupported = 6106,

        /// <summary>
        /// WCD initialization failed
        /// </summary>
        InitFailed = 6107,

        /// <summary>
        /// WCD Service publish failed
        /// </summary>
        PublishFailed = 6108,
        
        /// <summary>
        /// WCD could not get the endpoint from the wrapped WCF. Applies to application domain and security server modes
        /// </summary>
        EndPointReferenceNotFound = 6109,

        /// <summary>
        /// WCD WCF app config file was not found
        /// </summary>
        WCFClientSettingsFileNotFound = 6110,

        /// <summary>
        /// WCD could not assign the principal identity to the initialized DirectorySchema 
        /// </summary>
        PrincipalIdentityNotSet = 6111,

        /// <summary>
        /// WCD could not assign the principal token to the initialized DirectorySchema 
        /// </summary>
        PrincipalCouldNotBeSet = 6112,
    };
}
