using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.InteropServices;
using System.Data.SqlServerCe;


namespace NPWLBL_DBHandler
{
   
    [ComVisible(true)]
    [Guid("7CD6D21C-A7DE-11E0-BD6C-41394824019B")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IPWLBL_DBHandler
    {

        bool IsSyncAgentEnabled { get; set; }

        bool Init();
        bool Init(string ConfigDir);
        void Uninit();

        /// <summary>
        /// Add the given email to the blacklist of a specific user
        /// </summary>
        /// <param name="userEmail">Email address of the owner whose blacklist will have an email added</param>
        /// <param name="emailToBlacklist">Email address to add to blacklist</param>
        bool AddToBlacklist(string userEmail, string emailToBlacklist);

        /// <summary>
        /// Add the given email to the whitelist of a specific user
        /// </summary>
        /// <param name="userEmail">Email address of the owner whose whitelist will have an email added</param>
        /// <param name="emailToWhitelist">Email address to add to whitelist</param>
        bool AddToWhitelist(string userEmail, string emailToWhitelist);

        bool DeleteFromWhitelist(string userEmail, string emailToRemove);
        bool DeleteFromBlacklist(string userEmail, string emailToRemove);

        /// <summary>
        /// Retrieve a user's email addresses that are blacklisted
        /// </summary>
        /// <param name="email">The user's email address</param>
        /// <returns>DataTable containing both the email address and whether it is a wildcard blacklist</returns>
        DataTable GetBlacklistedEmails(string email);

        /// <summary>
        /// Get a dictionary of all the blacklisted emails in the db   
        /// </summary>
        /// <param name="pageNumber">The page number that will be returned</param>
        /// <param name="pageSize">The number of entries to fill one page with</param>
        /// <returns>The dictionary containing the entire blacklist in the db. Key to the dictionary is the
        /// blacklist owner and value is the List of blacklisted emails</returns>
        Dictionary<string, List<string>> GetBlacklistedEmails(int pageNumber, int pageSize); 

        /// <summary>
        /// Get a list of blacklisted emails 
        /// </summary>
        /// <param name="emailOrSid">The owner of the list or sid, if empty, all entries are returned</param>
        /// <param name="pageNumber">The page number that will be returned</param>
        /// <param name="pageSize">The number of entries to fill one page with</param>
        /// <returns>The list of blacklisted emails</returns>
        List<string> GetBlacklistedEmails(string emailOrSid, int pageNumber, int pageSize);

        /// <summary>
        /// Retrieve a user's email addresses that are whitelisted
        /// </summary>
        /// <param name="email">The user's email address</param>
        /// <returns>DataTable containing both the email address and whether it is a wildcard whitelist</returns>
        DataTable GetWhitelistedEmails(string email);

        /// <summary>
        /// Get a dictionary of all the whitelisted emails in the db  
        /// </summary>
        /// <param name="pageNumber">The page number that will be returned</param>
        /// <param name="pageSize">The number of entries to fill one page with</param>
        /// <returns>The dictionary containing the entire whitelist in the db. Key to the dictionary is the
        /// whitelist owner and value is the List of whitelisted emails</returns>
        Dictionary<string, List<string>> GetWhitelistedEmails(int pageNumber, int pageSize);      

        /// <summary>
        /// Get a list of whitelisted emails 
        /// </summary>
        /// <param name="emailOrSid">The owner of the list or sid, if empty, all entries are returned</param>
        /// <param name="pageNumber">The page number that will be returned</param>
        /// <param name="pageSize">The number of entries to fill one page with</param>
        /// <returns>The list of whitelisted emails</returns>
        List<string> GetWhitelistedEmails(string emailOrSid, int pageNumber, int pageSize);

        /// <summary>
        /// Retrieve the number of blacklisted mail in the DB
        /// </summary>
        /// <returns>Total number of blacklisted mail in the DB</returns>
        int GetNumberOfBlacklistedEmails();

        /// <summary>
        /// Retrieve the number of blacklisted mail in the DB for an email address
        /// </summary>
        /// <param name="email">The user's email address</param>
        /// <returns>Total number of blacklisted mail for specified email</returns>
        int GetNumberOfBlacklistedEmails(string email);

        /// <summary>
        /// Retrieve the number of whitelisted mail in the DB
        /// </summary>
        /// <returns>Total number of whitelisted mail in the DB</returns>
        int GetNumberOfWhitelistedEmails();

        /// <summary>
        /// Retrieve the number of whitelisted mail in the DB for an email address
        /// </summary>
        /// <returns>Total number of whitelisted mail for specified email</returns>
        int GetNumberOfWhitelistedEmails(string email);

        /// <summary>
        /// Check if the specified email address is blacklisted for the specified user
        /// </summary>
        /// <param name="userEmail">The user whose blacklist will be checked</param>
        /// <param name="emailToCheck">The email to check against the user's blacklist</param>
        /// <returns>True if email is blacklisted by the specified user, otherwise false</returns>        
        bool IsEmailBlacklisted(string userEmail, string emailToCheck);

        /// <summary>
        /// Check if the specified email address is blacklisted for the specified user
        /// </summary>
        /// <param name="userEmail">The user whose blacklist will be checked</param>
        /// <param name="emailToCheck">The email to check against the user's blacklist</param>
        /// <returns>True if email is blacklisted by the specified user, otherwise false</returns>
        bool IsEmailBlacklisted(string userEmail, string emailToCheck, bool wildCardCheck);

        /// <summary>
        /// Check if the specified email address is whitelisted for the specified user
        /// </summary>
        /// <param name="userEmail">The user whose whitelist will be checked</param>
        /// <param name="emailToCheck">The email to check against the user's whitelist</param>
        /// <returns>True if email is whitelisted by the specified user, otherwise false</returns>        
        bool IsEmailWhitelisted(string userEmail, string emailToCheck);

        /// <summary>
        /// Check if the specified email address is whitelisted for the specified user
        /// </summary>
        /// <param name="userEmail">The user whose whitelist will be checked</param>
        /// <param name="emailToCheck">The email to check against the user's whitelist</param>
        /// <returns>True if email is whitelisted by the specified user, otherwise false</returns>
        bool IsEmailWhitelisted(string userEmail, string emailToCheck, bool wildCardCheck);
        
        /// <summary>
        /// Get the whole list
        /// </summary>
        /// <returns>The dictionary containing the entire whitelist in the db. Key to the dictionary is the
        /// sid of the user whoms whitelist it is and val is the list entries contained in the user's whitelist</returns>
        Dictionary<string, List<string>> GetAllWhitelist();

        /// <summary>
        /// Get the whole list
        /// </summary>
        /// <returns>The dictionary containing the entire blacklist in the db. Key to the dictionary is the
        /// sid of the user whoms blacklist it is and val is the list entries contained in the user's blacklist</returns>
        Dictionary<string, List<string>> GetAllBlacklist();


        /// <summary>
        /// Gets all the SID's that have an entry into the blacklist or
        /// whitelist table of the database.
        /// </summary>
        List<string> GetAllSIDs();

        /// <summary>
        /// Gets all the SID's from the blacklist table of the database.
        /// </summary>
        List<string> GetBlacklistSIDs();

        /// <summary>
        /// Gets all the SID's from the whitelist table of the database.
        /// </summary>
        List<string> GetWhitelistSIDs();


        bool ExportPWLBL();

        bool ImportPWLBL();

        bool MergePWLBL(string virtualDirectory);

    }   
}
