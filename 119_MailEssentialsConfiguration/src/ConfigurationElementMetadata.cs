/*
 * Reads an element type's attributes by reflection and turns them into ready SQL text for that
 * type: an INSERT that skips identity keys, a SELECT of all writable columns, and the same SELECT
 * narrowed by the key columns. Results are cached per type, so GetInfoFor is the entry point;
 * concurrent first calls may each build metadata, but only the first stored instance is returned
 * from then on. The query helper reads Columns, Database and the query strings to bind parameters
 * and to map rows back onto properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using MailEssentials.Configuration.Model;
using System.Data.OleDb;

namespace MailEssentials.Configuration
{
    public class ConfigurationElementMetadata
    {
        /// <summary>
        /// Simple cache of type information about building entities
        /// cache this data so it only needs to be parsed / binded via reflection once.
        /// </summary>
        static private readonly Dictionary<Type, ConfigurationElementMetadata>
            EntityInfoCache = new Dictionary<Type, ConfigurationElementMetadata>();

        /// <summary>
        /// Checks the cache, builds outside the lock so that reflection for one type does not block
        /// lookups of others, then checks again before storing. A thread that lost the race returns
        /// the stored instance and discards its own. A type without a DatabaseSource attribute
        /// throws on every call, since nothing is cached for it.
        /// </summary>
        public static ConfigurationElementMetadata GetInfoFor<T>() where T : ConfigurationElement
        {
            Type entityType = typeof(T);

            lock (EntityInfoCache)
            {
                if (EntityInfoCache.ContainsKey(entityType))
                {
                    return EntityInfoCache[entityType];
                }
            }

            ConfigurationElementMetadata info = new ConfigurationElementMetadata();
            info.PopulateFrom(entityType);

            lock (EntityInfoCache)
            {
                if (!EntityInfoCache.ContainsKey(entityType))
                {
                    // for thread safe-ness..
                    EntityInfoCache[entityType] = info;
                }

                return EntityInfoCache[entityType];
            }
        }
        
        private string BuildWhereClause()
        {
            StringBuilder wherebuilder = new StringBuilder();

            foreach (var whereCondition in WhereConditions)
            {
                if (wherebuilder.Length > 0)
                {
                    wherebuilder.Append(" AND ");
                }

                wherebuilder.AppendFormat("[{0}] = @pk_{0}", whereCondition.Name);
            }

            return string.Format("WHERE ( {0} )", wherebuilder);
        }

        /// <summary>
        /// True when any key column is an identity. Insert then reads the generated value back
        /// after a row is inserted.
        /// </summary>
        public bool InvokeIdentityQuery
        {
            get;
            private set;
        }

        /// <summary>
        /// The query strings stay empty until PopulateFrom fills them, and GetInfoFor returns only
        /// populated instances.
        /// </summary>
        private string _insertQuery = string.Empty;
        private string _fetchOneQuery = string.Empty;
        private string _fetchAllQuery = string.Empty;
        private ILookup<PropertyInfo, ColumnMetadata> _fieldMap;

        public string InsertQuery
        {
            get
            {
                return _insertQuery;
            }
        }

        public string FetchOneQuery
        {
            get
            {
                return _fetchOneQuery;
            }
        }

        public string FetchAllQuery
        {
            get
            {
                return _fetchAllQuery;
            }
        }

        public string Table
        {
            get;
            private set;
        }

        public MailEssentialsDatabase Database
        {
            get;
            private set;
        }

        /// <summary>
        /// Holds the key columns in the same order as Columns. They form the WHERE clause of
        /// FetchOneQuery.
        /// </summary>
        public IEnumerable<ColumnMetadata> WhereConditions
        {
            get;
            private set;
        }

        public IEnumerable<ColumnMetadata> Columns
        {
            get;
            private set;
        }

        /// <summary>
        /// DatabaseSource is required and Table is optional. Properties of every visibility, static
        /// and instance, are scanned, and the first Column attribute, inherited ones included,
        /// decides each column name.
        /// </summary>
        private void PopulateFrom(Type entityType)
        {
            DatabaseSourceAttribute databaseSourceAttribute = (from attributeObject in entityType.GetCustomAttributes(typeof(DatabaseSourceAttribute), false)
                                                         select attributeObject).Cast<DatabaseSourceAttribute>().FirstOrDefault();

            if (databaseSourceAttribute == null)
            {
                throw new Exception(string.Format("Type '{0}' is not setup properly (requires DatabaseSource attribute)",
                                                  entityType));
            }
            
            Database = databaseSourceAttribute.Source;

            TableAttribute table = (TableAttribute)entityType.GetCustomAttributes(typeof(TableAttribute), false).FirstOrDefault();

            if (table != null)
            {
                Table = table.Name;
            }

            PropertyInfo[] propInfoSet = entityType.GetProperties(BindingFlags.Public |
                                                              BindingFlags.Static | BindingFlags.Instance | BindingFlags.NonPublic);

            // The Func wrapper lets the query run a statement block for each attributed property,
            // yielding one ColumnMetadata apiece.
            List<ColumnMetadata> fields = (from propinfo in propInfoSet
                                  where propinfo.GetCustomAttributes(typeof(ColumnAttribute), true).Any()
                                  select (new Func<ColumnMetadata>(() =>
                                  {
                                      ColumnAttribute ca = (ColumnAttribute)propinfo.GetCustomAttributes(typeof(ColumnAttribute),
                                          true).First();

                                      return new ColumnMetadata(ca, propinfo);
                                  }))()).ToList();

            Columns = fields;

            WhereConditions = (from x in Columns
                               where x.IsKeyField
                               select x).ToList();

            _fieldMap = fields.ToLookup(x => x.PropertyInfo);

            StringBuilder columnNames = new StringBuilder();
            StringBuilder insertParameters = new StringBuilder();

            // Identity keys are left out of both lists because the database assigns their values.
            // For columns Id (identity), Name and Enabled on table Rules, this yields INSERT INTO
            // [Rules]([Name], [Enabled]) VALUES (@Name, @Enabled).
            foreach (ColumnMetadata column in fields)
            {
                if (column.IsKeyField && column.PrimaryKeyType == PrimaryKeyType.Identity)
                {
                    continue;
                }

                if (columnNames.Length != 0)
                {
                    columnNames.Append(", ");
                }

                columnNames.Append("[");
                columnNames.Append(column.Name);
                columnNames.Append("]");

                if (insertParameters.Length != 0)
                {
                    insertParameters.Append(", ");
                }

                // Names and parameters are appended in step, and Insert adds its parameters in
                // this same column order, so the nth placeholder lines up with the nth value.
                insertParameters.Append("@");
                insertParameters.Append(column.Name);
            }

            StringBuilder builderInsertQuery = new StringBuilder();
            builderInsertQuery.Append("INSERT INTO [");
            builderInsertQuery.Append(Table);
            builderInsertQuery.Append("](");
            builderInsertQuery.Append(columnNames);
            builderInsertQuery.Append(") VALUES (");
            builderInsertQuery.Append(insertParameters);
            builderInsertQuery.Append(")");

            // Computed from WhereConditions, so only identity columns that are also key fields
            // count.
            InvokeIdentityQuery = WhereConditions.Any(x => x.PrimaryKeyType == PrimaryKeyType.Identity);
            _insertQuery = builderInsertQuery.ToString();

            StringBuilder queryColumns = new StringBuilder();

            // Only properties with a setter are selected, because fetched values are written back.
            // Read-only columns still take part in the INSERT.
            var propertiesToFetch = from propinfo in propInfoSet
                                    where propinfo.CanWrite && propinfo.GetCustomAttributes(typeof(ColumnAttribute), true).Any()
                                    select (from ca in propinfo.GetCustomAttributes(typeof(ColumnAttribute), true)
                                            select (ColumnAttribute)ca).First();


            foreach (var prop in propertiesToFetch)
            {
                if (queryColumns.Length > 0)
                {
                    queryColumns.Append(", ");
                }

                queryColumns.Append("[");
                queryColumns.Append(prop.Name);
                queryColumns.Append("]");
            }

            StringBuilder builderFetchQuery = new StringBuilder();

            builderFetchQuery.Append("SELECT ");
            builderFetchQuery.Append(queryColumns);
            builderFetchQuery.Append(" FROM [");
            builderFetchQuery.Append(Table);
            builderFetchQuery.Append("]");

            // FetchAllQuery is captured before any WHERE is appended, so both queries share one
            // column list. For example, this gives SELECT [Id], [Name] FROM [Rules], and with key
            // Id it gives SELECT [Id], [Name] FROM [Rules] WHERE ( [Id] = @pk_Id ).
            _fetchAllQuery = builderFetchQuery.ToString();

            // Without key columns, FetchOneQuery is the same text as FetchAllQuery.
            if (WhereConditions.Any())
            {
                builderFetchQuery.Append(" ");
                builderFetchQuery.Append(BuildWhereClause());
            }

            _fetchOneQuery = builderFetchQuery.ToString();
        }

        /// <summary>
        /// Maps Database to the matching open connection from the configuration; the reporting
        /// database uses GetDleDb. Any value outside the three cases throws.
        /// </summary>
        public virtual OleDbConnection GetDbConnection(IConfiguration configuration)
        {
            OleDbConnection connection = null;

            switch (Database)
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
    }
}
