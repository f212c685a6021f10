using System;

namespace MailEssentials.Configuration.Model
{
    /// <summary>
    /// Specified which database the table resides in.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DatabaseSourceAttribute : Attribute
    {
        public MailEssentialsDatabase Source { get; set; }

        public DatabaseSourceAttribute(MailEssentialsDatabase source)
        {
            Source = source;
        }
    }

    /// <summary>
    /// Maps the field name to a specified DB column name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ColumnAttribute : Attribute
    {
        public string Name { get; set; }

        public ColumnAttribute(string fieldName)
        {
            Name = fieldName;
        }
    }

    /// <summary>
    /// Defines a mapping table name for the specified class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class TableAttribute : Attribute
    {
        public string Name { get; set; }

        public TableAttribute(string name)
        {
            Name = name;
        }
    }

    /// <summary>
    /// Designates that the field is/are primary key(s).
    /// </summary>
    public class PrimaryKeyAttribute : Attribute
    {
        public PrimaryKeyType KeyType { get; set; }

        public PrimaryKeyAttribute()
        {
            KeyType = PrimaryKeyType.Identity;
        }

        public PrimaryKeyAttribute(PrimaryKeyType keyType)
        {
            KeyType = keyType;
        }
    }
}
