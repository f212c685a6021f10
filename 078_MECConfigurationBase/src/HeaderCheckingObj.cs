using System;
using System.Collections.Generic;

namespace MEC.Configuration.Base
{
    /// <summary>
    /// Header Checking object
    /// Contains various header checking settings
    /// </summary>
    [Serializable]
    public class HeaderCheckingObj
    {
        private List<HeaderCheckingLangauage> languages = new List<HeaderCheckingLangauage>();
        private GenericActionsObj actions = new GenericActionsObj();
        private Dictionary<int, string> emailExcludeList = new Dictionary<int, string>();

        /// <summary>
        /// True if this options is enabled, false otherwise
        /// </summary>
        public bool IsBlockMailThatUseLanguage { get; set; }

        /// <summary>
        /// Represent one of the two radio buttons on the Advances --> Header tab-->Check if email uses this language section
        /// </summary>
        public LanguageListBlockingType LanguageListBlockingType { get; set; }

        /// <summary>
        /// Contains the list of languages to block.
        /// </summary>
        public List<HeaderCheckingLangauage> Languages
        {
            get { return languages; }
            set { languages = value; }
        }

        /// <summary>
        /// Object which contains all Actions --> Actions page information for the Header checking feature
        /// </summary>
        public GenericActionsObj Actions
        {
            get { return actions; }
            set { actions = value; }
        }

        /// <summary>
        /// True if the Check Email Header Contains Empty MIMEFrom in enabled, false otherwise
        /// </summary>
        public bool IsCheckEmailHeaderContainsEmptyMIMEFrom { get; set; }

        /// <summary>
        /// True if the Check Email Header Contains Malformed MIMEFrom in enabled, false otherwise
        /// </summary>
        public bool IsCheckEmailHeaderContainsMalformedMIMEFrom { get; set; }

        /// <summary>
        /// True if the Maximum number of recipients limit checkbox is checked, false otherwise
        /// </summary>
        public bool IsMaximumNumberOfRecipientsLimit { get; set; }

        /// <summary>
        /// Maximum number of recipients in email
        /// </summary>
        public int MaximumNumberOfRecipientsLimit { get; set; }

        /// <summary>
        /// True if Mark Email With Different SMTPMIMETo is enabled, false otherweise
        /// </summary>
        public bool IsMarkEmailWithDifSMTPMIMETo { get; set; }

        /// <summary>
        /// True if Check HTML if it contains remote images only. in enabled, false otherweise
        /// </summary>
        public bool IsCheckEmailContainsRemoteImagesOnly { get; set; }

        /// <summary>
        /// Minimum HTML body size
        /// </summary>
        public int MinimumHTMLBodySize { get; set; }

        /// <summary>
        /// True if Verify the From address is a valid sender, false otherweise
        /// </summary>
        public bool IsVerifySenderValid { get; set; }

        /// <summary>
        /// True if Check maximum numbers allowed in From text box fields at the begining of it checkbox is checkd
        /// </summary>
        public bool IsCheckMaximumNumbersAllowedInFrom { get; set; }

        /// <summary>
        /// Maximum numbers allowed in From text box fields at the begining of it
        /// </summary>
        public int MaximumNumbersAllowedInFrom { get; set; }

        /// <summary>
        /// True to check if email contains IP encoded addressed, false otherwise
        /// </summary>
        public bool IsCheckEmailContainsIPEncodedAddressed { get; set; }

        /// <summary>
        /// True to check if email contains GIF, false otherwise
        /// </summary>
        public bool IsCheckEmailContainsGIF { get; set; }

        /// <summary>
        /// True to check if email contains AttachSpam, false otherwise
        /// </summary>
        public bool IsCheckEmailContainsAttachSpam { get; set; }

        /// <summary>
        /// True to Check Email Subject Contains First Part Of Exclude List, false otherwise
        /// </summary>
        public bool IsCheckEmailSubjectContainsFirstPartOfExcludeList { get; set; }

        /// <summary>
        /// True to Mark Email With Different SMTPMIMEFrom, false otherwise
        /// </summary>
        public bool IsMarkEmailWithDifSMTPMIMEFrom { get; set; }

        public Dictionary<int, string> EmailExcludeList
        {
            get { return emailExcludeList; }
            set { emailExcludeList = value; }
        }
    }
}
