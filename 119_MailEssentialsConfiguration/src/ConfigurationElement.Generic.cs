/*
 * Maps properties of a configuration element type to single columns of one database row, and reads
 * or writes them on demand. GetValue and SetValue take a lambda naming a property and read that
 * property's ColumnAttribute. They build a SELECT or UPDATE against the table and key conditions
 * that ConfigurationElementMetadata describes for TElement, filling the key parameters from this
 * instance's own property values. Built commands are cached per property, separately for reads and
 * writes. Values pass through the ConvertToDbFormat and ConvertFromDbFormat helpers so booleans
 * and enums match how each database stores them.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using MailEssentials.Configuration.Model;

namespace MailEssentials.Configuration {
  /// <summary>
  /// Represents an element in the configuration, using a steriotype of the TElement (pointing to itself)
  /// </summary>
  /// <typeparam name="TElement">The type pointing to itself</typeparam>
  public abstract class ConfigurationElement<TElement> : ConfigurationElement where TElement : ConfigurationElement {
    /// <summary>
    /// This constructor should only be called when creating new objects from "Add" methods.
    /// </summary>
    protected ConfigurationElement() : this(null) {
      // The chained call passes null, so Configuration is null for elements built through this
      // constructor.
      State = ConfigurationElementState.New;
    }

    /// <summary>
    /// These per-instance caches are keyed by PropertyInfo, with one entry per property already
    /// read (select) or written (update). Each entry holds the column metadata and the built
    /// command, so the SQL text is composed only on first use.
    /// </summary>
    private readonly Dictionary<PropertyInfo, QueryCache> _selectQueryCache = new Dictionary<PropertyInfo, QueryCache>();
    private readonly Dictionary<PropertyInfo, QueryCache> _updateQueryCache = new Dictionary<PropertyInfo, QueryCache>();

    /// <summary>
    /// Initializes the element
    /// </summary>
    /// <param name="configuration">The configuration object to use database connections from</param>
    protected ConfigurationElement(IConfiguration configuration)
      : base(configuration) {
    }

    internal ConfigurationElementState State { get; set; }
    /// <summary>
    /// Queries the database for data
    /// </summary>
    /// <typeparam name="T">return type</typeparam>
    /// <param name="property">a linq expression stating the queried property</param>
    /// <returns>Data from database</returns>
    /// <exception cref="Exception">Thrown when either database connection is not available or the queried property is not set up properly</exception>
    protected virtual T GetValue<T>(Expression<Func<TElement, T>> property) {
      // The metadata supplies the table, the database and the key conditions for TElement. Here
      // the connection comes from GetDbConnection, whereas SetValue switches on the database
      // itself.
      var metaData = ConfigurationElementMetadata.GetInfoFor<TElement>();

      OleDbConnection conn = null;
      conn = metaData.GetDbConnection(Configuration);
      if (conn == null) {
        throw new Exception("Connection not available");
      }

      // Only a plain member access such as e => e.Name is accepted. Any other lambda body returns
      // default(T) without querying, for example false for bool.
      var propExpr = property.Body as MemberExpression;
      if (propExpr == null) {
        return default(T);
      }

      // The member is cast to PropertyInfo, so a lambda naming a field throws InvalidCastException
      // here.
      var prop = (PropertyInfo)propExpr.Member;
      OleDbCommand myCmd = null;
      if (_selectQueryCache.ContainsKey(prop)) {
        myCmd = _selectQueryCache[prop].GetCommand(conn);
      } else {
        var col = prop.GetCustomAttributes(typeof(ColumnAttribute), false)
          .Cast<ColumnAttribute>().FirstOrDefault();
        if (col == null) {
          throw new Exception("Property not set up properly");
        }

        myCmd = conn.CreateCommand();

        var queryStrBld = new StringBuilder();
        // For example, column chkbody on table tb_advancedfiltering gives SELECT
        // [tb_advancedfiltering].[chkbody] FROM [tb_advancedfiltering].
        queryStrBld.AppendFormat("SELECT [{1}].[{0}] FROM [{1}]", col.Name, metaData.Table);

        if (metaData.WhereConditions.Any()) {
          var whereStr = new StringBuilder();
          foreach (var condition in metaData.WhereConditions) {
            if (whereStr.Length > 0) {
              whereStr.Append(" AND ");
            }
            // Each key condition becomes [table].[name] = @name, joined by AND. For example,
            // conditions id and type give WHERE ( [t].[id] = @id AND [t].[type] = @type ). Each
            // parameter is typed from the condition's property.
            whereStr.AppendFormat("[{0}].[{1}] = @{1}", metaData.Table, condition.Name);
            myCmd.Parameters.Add("@" + condition.Name, ElementQueryHelper.GetFieldDbType<TElement>(condition.PropertyInfo));
          }
          queryStrBld.AppendFormat(" WHERE ( {0} )", whereStr);
        }

        myCmd.CommandText = queryStrBld.ToString();

        lock (_selectQueryCache) {
          _selectQueryCache[prop] = new QueryCache(new ColumnMetadata(col, prop), myCmd);
        }
      }
      // The command is disposed at the end of this call, whether it was just built or came from
      // the cache.
      using (myCmd) {
        foreach (var condition in metaData.WhereConditions) {
          // Key values are read from this element's properties on every call, so a cached command
          // filters by the current key rather than the one present when it was built.
          myCmd.Parameters["@" + condition.Name].Value = condition.PropertyInfo.GetValue(this, null);
        }

        Log.Info(@"SQL(GetValue): {0}", myCmd.CommandText);
        using (var reader = myCmd.ExecuteReader()) {
          string name = _selectQueryCache[prop].ColumnInfo.Name;
          // Only the first row is used. If no row matches, an exception naming the column is
          // thrown instead of returning a default.
          if (reader != null && reader.Read()) {
            return ConvertFromDbFormat<T>(metaData.Database, reader[name]);
          }
          throw new Exception(string.Format("Could not get value for '{0}'", name));
        }
      }
    }

    /// <summary>
    /// Sets the value of a property in the database to the given value
    /// </summary>
    /// <typeparam name="T">Value type</typeparam>
    /// <param name="property">Property to set value for</param>
    /// <param name="value">The value</param>
    /// <exception cref="Exception">
    /// Thrown when either the database connection is not available or the property is not set
    /// up properly
    /// </exception>
    protected virtual void SetValue<T>(Expression<Func<TElement, T>> property, T value) {
      var metaData = ConfigurationElementMetadata.GetInfoFor<TElement>();

      OleDbConnection conn = null;
      // Any database value outside these three leaves conn null and throws. ReportingConfiguration
      // goes through GetDleDb, which ConfigurationBase implements only by throwing
      // NotImplementedException unless a subclass overrides it.
      switch (metaData.Database) {
        case MailEssentialsDatabase.AntispamConfiguration:
          conn = Configuration.GetAntispamConfDb();
          break;
        case MailEssentialsDatabase.MalwareConfiguration:
          conn = Configuration.GetMalwareConfDb();
          break;
        case MailEssentialsDatabase.ReportingConfiguration:
          conn = Configuration.GetDleDb();
          break;
      }
      if (conn == null) {
        throw new Exception("Connection not available");
      }

      var propExpr = property.Body as MemberExpression;
      if (propExpr == null) {
        return;
      }

      var prop = (PropertyInfo)propExpr.Member;
      OleDbCommand myCmd = null;
      if (_updateQueryCache.ContainsKey(prop)) {
        myCmd = _updateQueryCache[prop].GetCommand(conn);
      } else {
        var col = prop.GetCustomAttributes(typeof(ColumnAttribute), false)
          .Cast<ColumnAttribute>().FirstOrDefault();
        if (col == null) {
          throw new Exception("Property not set up properly");
        }
        myCmd = conn.CreateCommand();

        var queryStrBld = new StringBuilder();
        queryStrBld.AppendFormat("UPDATE [{1}] SET [{1}].[{0}]=@value", col.Name, metaData.Table);

        // OleDb binds parameters by position, so @value is added before the key parameters to
        // match its place ahead of the WHERE clause. Its type comes from the written property
        // itself.
        myCmd.Parameters.Add("@value", ElementQueryHelper.GetFieldDbType<TElement>(prop));
        if (metaData.WhereConditions.Any()) {
          var whereStr = new StringBuilder();
          foreach (var condition in metaData.WhereConditions) {
            if (whereStr.Length > 0) {
              whereStr.Append(" AND ");
            }
            whereStr.AppendFormat("[{0}].[{1}] = @{1}", metaData.Table, condition.Name);
            myCmd.Parameters.Add("@" + condition.Name, ElementQueryHelper.GetFieldDbType<TElement>(condition.PropertyInfo));
          }
          queryStrBld.AppendFormat(" WHERE ( {0} )", whereStr);
        }

        myCmd.CommandText = queryStrBld.ToString();

        lock (_updateQueryCache) {
          _updateQueryCache[prop] = new QueryCache(new ColumnMetadata(col, prop), myCmd);
        }
      }
      using (myCmd) {
        // For example, true written to the antispam database is stored as 1.
        myCmd.Parameters["@value"].Value = ConvertToDbFormat(metaData.Database, value);
        foreach (var condition in metaData.WhereConditions) {
          myCmd.Parameters["@" + condition.Name].Value = condition.PropertyInfo.GetValue(this, null);
        }

        Log.Info("SQL(SetValue): {0}", myCmd.CommandText);
        // A missing row is only logged as a warning, and the call still returns normally, unlike
        // GetValue, which throws.
        if (myCmd.ExecuteNonQuery() == 0) {
          var columnInfo = _updateQueryCache[prop].ColumnInfo;
          Log.Warn("Could not modify value of [{0}] in [{1}] (db: {2})",
                   columnInfo.Name, metaData.Table,
                   metaData.Database);
        }
      }
    }

    /// <summary>
    /// Booleans become 1 or 0 for the antispam and reporting databases and stay bool for the
    /// malware database; for example, true stays true for MalwareConfiguration. Enums become their
    /// int value, and every other type passes through unchanged.
    /// </summary>
    internal object ConvertToDbFormat<T>(MailEssentialsDatabase database, T value) {
      if (typeof(T) == typeof(bool)) {
        bool newVal = (bool)Convert.ChangeType(value, typeof(bool));
        if (database == MailEssentialsDatabase.AntispamConfiguration
            || database == MailEssentialsDatabase.ReportingConfiguration) {
          return newVal ? 1 : 0;
        } else {
          return newVal;
        }
      }
      if (typeof(T).IsEnum) {
        return Convert.ChangeType(value, typeof(int));
      }

      return value;
    }
    internal T ConvertFromDbFormat<T>(MailEssentialsDatabase database, object value) {
      // For antispam or reporting, an int is true only when it is exactly 1, so 2 reads as false.
      // For other databases the int falls through to Convert.ChangeType, where any nonzero value
      // gives true.
      if (typeof(T) == typeof(bool) && value is int) {
        if (database == MailEssentialsDatabase.AntispamConfiguration
            || database == MailEssentialsDatabase.ReportingConfiguration) {
          value = ((int)value) == 1;
        }
      }

      if (typeof(T).IsEnum && value is int) {
        // A boxed int unboxes directly into the enum, which works when the enum's underlying type
        // is int.
        return (T)value;
      }

      return (T)Convert.ChangeType(value, typeof(T));
    }
    /// <summary>
    /// This follows the same rules as the generic overload, except that for an enum target an int
    /// value is returned as the boxed int, not converted to the enum type.
    /// </summary>
    internal object ConvertFromDbFormat(MailEssentialsDatabase database, Type targetType, object value) {
      if (targetType == typeof(bool) && value is int) {
        if (database == MailEssentialsDatabase.AntispamConfiguration
            || database == MailEssentialsDatabase.ReportingConfiguration) {
          value = ((int)value) == 1;
        }
      }
      if (targetType.IsEnum && value is int) {
        return value;
      }

      return Convert.ChangeType(value, targetType);
    }
  }
}
