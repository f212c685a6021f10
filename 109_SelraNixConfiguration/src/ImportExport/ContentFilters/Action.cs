/*
 * Holds the action settings of a content-filter rule: an enable flag plus optional quarantine,
 * delete, move-to-folder and send-sanitized choices. These are serialized to and from XML by hand.
 * SetDefaultValue fills gaps after import. ReadXml expects enable_action first, then reads the
 * optional elements in any order and skips unknown ones; move_to_folder is handed to an
 * XmlSerializer through a subtree reader. WriteXml writes only the values that are present, with
 * booleans in lower case.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;

namespace SelraNix.Configuration.ImportExport.ContentFilters
{
    public class Action : IDefaultSetter, IXmlSerializable
    {
        /// <summary>
        /// Because the class implements IXmlSerializable, XmlSerializer calls ReadXml and WriteXml,
        /// so these element names take effect through the matching constants below.
        /// </summary>
        [XmlElement("enable_action")]
        public bool enableAction { get; set; }

        [XmlElement("quarantine_email")]
        public bool? quarantineEmail { get; set; }

        [XmlElement("delete_email")]
        public bool? deleteEmail { get; set; }

        [XmlElement("move_to_folder")]
        public MoveToFolderAction moveToFolder { get; set; }

        [XmlElement("send_sanitized_email")]
        public bool? sendSanitizedEmail { get; set; }

        #region DefaultValueSetter
        private const string ACTION_QUARANTINE_NODE = "quarantine_email";
        private const string ACTION_DELETE_EMAIL_NODE = "delete_email";
        private const string ACTION_MOVE_TO_FOLDER_NODE = "move_to_folder";
        private const string ACTION_SEND_SANITIZED_EMAIL = "send_sanitized_email";
        private const string ACTION_ENABLE_ACTION = "enable_action";

        /// <summary>
        /// Forces enableAction to true even if the XML said false. Quarantine becomes true only
        /// when quarantine, delete and move-to-folder are all unset, so deleteEmail = false alone
        /// leaves it null. An unset sanitized flag becomes false.
        /// </summary>
        public void SetDefaultValue()
        {
            enableAction = true;
            if (quarantineEmail == null)
            {
                if (deleteEmail == null && moveToFolder == null)
                {
                    quarantineEmail = true;
                }
            }
            sendSanitizedEmail = DefaultSetterHelper.SetNullableDefaultValue<bool>(sendSanitizedEmail, false);
        }
        #endregion DefaultValueSetter

        #region IXmlSerializable implementation

        //we need to implement IXmlSerializable because of MoveToFolderAction
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // Consumes the wrapper start tag; the next element must be enable_action in no
            // namespace, or ReadElementContentAsBoolean throws.
            reader.ReadStartElement();

            reader.MoveToContent();

            enableAction = reader.ReadElementContentAsBoolean(ACTION_ENABLE_ACTION, "");

            reader.MoveToContent();
            // Remaining children may come in any order and unknown ones are skipped; the loop ends
            // on the wrapper's end tag, which ReadEndElement consumes.
            while (reader.NodeType == System.Xml.XmlNodeType.Element)
            {
                switch (reader.Name)
                {
                    case ACTION_QUARANTINE_NODE:
                        quarantineEmail = reader.ReadElementContentAsBoolean();
                        break;
                    case ACTION_DELETE_EMAIL_NODE:
                        deleteEmail = reader.ReadElementContentAsBoolean();
                        break;
                    case ACTION_MOVE_TO_FOLDER_NODE:
                        moveToFolder = DeserializeSubtree<MoveToFolderAction>(reader);
                        // Closing the subtree reader leaves the outer reader on the move_to_folder
                        // end tag, so Read steps past it before the next MoveToContent.
                        reader.Read();
                        break;
                    case ACTION_SEND_SANITIZED_EMAIL:
                        sendSanitizedEmail = reader.ReadElementContentAsBoolean();
                        break;
                    default:
                        reader.Skip();
                        break;
                }
                reader.MoveToContent();
            }

            reader.ReadEndElement();
        }

        /// <summary>
        /// Deserializes T from a reader limited to the current element, so the serializer cannot
        /// read past it.
        /// </summary>
        T DeserializeSubtree<T>(XmlReader reader)
        {
            using (XmlReader subTreeReader = reader.ReadSubtree())
            {
                subTreeReader.MoveToContent();
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                return (T)serializer.Deserialize(subTreeReader);
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            // bool.ToString gives True or False; lowering the case gives the xs:boolean form that
            // ReadElementContentAsBoolean accepts on reimport.
            writer.WriteElementString(ACTION_ENABLE_ACTION, enableAction.ToString().ToLower());
            if (quarantineEmail.HasValue)
            {
                writer.WriteElementString(ACTION_QUARANTINE_NODE, quarantineEmail.Value.ToString().ToLower());
            }

            if (deleteEmail.HasValue)
            {
                writer.WriteElementString(ACTION_DELETE_EMAIL_NODE, deleteEmail.Value.ToString().ToLower());
            }

            if (moveToFolder != null)
            {
                XmlSerializer serializer = new XmlSerializer(typeof(MoveToFolderAction));
                // Mapping the empty prefix to the empty namespace stops the serializer adding xsi
                // and xsd namespace declarations to the nested element.
                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                ns.Add("", "");
                serializer.Serialize(writer, moveToFolder, ns);
            }

            if (sendSanitizedEmail.HasValue)
            {
                writer.WriteElementString(ACTION_SEND_SANITIZED_EMAIL, sendSanitizedEmail.Value.ToString().ToLower());
            }
        }
        #endregion IXmlSerializable implementation
    }
}
