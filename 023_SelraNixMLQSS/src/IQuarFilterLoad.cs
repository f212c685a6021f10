using System.Xml; /// XmlNode

namespace SelraNix.ML.QSS {
    public interface IQuarFilterLoad {
        /**
         * Load the filter from the XmlNode given.
         */
        void LoadFrom(XmlNode xNode);
    }
}
