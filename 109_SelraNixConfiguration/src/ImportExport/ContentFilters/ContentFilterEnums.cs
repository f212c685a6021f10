namespace SelraNix.Configuration.ImportExport.ContentFilters
{
    #region enums

    public enum EmailComponentType
    {

        [System.Xml.Serialization.XmlEnumAttribute("Headers")]
        Headers,

        [System.Xml.Serialization.XmlEnumAttribute("Subject")]
        Subject,

        [System.Xml.Serialization.XmlEnumAttribute("Body")]
        Body,

        [System.Xml.Serialization.XmlEnumAttribute("Attachment Name")]
        Attachment_Name,

        [System.Xml.Serialization.XmlEnumAttribute("Attachment Content")]
        Attachment_Content,
    }

    public enum AdvanceFilterOperatorType
    {

        [System.Xml.Serialization.XmlEnumAttribute("Starts With")]
        Starts_With,

        [System.Xml.Serialization.XmlEnumAttribute("Ends With")]
        Ends_With,

        [System.Xml.Serialization.XmlEnumAttribute("Contains")]
        Contains,

        [System.Xml.Serialization.XmlEnumAttribute("Matches Exactly")]
        Matches_Exactly,

        [System.Xml.Serialization.XmlEnumAttribute("Matches Regex")]
        Matches_Regex,
    }

    public enum ListUsageType
    {

        [System.Xml.Serialization.XmlEnumAttribute("include_items_in_list")]
        IncludeItemsInList,

        [System.Xml.Serialization.XmlEnumAttribute("exclude_items_in_list")]
        ExcludeItemsInList
    }
    
    #endregion
}
