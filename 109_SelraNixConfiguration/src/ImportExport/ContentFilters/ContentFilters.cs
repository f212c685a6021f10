using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using MEC.ConfigurationServices;
using System.ComponentModel;
using System.Security.Cryptography;

namespace SelraNix.Configuration.ImportExport.ContentFilters
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3761.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute("keywordRule", Namespace = "", IsNullable = false)]
    public partial class KeywordRule : IDefaultSetter
    {
        public System.Nullable<bool> enabled;

        public System.Nullable<int> priority;

        [System.Xml.Serialization.XmlElementAttribute(Order = 0)]
        public string displayName;

        [System.Xml.Serialization.XmlElementAttribute(Order = 3)]
        public CheckEmail checkEmail;

        [System.Xml.Serialization.XmlElementAttribute(Order = 7)]
        public Action action;

        [System.Xml.Serialization.XmlElementAttribute(Order = 12)]
        public LogRuleOccuranceToFile logRuleOccuranceToFile;

        [System.Xml.Serialization.XmlElementAttribute(Order = 13)]
        public NotificationOptions notificationOptions;

        [System.Xml.Serialization.XmlElementAttribute(Order = 14)]
        public UserFilterType userFilter;

        [System.Xml.Serialization.XmlElementAttribute(Order = 15)]
        public BodyConditions bodyConditions;

        [System.Xml.Serialization.XmlElementAttribute(Order = 16)]
        public SubjectConditions subjectConditions;

        [XmlAttribute("blockPgpEncryptedEmail", Form = XmlSchemaForm.Unqualified)]
        public System.Nullable<bool> blockPgpEncryptedEmail;

        public void SetDefaultValue()
        {
            priority = 1;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3761.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public partial class CheckEmail : IDefaultSetter
    {

        public System.Nullable<bool> checkInbound;

        public System.Nullable<bool> checkOutbound;

        public System.Nullable<bool> checkInternal;

        public void SetDefaultValue()
        {
            checkInbound = false;
            checkOutbound = false;
            checkInternal = false;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3761.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public partial class Action : IDefaultSetter
    {

        public System.Nullable<bool> quarantineEmail;

        public System.Nullable<bool> sendQuarantineNotification;

        public System.Nullable<bool> deleteEmail;

        public System.Nullable<bool> enableAction;

        public System.Nullable<bool> sendSanitizedEmail;

        public MoveToFolderAction moveToFolder;

        public void SetDefaultValue()
        {
            quarantineEmail = false;
            deleteEmail = false;
            enableAction = false;
            sendQuarantineNotification = false;
            sendSanitizedEmail = false;
            moveToFolder = new MoveToFolderAction();
            moveToFolder.SetDefaultValue();
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3761.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public partial class MoveToFolderAction : IDefaultSetter
    {

        public System.Nullable<bool> enabled;

        public string folder;

        public void SetDefaultValue()
        {
            enabled = false;
            folder = String.Empty;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3761.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public partial class LogRuleOccuranceToFile
    {
        public bool logToFile;

        public string logFile;
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3761.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public partial class NotificationOptions : IDefaultSetter
    {

        public System.Nullable<bool> administrator;

        public System.Nullable<bool> user;

        public void SetDefaultValue()
        {
            administrator = false;
            user = false;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3761.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public partial class UserFilterType : IDefaultSetter
    {

        public System.Nullable<ListUsageType> userFilteringOption;

        [System.Xml.Serialization.XmlArrayItemAttribute("user", IsNullable = false)]
        public UserExtensionList userExtensionList = new UserExtensionList();

        public void SetDefaultValue()
        {
            userFilteringOption = ListUsageType.IncludeItemsInList;
            userExtensionList.entry = new List<string>();
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3761.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public partial class BodyConditions : IDefaultSetter
    {
        public bool blockEmails;

        [System.Xml.Serialization.XmlArrayItemAttribute("keyword", IsNullable = false)]
        public KeywordConditionList keywordConditionList = new KeywordConditionList();

        public System.Nullable<bool> applyConditionsToAttachments;

        public System.Nullable<bool> matchWholeWordsOnly;

        public System.Nullable<ListUsageType> attachmentFilteringOption;

        [System.Xml.Serialization.XmlArrayItemAttribute("extension", IsNullable = false)]
        public AttachmentExtensionList attachmentExtensionList = new AttachmentExtensionList();

        public void SetDefaultValue()
        {
            matchWholeWordsOnly = false;
            applyConditionsToAttachments = false;
            attachmentFilteringOption = ListUsageType.ExcludeItemsInList;
            attachmentExtensionList.SetDefaultValue();
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3761.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public partial class SubjectConditions : IDefaultSetter
    {

        public bool blockEmails;

        [System.Xml.Serialization.XmlArrayItemAttribute("keyword", IsNullable = false)]
        public KeywordConditionList keywordConditionList = new KeywordConditionList();

        public System.Nullable<bool> matchWholeWordsOnly;

        public System.Nullable<bool> checkDisplayName;

        public void SetDefaultValue()
        {
            matchWholeWordsOnly = false;
            checkDisplayName = false;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3761.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public partial class AdvancedContentFilteringRule
    {

        public System.Nullable<bool> enabled;

        public System.Nullable<int> priority;

        [System.Xml.Serialization.XmlElementAttribute(Order = 0)]
        public string displayName;

        [System.Xml.Serialization.XmlElementAttribute(Order = 4)]
        public CheckEmail checkEmail;

        [System.Xml.Serialization.XmlElementAttribute(Order = 6)]
        public AdvanceCondition advanceCondition;

        [System.Xml.Serialization.XmlElementAttribute(Order = 7)]
        public Action action;

        [System.Xml.Serialization.XmlElementAttribute(Order = 8)]
        public LogRuleOccuranceToFile logRuleOccuranceToFile;

        [System.Xml.Serialization.XmlElementAttribute(Order = 9)]
        public NotificationOptions notificationOptions;

        [System.Xml.Serialization.XmlElementAttribute(Order = 10)]
        public UserFilterType userFilter;
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3761.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public partial class AdvanceCondition
    {

        public EmailComponentType Component;

        public string SearchValue;

        public AdvanceFilterOperatorType Operator;
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public partial class UserExtensionList : BaseList, IDefaultSetter
    {   
        public void SetDefaultValue()
        {
            entry = new List<string>();
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public partial class KeywordConditionList : BaseList, IDefaultSetter
    {
        public void SetDefaultValue()
        {
            entry = new List<string>();
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public partial class AttachmentExtensionList : BaseList , IDefaultSetter
    {      
        public void SetDefaultValue()
        {
            entry = new List<string>();
        }        
    }

}
