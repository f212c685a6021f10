/*
 * Holds the settings for user quarantine reports, including a schedule made of string rows and a
 * list of email entries, each with an action.
 */
using System;
using System.Collections.Generic;

namespace MEC.Configuration.Base
{
    [Serializable]
    public class QuarantineSettingsUserSettingsObj
    {
        private string[] _sendUserQuarantineSchedule;
        /// <summary>
        /// The schedule starts as seven strings, each twenty-four '0' characters long. The setter
        /// takes any array without checking its length.
        /// </summary>
        public QuarantineSettingsUserSettingsObj()
        {
            _sendUserQuarantineSchedule = new string[7];
            for (int d = 0; d < 7; d++)
            {
                _sendUserQuarantineSchedule[d] = "000000000000000000000000";
            }
        }
        public bool SendUserQuarantineReports { get; set; }
        public string[] SendUserQuarantineSchedule
        {
            get { return _sendUserQuarantineSchedule; }
            set { _sendUserQuarantineSchedule = value; }
        }
        public int UserToReceiveReport { get; set; }
        /// <summary>
        /// Emails is not set by the constructor and stays null until it is assigned.
        /// </summary>
        public List<EmailList> Emails { get; set; }
        public string QuarantineUrl { get; set; }
    }
    [Serializable]
    public class EmailList
    {
        public EmailList()
        {
            this.ActionToDo = EmailAction.None;
        }
        /// <summary>
        /// Unlike the parameterless constructor, this one does not set ActionToDo to
        /// EmailAction.None, so it stays at the enum's default value.
        /// </summary>
        public EmailList(string email)
        {
            EmailAddress = email;
        }
        public EmailList(EmailAction action, string email)
        {
            this.ActionToDo = action;
            this.EmailAddress = email;
        }
        public EmailAction ActionToDo { get; set; }
        public string EmailAddress { get; set; }
    }
}
