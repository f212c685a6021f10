/*
 * Holds a list of user IDs with a cursor that starts before the first entry. Next moves the cursor
 * forward and hands back at most one ID, Skip moves it without reading, and Reset puts it back
 * before the start.
 */
using System;
using System.Collections.Generic;

namespace MEC.ConfigurationServices
{
    [Serializable]
    public class NEnumGUsers
        {
        private int userIndex = -1;

        public List<string> UserIds
            {
            get { return userIds; }
            set { userIds = value; }
            }

        private List<string> userIds = new List<string>();

        public void Clone(ref NEnumGUsers ppenum)
            {
            if (ppenum == null)
                ppenum = new NEnumGUsers();
            // The clone gets its own copy of the list and the same cursor, so advancing one leaves
            // the other untouched.
            ppenum.UserIds = new List<string>(UserIds);
            ppenum.userIndex = userIndex;
            }

        public void Next(int celt, string[] rgelt, ref int pceltFetched)
            {
            userIndex += celt;
            // From -1, Next(1) moves to 0; with two IDs, 2 >= 1 holds, so the first ID is returned
            // and one is reported fetched.
            if (UserIds.Count >= userIndex + 1)
                {
                rgelt[0] = userIds[userIndex];
                pceltFetched = 1;
                }
            else
                pceltFetched = 0;
            }

        public void Reset()
            {
            userIndex = -1;
            }

        public void Skip(int celt)
            {
            userIndex += celt;
            }
        
        }
}
