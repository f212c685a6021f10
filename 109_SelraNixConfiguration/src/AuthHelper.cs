/*
 * Maintains the user list of a configuration rule through its user enumerator. DeletedUsers
 * removes every enumerated user absent from a supplied list, and UserExists reports whether a name
 * is enumerated. Each method opens the enumerator with EnumUsers, walks it with MoveNext and
 * CurrentUser, and closes it.
 */
using System;
using System.Collections;
using MEC.ConfigurationServices;

namespace SelraNix.Configuration
{
    public class AuthHelper
    {
        public static void DeletedUsers(ArrayList users, IRule landetroRule)     //deletes users missing from the list from the configuration
        {
            if (users == null)
            {
                throw new System.ArgumentNullException("users");
            }
            if (landetroRule == null)
            {
                throw new ArgumentNullException("landetroRule");
            }

            //delete the saved users that are no longer in the list
            IEnumUsers Enumerator = landetroRule.EnumUsers();
           
            while (Enumerator.MoveNext())
            {   
                string txt = Enumerator.CurrentUser;              
               
                // ArrayList.Contains uses Equals, so this match is case-sensitive, unlike the
                // ordinal ignore-case match in UserExists.
                if (!users.Contains(txt))
                {
                    landetroRule.DeleteUser(txt);
                }
            }
            Enumerator.Close();
        }



        /// <summary>
        /// Blank or whitespace names throw ArgumentException before the rule is touched.
        /// </summary>
        public static bool UserExists(string user, IRule landetroRule)     //checks whether a user exists in the configuration
        {
            if (String.IsNullOrWhiteSpace(user))
            {
                throw new System.ArgumentException("User should not be null or white space");
            }

            if (landetroRule == null)
            {
                throw new ArgumentNullException("landetroRule");
            }

            bool userFound = false;
            IEnumUsers enumerator = landetroRule.EnumUsers();
           
            // The loop stops after the first case-insensitive match, so 'Admin' matches a stored
            // 'ADMIN'.
            while (enumerator.MoveNext() && userFound == false)
            {
                string currentUser = enumerator.CurrentUser;
                if (currentUser.Equals(user, StringComparison.OrdinalIgnoreCase))
                {
                    userFound = true;
                }
            }
            enumerator.Close();

            return userFound;
        }
    }
}
