using System.Xml;/// XmlDocument, XmlNode

namespace SelraNix.ML.QSS {
    public interface IQuarFilterSave{
        /**
         * Save the filter into the specified XmlDocument and XmlNode.
         */
        void SaveTo(XmlDocument xDoc, XmlNode xNode);

        void SaveToFilterDef(IQuarFilterDef filterDef);
    }
}
