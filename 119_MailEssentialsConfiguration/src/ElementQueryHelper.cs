/*
 * Runs the database work for configuration elements, using the SQL text and column lists from
 * ConfigurationElementMetadata: inserting an element, loading all rows of a type, and counting
 * rows with or without one equality filter. Each call looks up the type's metadata, picks the
 * matching connection from the IConfiguration and runs one command on it. The connections are used
 * as given and are neither opened nor closed here. Values move between properties and columns by
 * reflection, with GetFieldDbType and TypeMap choosing the OLE DB parameter types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MailEssentials.Configuration.Model;
using System.Data.OleDb;
using MailEssentials.Utilities;
using System.Linq.Expressions;
using System.Reflection;

namespace MailEssentials.Configuration
{
    public class ElementQueryHelper
    {
        /// <summary>
        /// Creates an element already bound to the configuration, so it can reach its database
        /// without a later assignment.
        /// </summary>
        public static TElement Initialize<TElement>(IConfiguration configuration)
            where TElement : ConfigurationElement, new()
        {
            return new TElement() { Configuration = configuration };
        }

        public static void Insert<TElement>(IConfiguration configuration, TElement element)
            where TElement : ConfigurationElement<TElement>
        {
            // The column filter repeats the one that built InsertQuery, so parameters are added in
            // the same order as the placeholders. OLE DB text commands bind parameters by
            // position, not by name.
            ConfigurationElementMetadata metaData = ConfigurationElementMetadata.GetInfoFor<TElement>();
            IEnumerable<ColumnMetadata> fields = from c in metaData.Columns
                                                 where c.IsKeyField == false ||
                                                 (c.IsKeyField && c.PrimaryKeyType != PrimaryKeyType.Identity)
                                                        select c;

            OleDbConnection connection = GetDbConnection(configuration, metaData.Database);

            using (OleDbCommand command = connection.CreateCommand())
            {
                command.CommandText = metaData.InsertQuery;

                foreach (ColumnMetadata column in fields)
                {
                    // Each value is read from the element's property and typed by GetFieldDbType.
                    // A property type that is not a bool, an enum or a TypeMap key throws
                    // KeyNotFoundException here, before anything is inserted.
                    command.Parameters.Add("@" + column.Name,
                        GetFieldDbType<TElement>(column.PropertyInfo)).Value = column.PropertyInfo.GetValue(element, null);
                }

                // The identity is fetched only when a row was inserted and the type has an
                // identity key. SELECT @@IDENTITY on the same connection returns the value just
                // generated, which is written to the first identity key property; for example, a
                // new row numbered 42 sets that property to 42.
                if (command.ExecuteNonQuery() != 0 && metaData.InvokeIdentityQuery)
                {
                    command.CommandText = "SELECT @@IDENTITY";
                    int identity = (int)command.ExecuteScalar();

                    (from x in metaData.Columns
                     where x.IsKeyField == true && x.PrimaryKeyType == PrimaryKeyType.Identity
                     select x).First().PropertyInfo.SetValue(element, identity, null);
                }
            }
        }

        /// <summary>
        /// Maps property types to OLE DB parameter types. Bool and enum properties are handled
        /// before this lookup in GetFieldDbType.
        /// </summary>
        private static readonly Dictionary<Type, OleDbType> TypeMap = new Dictionary<Type, OleDbType>()
        {
            {
                typeof(int), OleDbType.Integer
            },
            {
                typeof(string), OleDbType.VarChar
            },
            {
                typeof(DateTime), OleDbType.Date
            },
        };

        /// <summary>
        /// Reads every row into a list before returning, so the reader and command are already
        /// disposed when the caller enumerates the result. Each call queries the database again.
        /// </summary>
        public static IEnumerable<TElement> FetchAll<TElement>(IConfiguration configuration)
            where TElement : ConfigurationElement<TElement>, new()
        {
            ConfigurationElementMetadata metaData = ConfigurationElementMetadata.GetInfoFor<TElement>();
            List<TElement> elements = new List<TElement>();
            OleDbConnection connection = GetDbConnection(configuration, metaData.Database);

            using (OleDbCommand command = connection.CreateCommand())
            {
                command.CommandText = metaData.FetchAllQuery;
                using (OleDbDataReader reader = command.ExecuteReader())
                {
                    if (reader == null)
                    {
                        return elements;
                    }

                    while (reader.Read())
                    {
                        TElement element = new TElement();

                        element.Configuration = configuration;
                        // State is Fetching while the properties are written and becomes Backed
                        // only after every column of the row is set.
                        element.State = ConfigurationElementState.Fetching;

                        // Only writable columns are read, matching the column list of
                        // FetchAllQuery. ConvertFromDbFormat receives the database kind and the
                        // target type, so it can turn the raw value, which may be DBNull, into the
                        // property's type.
                        foreach (ColumnMetadata column in from x in metaData.Columns
                                                          where x.PropertyInfo.CanWrite
                                                          select x)
                        {
                            object rawValue = reader[column.Name];
                            object value = element.ConvertFromDbFormat(metaData.Database,
                                column.PropertyInfo.PropertyType,
                                rawValue);

                            column.PropertyInfo.SetValue(element, value, null);
                        }

                        element.State = ConfigurationElementState.Backed;

                        elements.Add(element);
                    }
                }
            }

            return elements;
        }

        /// <summary>
        /// Booleans bind as Integer for the antispam and reporting databases and as Boolean for any
        /// other database; for example, a bool property on a malware-database type binds as
        /// Boolean. Enums bind as Integer, and other types go through TypeMap.
        /// </summary>
        public static OleDbType GetFieldDbType<TElement>(PropertyInfo property)
            where TElement : ConfigurationElement
        {
            ConfigurationElementMetadata metaData = ConfigurationElementMetadata.GetInfoFor<TElement>();

            if (property.PropertyType == typeof(bool))
            {
                switch (metaData.Database)
                {
                    case MailEssentialsDatabase.AntispamConfiguration:
                    case MailEssentialsDatabase.ReportingConfiguration:
                        return OleDbType.Integer;

                    default:
                        return OleDbType.Boolean;
                }
            }
            else if (property.PropertyType.IsEnum)
            {
                return OleDbType.Integer;
            }

            return TypeMap[property.PropertyType];
        }

        /// <summary>
        /// Uses the same mapping as ConfigurationElementMetadata.GetDbConnection but takes the
        /// database kind directly.
        /// </summary>
        private static OleDbConnection GetDbConnection(IConfiguration configuration, MailEssentialsDatabase database)
        {
            OleDbConnection connection = null;

            switch (database)
            {
                case MailEssentialsDatabase.AntispamConfiguration:
                    connection = configuration.GetAntispamConfDb();
                    break;

                case MailEssentialsDatabase.MalwareConfiguration:
                    connection = configuration.GetMalwareConfDb();
                    break;

                case MailEssentialsDatabase.ReportingConfiguration:
                    connection = configuration.GetDleDb();
                    break;

                default:
                    throw new Exception("Unsupported database type requested");
            }

            return connection;
        }

        /// <summary>
        /// Counts every row of the type's table, casting the scalar result straight to int.
        /// </summary>
        public static int Count<TElement>(IConfiguration configuration)
            where TElement : ConfigurationElement, new()
        {
            ConfigurationElementMetadata metaData = ConfigurationElementMetadata.GetInfoFor<TElement>();
            OleDbConnection connection = GetDbConnection(configuration, metaData.Database);

            using (OleDbCommand command = connection.CreateCommand())
            {
                command.CommandText = "SELECT count(*) FROM [" + metaData.Table + "]";
                return (int)command.ExecuteScalar();
            }
        }

        /// <summary>
        /// The expression must be a plain property access such as x =&gt; x.Name; any other body
        /// throws InvalidCastException. Its PropertyInfo is matched against Columns to find the
        /// column name, and the value is bound as a positional ? parameter. A null expression
        /// counts all rows.
        /// </summary>
        public static int Count<TElement, TField>(IConfiguration configuration,
            Expression<Func<TElement, TField>> whereCondition, TField whereValue)
            where TElement : ConfigurationElement, new()
        {
            ConfigurationElementMetadata metaData = ConfigurationElementMetadata.GetInfoFor<TElement>();
            OleDbConnection connection = GetDbConnection(configuration, metaData.Database);

            using (OleDbCommand command = connection.CreateCommand())
            {
                command.CommandText = "SELECT count(*) FROM [" + metaData.Table + "]";

                if (whereCondition != null)
                {
                    MemberExpression whereExpression = (MemberExpression)whereCondition.Body;
                    PropertyInfo member = (PropertyInfo)whereExpression.Member;

                    // First throws InvalidOperationException when the property carries no Column
                    // attribute.
                    ColumnMetadata column = (from x in metaData.Columns
                                                where x.PropertyInfo == member
                                                select x).First();

                    command.CommandText += " WHERE [" + column.Name + "] = ?";
                    command.Parameters.Add("?", GetFieldDbType<TElement>(member)).Value = whereValue;
                }

                return (int)command.ExecuteScalar();
            }
        }
    }
}
