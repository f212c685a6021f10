/*
 * Checks a reporting database's schema against fixed per-table rules and returns false at the
 * first mismatch. The caller supplies a DataView whose rows each describe one column of one table,
 * with TABLE_NAME, COLUMN_NAME, DATA_TYPE and, for text columns, CHARACTER_MAXIMUM_LENGTH fields.
 * For every name in TableNames the method filters the view down to that table's rows. It then
 * requires an exact column count and checks each column's name, type code and sometimes its
 * length. Every outcome is written to _log, so the log shows which table and column stopped the
 * check.
 */
using System;
using System.Data;

namespace MailEssentials.Reporting
{
  /// <summary>
  ///   The JetSchemaChecker class is used to verify that the reporting database is 
  ///   up to standards.
  /// </summary>
  public class JetSchemaChecker : SchemaChecker
  {
    /// <summary>
    ///   CheckSchema() iterates all of the expected tables from the SchemaChecker class
    ///   to verify that the reporting database is up to date.
    /// </summary>
    /// <param name="dataView">An instance of the DataView class</param>
    /// <returns>Bool indicating whether the database is up to date or not</returns>
    public override Boolean CheckSchema(DataView dataView)
    {
      // This entry message pairs with the exit message just before the final return; a run that
      // fails logs an error in place of the exit line.
      _log.Info(">> JetSchemaChecker.CheckSchema");

      // A null view is treated as having no schema data at all, so the check fails instead of
      // throwing on the first RowFilter assignment.
      if (dataView == null)
      {
        _log.Error("There are no columns!");
        return false;
      }
      // Tables are checked in TableNames order and the method returns false on the first failing
      // table, so later tables are never examined. If TableNames is empty the loop body never runs
      // and the method returns true.
      foreach (String tableName in TableNames)
      {
        // These locals are scoped to one table's iteration; counter, column_name and data_type are
        // always assigned before they are read, so nothing carries over from the previous table.
        int counter;
        String column_name;
        // These are the field names the view's rows must expose; a view without them fails when
        // the filter or an indexer is applied, rather than returning false.
        const String tableName_column = "TABLE_NAME";
        const String column_column = "COLUMN_NAME";
        String data_type;
        const String data_type_column = "DATA_TYPE";
        int character_maximum_length;
        // The column names are constants because C# case labels must be compile-time constants.
        // They are all lower case because each COLUMN_NAME is lowered before the switch, so a
        // database column "EmailAddress" still matches EMAILADDRESS.
        const String ID = "id";
        const String BLOCKREASONID = "blockreasonid";
        const String DATETIME = "datetime";
        const String DIRECTION = "direction";
        const String EMAILADDRESS = "emailaddress";
        const String EMAILID = "emailid";
        const String ISLOCAL = "islocal";
        const String MESSAGEID = "messageid";
        const String PLUGINID = "pluginid";
        const String SIZE = "size";
        const String SUBJECT = "subject";
        const String TOPTHREAT = "topthreat";
        const String TYPE = "type";
        const String UNIQUEGUID = "uniqueguid";
        const String USERID = "userid";

        _log.Info("Check table [{0}]", tableName);
        // The filter is rebuilt for each table, replacing the previous one. For "meces_spam" the
        // expression is TABLE_NAME = 'meces_spam', so Count becomes the number of columns that
        // table has. The name sits inside single quotes, so table names are expected not to
        // contain a quote. The caller's view keeps whichever filter was applied last when the
        // method returns.
        dataView.RowFilter = @tableName_column + " = '" + tableName + "'";
        // No rows for the table means the table itself is missing from the schema, which fails the
        // whole check.
        if (dataView.Count == 0)
        {
          _log.Error("Table [{0}] was not found!", tableName);
          return false;
        }

        // Each table has different validation rules.
        switch (tableName)
        {
          // This version table must have exactly the columns id and version. Here id must be text
          // with length 255, unlike the integer-coded id columns of the other tables.
          case "landetro_dle_db_version":
            // The row count is checked before the names. Together with the default case rejecting
            // unknown names, this makes the number of rows and the set of accepted names the two
            // conditions every table must meet.
            if (dataView.Count != 2)
            {
              _log.Error("Table [{0}] does not have exactly 2 columns!", tableName);
              return false;
            }
            // Rows are visited in the view's order. The switch below does not depend on column
            // order, so any order of id and version passes.
            for (counter = 0; counter < dataView.Count; counter++)
            {
              // Both values are converted with ToString and lowered. The type code is therefore
              // compared as text: a numeric DATA_TYPE of 130 becomes "130" for the Equals check.
              column_name = dataView[counter][column_column].ToString().ToLower();
              data_type = dataView[counter][data_type_column].ToString().ToLower();
              switch (column_name)
              {
                case "id":
                  // The maximum length is read only after the type code matches "130", so other
                  // column types are never asked for a length.
                  if (data_type.Equals("130"))
                  {
                    // Convert.ToInt32 throws if the stored length cannot be converted, so a
                    // malformed length escapes as an exception rather than a false result.
                    character_maximum_length = Convert.ToInt32(dataView[counter]["CHARACTER_MAXIMUM_LENGTH"]);
                    if (character_maximum_length == 255)
                    {
                      _log.Info("Checking Column [{0}]...VALID", column_name);
                    }
                    else
                    {
                      _log.Error(
                        "Table [{0}], column name [{1}] has an invalid maximum character length [{2}]...returning",
                        tableName, column_name, character_maximum_length);
                      return false;
                    }
                  }
                  else
                  {
                    _log.Error("Table [{0}], column name [{1}] has an invalid data type [{2}]...returning",
                               tableName, column_name, data_type);
                    return false;
                  }
                  break;
                // The version column has no length rule; only its type code "3" is checked.
                case "version":
                  if (data_type.Equals("3"))
                  {
                    _log.Info("Checking column [{0}]...VALID", column_name);
                  }
                  else
                  {
                    _log.Error("Table [{0}], column name [{1}], has an invalid data type [{2}]...returning",
                               tableName, column_name, data_type);
                    return false;
                  }
                  break;
                // Any column name not listed for the table fails the check, so extra or renamed
                // columns are rejected even when the count matches.
                default:
                  _log.Error("Table [{0}] has an invalid column name [{1}]...returning", tableName, column_name);
                  return false;
              }
            }
            break;
          // This table holds an integer-coded id and a text blockreason of length 255. Note that
          // id is checked against "3" here, not "130" as in the version table.
          case "meces_blockreasons":
            if (dataView.Count != 2)
            {
              _log.Error("Table [{0}] does not have exactly 2 columns!", tableName);
              return false;
            }
            for (counter = 0; counter < dataView.Count; counter++)
            {
              column_name = dataView[counter][column_column].ToString().ToLower();
              data_type = dataView[counter][data_type_column].ToString().ToLower();
              switch (column_name)
              {
                case "id":
                  if (data_type.Equals("3"))
                  {
                    _log.Info("Checking column [{0}]...VALID", column_name);
                  }
                  else
                  {
                    _log.Error("Table [{0}], column name [{1}] has an invalid data type [{2}]...returning",
                               tableName, column_name, data_type);
                    return false;
                  }
                  break;
                case "blockreason":
                  if (data_type.Equals("130"))
                  {
                    character_maximum_length = Convert.ToInt32(dataView[counter]["CHARACTER_MAXIMUM_LENGTH"]);
                    if (character_maximum_length == 255)
                    {
                      _log.Info("Checking column [{0}]...VALID", column_name);
                    }
                    else
                    {
                      _log.Error("Table [{0}], column name [{1}], has an invalid text length [{2}]...returning",
                                 tableName, column_name, character_maximum_length);
                      return false;
                    }
                  }
                  else
                  {
                    _log.Error("Table [{0}], column name [{1}], has an invalid data type [{2}]...returning",
                               tableName, column_name, data_type);
                    return false;
                  }
                  break;
                default:
                  _log.Error("Table [{0}] has an invalid column name [{1}]...returning", tableName, column_name);
                  return false;
              }
            }
            break;
          // This table has exactly three columns: emailid as text, plus type and userid, which
          // both use type code "3".
          case "meces_emailusers":
            if (dataView.Count != 3)
            {
              _log.Error("Table [{0}] does not have exactly 3 columns!", tableName);
              return false;
            }
            for (counter = 0; counter < dataView.Count; counter++)
            {
              column_name = dataView[counter][column_column].ToString().ToLower();
              data_type = dataView[counter][data_type_column].ToString().ToLower();
              switch (column_name)
              {
                case EMAILID:
                  if (data_type.Equals("130"))
                  {
                    character_maximum_length = Convert.ToInt32(dataView[counter]["CHARACTER_MAXIMUM_LENGTH"]);
                    // Two lengths are accepted for emailid. For example, a length of 40 or 50
                    // passes, while 255 fails and stops the whole check.
                    if ((character_maximum_length == 40) ||
                        (character_maximum_length == 50))
                    {
                      _log.Info("Checking column [{0}]...VALID", column_name);
                    }
                    else
                    {
                      _log.Error(
                        "Table [{0}], column name [{1}], has an invalid text length [{2}]...returning",
                        tableName, column_name, character_maximum_length);
                      return false;
                    }
                  }
                  else
                  {
                    _log.Error("Table [{0}], column name [{1}], has an invalid data type [{2}]...returning",
                               tableName, column_name, data_type);
                    return false;
                  }
                  break;
                case TYPE:
                  if (data_type.Equals("3"))
                  {
                    _log.Info("Checking column [{0}]...VALID", column_name);
                  }
                  else
                  {
                    _log.Error("Table [{0}], column name [{1}], has an invalid data type [{2}]...returning",
                               tableName, column_name, data_type);
                    return false;
                  }
                  break;
                case USERID:
                  if (data_type.Equals("3"))
                  {
                    _log.Info("Checking column [{0}]...VALID", column_name);
                  }
                  else
                  {
                    _log.Error("Table [{0}], column name [{1}], has an invalid data type [{2}]...returning",
                               tableName, column_name, data_type);
                    return false;
                  }
                  break;
                default:
                  _log.Error("Table [{0}] has an invalid column name [{1}]...returning", tableName, column_name);
                  return false;
              }
            }
            break;
          // This table needs exactly four columns: blockreasonid and pluginid with code "3",
          // topthreat with code "11", and uniqueguid as text.
          case "meces_malware":
            if (dataView.Count != 4)
            {
              _log.Error("Table [{0}] does not have exactly 4 columns!", tableName);
              return false;
            }
            for (counter = 0; counter < dataView.Count; counter++)
            {
              column_name = dataView[counter][column_column].ToString().ToLower();
              data_type = dataView[counter][data_type_column].ToString().ToLower();
              switch (column_name)
              {
                case BLOCKREASONID:
                  if (data_type.Equals("3"))
                  {
                    _log.Info("Checking column [{0}]...VALID", column_name);
                  }
                  else
                  {
                    _log.Error("Table [{0}], column name [{1}], has an invalid data type [{2}]...returning",
                               tableName, column_name, data_type);
                    return false;
                  }
                  break;
                case PLUGINID:
                  if (data_type.Equals("3"))
                  {
                    _log.Info("Checking column [{0}]...VALID", column_name);
                  }
                  else
                  {
                    _log.Error("Table [{0}], column name [{1}], has an invalid data type [{2}]...returning",
                               tableName, column_name, data_type);
                    return false;
                  }
                  break;
                case TOPTHREAT:
                  // topthreat is one of only two columns checked against code "11"; the other is
                  // islocal in meces_users.
                  if (data_type.Equals("11"))
                  {
                    _log.Info("Checking column [{0}]...VALID", column_name);
                  }
                  else
                  {
                    _log.Error("Table [{0}], column name [{1}], has an invalid data type [{2}]...returning",
                               tableName, column_name, data_type);
                    return false;
                  }
                  break;
                case UNIQUEGUID:
                  if (data_type.Equals("130"))
                  {
                    character_maximum_length = Convert.ToInt32(dataView[counter]["CHARACTER_MAXIMUM_LENGTH"]);
                    // Here uniqueguid accepts three lengths, 40, 50 or 255. The stacked case
                    // labels share one valid branch, and any other length reaches default and
                    // returns false.
                    switch (character_maximum_length)
                    {
                      case (40):
                      case (50):
                      case (255):
                        _log.Info("Checking column [{0}]...VALID", column_name);
                        break;
                      default:
                        _log.Error(
                          "Table [{0}], column name [{1}], has an invalid text length [{2}]...returning",
                          tableName, column_name, character_maximum_length);
                        return false;
                    }
                  }
                  else
                  {
                    _log.Error(
                      "Table [{0}], column name [{1}] Has an invalid data type [{2}]...returning",
                      tableName, column_name, data_type);
                    return false;
                  }
                  break;
                default:
                  _log.Error("Table [{0}] has an invalid column name [{1}]...returning",
                             tableName, column_name);
                  return false;
              }
            }
            break;
          // This table needs exactly six columns: datetime, direction, messageid, size, subject
          // and uniqueguid. Each column is checked against its own type code and, for the text
          // columns, its length.
          case "meces_processed":
            if (dataView.Count != 6)
            {
              _log.Error("Table [{0}] does not have exactly 6 columns!", tableName);
              return false;
            }
            for (counter = 0; counter < dataView.Count; counter++)
            {
              column_name = dataView[counter][column_column].ToString().ToLower();
              data_type = dataView[counter][data_type_column].ToString().ToLower();
              switch (column_name)
              {
                case DATETIME:
                  // datetime is the only column anywhere in this method that must carry type code
                  // "7".
                  if (data_type.Equals("7"))
                  {
                    _log.Info("Checking column [{0}]...VALID", column_name);
                  }
                  else
                  {
                    _log.Error("Table [{0}], column name [{1}], has an invalid data type [{2}]...returning",
                               tableName, column_name, data_type);
                    return false;
                  }
                  break;
                case DIRECTION:
                  if (data_type.Equals("3"))
                  {
                    _log.Info("Checking column [{0}]...VALID", column_name);
                  }
                  else
                  {
                    _log.Error("Table [{0}], column name [{1}], has an invalid data type [{2}]...returning",
                               tableName, column_name, data_type);
                    return false;
                  }
                  break;
                // messageid and subject below both require text with a maximum length of exactly
                // 255.
                case MESSAGEID:
                  if (data_type.Equals("130"))
                  {
                    character_maximum_length = Convert.ToInt32(dataView[counter]["CHARACTER_MAXIMUM_LENGTH"]);
                    if (character_maximum_length == 255)
                    {
                      _log.Info("Checking column [{0}]...VALID", column_name);
                    }
                    else
                    {
                      _log.Error(
                        "Table [{0}], column name [{1}], has an invalid text length [{2}]...returning",
                        tableName, column_name, character_maximum_length);
                      return false;
                    }
                  }
                  else
                  {
                    _log.Error(
                      "Table [{0}], column name [{1}], has an invalid data type [{2}]...returning",
                      tableName, column_name, data_type);
                    return false;
                  }
                  break;
                case SIZE:
                  if (data_type.Equals("3"))
                  {
                    _log.Info("Checking column [{0}]...VALID", column_name);
                  }
                  else
                  {
                    _log.Error(
                      "Table [{0}], column name [{1}], has an invalid data type [{2}]...returning",
                      tableName, column_name, data_type);
                    return false;
                  }
                  break;
                case SUBJECT:
                  if (data_type.Equals("130"))
                  {
                    character_maximum_length = Convert.ToInt32(dataView[counter]["CHARACTER_MAXIMUM_LENGTH"]);
                    if (character_maximum_length == 255)
                    {
                      _log.Info("Checking column [{0}]...VALID", column_name);
                    }
                    else
                    {
                      _log.Error(
                        "Table [{0}], column name [{1}], has an invalid text length [{2}]...returning",
                        tableName, column_name, character_maximum_length);
                      return false;
                    }
                  }
                  else
                  {
                    _log.Error(
                      "Table [{0}], column name [{1}], has an invalid data type [{2}]...returning",
                      tableName, column_name, data_type);
                    return false;
                  }
                  break;
                // Unlike meces_malware and meces_spam, uniqueguid in this table accepts only 40 or
                // 50. A length of 255, which those two tables allow, fails here.
                case UNIQUEGUID:
                  if (data_type.Equals("130"))
                  {
                    character_maximum_length = Convert.ToInt32(dataView[counter]["CHARACTER_MAXIMUM_LENGTH"]);
                    if ((character_maximum_length == 40) ||
                        (character_maximum_length == 50))
                    {
                      _log.Info("Checking column [{0}]...VALID", column_name);
                    }
                    else
                    {
                      _log.Error(
                        "Table [{0}], column name [{1}], has an invalid text length [{2}]...returning",
                        tableName, column_name, character_maximum_length);
                      return false;
                    }
                  }
                  else
                  {
                    _log.Error(
                      "Table [{0}], column name [{1}], has an invalid data type [{2}]...returning",
                      tableName, column_name, data_type);
                    return false;
                  }
                  break;
                default:
                  _log.Error("Table [{0}] has an invalid column name [{1}]...returning",
                             tableName, column_name);
                  return false;
              }
            }
            break;
          // This table needs exactly three columns: blockreasonid and pluginid with code "3", and
          // uniqueguid as text with a length of 40, 50 or 255.
          case "meces_spam":
            if (dataView.Count != 3)
            {
              _log.Error("Table [{0}] does not have exactly 3 columns!", tableName);
              return false;
            }
            for (counter = 0; counter < dataView.Count; counter++)
            {
              column_name = dataView[counter][column_column].ToString().ToLower();
              data_type = dataView[counter][data_type_column].ToString().ToLower();
              switch (column_name)
              {
                case BLOCKREASONID:
                  if (data_type.Equals("3"))
                  {
                    _log.Info("Checking column [{0}]...VALID", column_name);
                  }
                  else
                  {
                    _log.Error("Table [{0}], column name [{1}], has an invalid data type [{2}]...returning",
                               tableName, column_name, data_type);
                    return false;
                  }
                  break;
                case PLUGINID:
                  if (data_type.Equals("3"))
                  {
                    _log.Info("Checking column [{0}]...VALID", column_name);
                  }
                  else
                  {
                    _log.Error("Table [{0}], column name [{1}], has an invalid data type [{2}]...returning",
                               tableName, column_name, data_type);
                    return false;
                  }
                  break;
                case UNIQUEGUID:
                  if (data_type.Equals("130"))
                  {
                    character_maximum_length = Convert.ToInt32(dataView[counter]["CHARACTER_MAXIMUM_LENGTH"]);
                    // These are the same accepted lengths as uniqueguid in meces_malware. Changing
                    // one table's list does not change the other's.
                    switch (character_maximum_length)
                    {
                      case (40):
                      case (50):
                      case (255):
                        _log.Info("Checking column [{0}]...VALID", column_name);
                        break;
                      default:
                        _log.Error(
                          "Table [{0}], column name [{1}], has an invalid text length [{2}]...returning",
                          tableName, column_name, character_maximum_length);
                        return false;
                    }
                  }
                  else
                  {
                    _log.Error(
                      "Table [{0}], column name [{1}] Has an invalid data type [{2}]...returning",
                      tableName, column_name, data_type);
                    return false;
                  }
                  break;
                default:
                  _log.Error("Table [{0}] has an invalid column name [{1}]...returning",
                             tableName, column_name);
                  return false;
              }
            }
            break;
          // This table needs exactly three columns: emailaddress as text with length 255, id with
          // code "3", and islocal with code "11".
          case "meces_users":
            if (dataView.Count != 3)
            {
              _log.Error("Table [{0}] does not have exactly 3 columns!", tableName);
              return false;
            }
            for (counter = 0; counter < dataView.Count; counter++)
            {
              column_name = dataView[counter][column_column].ToString().ToLower();
              data_type = dataView[counter][data_type_column].ToString().ToLower();
              switch (column_name)
              {
                case EMAILADDRESS:
                  if (data_type.Equals("130"))
                  {
                    character_maximum_length = Convert.ToInt32(dataView[counter]["CHARACTER_MAXIMUM_LENGTH"]);
                    if (character_maximum_length == 255)
                    {
                      _log.Info("Checking column [{0}]...VALID", column_name);
                    }
                    else
                    {
                      _log.Error(
                        "Table [{0}], column name [{1}], has an invalid text length [{2}]...returning",
                        tableName, column_name, character_maximum_length);
                      return false;
                    }
                  }
                  else
                  {
                    _log.Error(
                      "Table [{0}], column name [{1}], has an invalid data type [{2}]...returning",
                      tableName, column_name, data_type);
                    return false;
                  }
                  break;
                // This case uses the ID constant, whose value equals the "id" literal matched in
                // the first two tables, so all three match the same lowered name.
                case ID:
                  if (data_type.Equals("3"))
                  {
                    _log.Info("Checking column [{0}]...VALID", column_name);
                  }
                  else
                  {
                    _log.Error("Table [{0}], column name [{1}], has an invalid data type [{2}]...returning",
                               tableName, column_name, data_type);
                    return false;
                  }
                  break;
                case ISLOCAL:
                  if (data_type.Equals("11"))
                  {
                    _log.Info("Checking column [{0}]...VALID", column_name);
                  }
                  else
                  {
                    _log.Error("Table [{0}], column name [{1}], has an invalid data type [{2}]...returning",
                               tableName, column_name, data_type);
                    return false;
                  }
                  break;
                default:
                  _log.Error("Table [{0}] has an invalid column name [{1}]...returning",
                             tableName, column_name);
                  return false;
              }
            }
            break;
          // A name in TableNames with no case here fails the check. Adding a table to that list
          // therefore also requires adding its rules to this switch, or every run returns false.
          default:
            _log.Error("Invalid table found [{0}]...returning", tableName);
            return false;
        }
      }
      // This is reached only when every listed table was found and each of its columns passed, so
      // true means all tables met their rules.
      _log.Info("<< JetSchemaChecker.CheckSchema");
      return true;
    }
  }
}
