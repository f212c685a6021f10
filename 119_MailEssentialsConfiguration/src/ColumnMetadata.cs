/*
 * Describes one mapped property: the column name from its Column attribute, the reflected
 * property, and whether a PrimaryKey attribute marks it as a key and of which kind.
 * ConfigurationElementMetadata builds one of these for each attributed property and uses them to
 * assemble SQL text and to move values between rows and objects.
 */
using System.Linq;
using System.Reflection;
using MailEssentials.Configuration.Model;

namespace MailEssentials.Configuration
{
    public class ColumnMetadata
    {
        public ColumnMetadata(ColumnAttribute columnAttribute, PropertyInfo propinfo)
        {
            Name = columnAttribute.Name;
            PropertyInfo = propinfo;

            // Only attributes declared directly on the property are checked (inherit is false).
            // When none is found, PrimaryKeyType keeps its default value and IsKeyField is false.
            PrimaryKeyAttribute attribute = (PrimaryKeyAttribute)propinfo.GetCustomAttributes(typeof(PrimaryKeyAttribute), false).FirstOrDefault();
            IsKeyField = attribute != null;

            if (attribute != null)
            {
                PrimaryKeyType = attribute.KeyType;
            }
        }

        public PrimaryKeyType PrimaryKeyType
        {
            get;
            private set;
        }

        public string Name
        {
            get;
            private set;
        }

        public PropertyInfo PropertyInfo
        {
            get;
            private set;
        }

        public bool IsKeyField
        {
            get;
            private set;
        }

        public override string ToString()
        {
            return string.Format("Field: [{0}] ({1})", Name, PropertyInfo.Name);
        }
    }
}
