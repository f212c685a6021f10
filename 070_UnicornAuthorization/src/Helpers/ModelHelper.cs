/*
 * Serializes a CustomerInformation object to XML and writes it to standard output, so its product
 * key and update status appear on the console.
 */
using System;
using System.Xml.Serialization;
using UnicornAuthorization.Models;

namespace UnicornAuthorization.Helpers
{
    public static class ModelHelper
    {
        public static void ReturnCustomerInformation(CustomerInformation customerInformation)
        {
            var serializer = new XmlSerializer(typeof(CustomerInformation));
            serializer.Serialize(Console.Out, customerInformation);
        }
    }
}
