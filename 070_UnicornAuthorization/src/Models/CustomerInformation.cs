using System;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace UnicornAuthorization.Models
{
    public class CustomerInformation
    {
        public String ProductKey { get; set; }
        public ProductKeyUpdateStatus UpdateStatus { get; set; }
    }

    public enum ProductKeyUpdateStatus
    {
        [XmlEnum("0")]
        StaticProductKey ///deprecated, keeping in the list as we still have data in this format in the field
        , [XmlEnum("1")]
        ProductKeyAuthTokenExpired ///deprecated
        , [XmlEnum("2")]
        ProductKeyUpdateError ///deprecated
        , [XmlEnum("3")]
        ProductKeyUpdateInsufficientData ///this kind of product key should only be shown in LicenseStatusForm
        , [XmlEnum("4")]
        LANDETROAccountsProductKey  ///this is the customer product key not associated with the LANDETRO Accounts (CAE) Create Unicorn Account login/password
    }
}
