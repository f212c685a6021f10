using System;
using System.Data.OleDb;
using MailEssentials.Configuration.Model;

namespace MailEssentials.Configuration.Sections
{
    /// <summary>  
    /// Wraps a tb_contcheck entry in the malware configuration
    /// database.
    /// </summary>
    public class KeywordFilteringRule : ContentFilteringRuleBase
    {
        private ContentCheckingBodyConditions _bodyConditions;
        private ContentCheckingSubjectConditions _subjectConditions;
        
        public KeywordFilteringRule(IConfiguration configuration, Guid id)
            : base(id, "tb_contcheck", "contentchecking", configuration)
        {
        }

        /// <summary>
        /// Check message body for keywords?
        /// </summary>
        public bool CheckBody
        {
            get { return GetValue<bool>("chkbody"); }
            set { SetValue("chkbody", value); }
        }

        /// <summary>
        /// Check message subject for keywords?
        /// </summary>
        public bool CheckSubject
        {
            get { return GetValue<bool>("chksubject"); }
            set { SetValue("chksubject", value); }
        }

        /// <summary> 
        /// Check keywords in message subject as complete words
        /// only (ie. don't match partial words)
        /// </summary>
        public bool CheckWholeWordsInSubject
        {
            get { return GetValue<bool>("wholewordsubj"); }
            set { SetValue("wholewordsubj", value); }
        }

        /// <summary>
        /// Check keywords in message body as complete words only
        /// (ie. don't match partial words)
        /// </summary>
        public bool CheckWholeWordsInBody
        {
            get { return GetValue<bool>("wholeword"); }
            set { SetValue("wholeword", value); }
        }

        /// <summary>
        /// Check for keywords in attached text files?
        /// </summary>
        public bool CheckBodyConditionsInAttachment
        {
            get { return GetValue<bool>("attcheckingmode"); }
            set { SetValue("attcheckingmode", value); }
        }

        /// <summary>
        /// Check keywords in display name
        /// </summary>
        public bool CheckAddressDisplayName
        {
            get { return GetValue<bool>("chkdisplayname"); }
            set { SetValue("chkdisplayname", value); }
        }

        /// <summary>
        /// Block PGPEncrypted emails
        /// </summary>
        public bool BlockPGPEncryptedEmails
        {
            get { return GetValue<bool>("chkpgp"); }
            set { SetValue("chkpgp", value); }
        }

        /// <summary>
        /// Gets object containing information on the list
        /// of keyword checking words in the message body.
        /// </summary>
        public ContentCheckingBodyConditions BodyConditions
        {
            get
            {
                if (_bodyConditions == null)
                {
                    _bodyConditions = new ContentCheckingBodyConditions(this, Configuration);
                    _bodyConditions.Load();
                }

                return _bodyConditions;
            }
        }

        /// <summary>
        /// Gets object containing information on the list
        /// of keyword checking words in the message subject.
        /// </summary>
        public ContentCheckingSubjectConditions SubjectConditions
        {
            get
            {
                if (_subjectConditions == null)
                {
                    _subjectConditions = new ContentCheckingSubjectConditions(this, Configuration);
                    _subjectConditions.Load();
                }

                return _subjectConditions;
            }
        }

        public bool AddBodyCondition(string word, uint rawOperand)
        {
            OleDbConnection connection = Configuration.GetMalwareConfDb();
            using (OleDbCommand cmd = connection.CreateCommand())
            {
                cmd.CommandText = String.Format("INSERT INTO [tb_contcheck_body_list] ([parent_id], [words], [operand]) VALUES (@p0, @p1, @02)"); ;

                cmd.Parameters.Add("@p0", OleDbType.VarChar).Value = Id.ToString("B");
                cmd.Parameters.Add("@p1", OleDbType.VarChar).Value = word;
                cmd.Parameters.Add("@p2", OleDbType.UnsignedInt).Value = rawOperand;

                if (cmd.ExecuteNonQuery() == 0)
                {
                    return false;
                }
                return true;
            }
        }

        public bool AddSubjectCondition(string word, uint rawOperand)
        {
            OleDbConnection connection = Configuration.GetMalwareConfDb();
            using (OleDbCommand cmd = connection.CreateCommand())
            {
                cmd.CommandText = String.Format("INSERT INTO [tb_contcheck_subject_list] ([parent_id], [words], [operand]) VALUES (@p0, @p1, @02)"); ;

                cmd.Parameters.Add("@p0", OleDbType.VarChar).Value = Id.ToString("B");
                cmd.Parameters.Add("@p1", OleDbType.VarChar).Value = word;
                cmd.Parameters.Add("@p2", OleDbType.UnsignedInt).Value = rawOperand;

                if (cmd.ExecuteNonQuery() == 0)
                {
                    return false;
                }
                return true;
            }
        }
    }
}
