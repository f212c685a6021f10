/*
 * Keeps plug-in records in one strongly typed table named Plugin inside a DataSet, with the row,
 * table and event-argument types nested in it. A new set builds its schema directly.
 * Deserialization and XML reading instead rebuild the schema from a stored schema or document and
 * merge the data in. Every path that recreates the table ends with InitVars, which re-reads the
 * cached table and column references by name. The typed row accessors depend on those cached
 * columns, and removing a table or relation refreshes them through SchemaChanged.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Schema;

namespace SelraNix.ML.QAS
{
  [Serializable]
  [DebuggerStepThrough]
  [ToolboxItem(true)]
  [DesignerCategory("code")]
  public class Plugins : DataSet
  {
    /// <summary>
    /// Cached reference to the Plugin table, set by InitClass or InitVars; it is null when the set
    /// holds no table of that name.
    /// </summary>
    private PluginDataTable tablePlugin;

    public Plugins()
    {
      InitClass();
      // The handler is attached only after the table exists, and SchemaChanged acts only on
      // removals, so a removed table does not stay cached.
      CollectionChangeEventHandler schemaChangedHandler = new CollectionChangeEventHandler(SchemaChanged);
      Tables.CollectionChanged += schemaChangedHandler;
      Relations.CollectionChanged += schemaChangedHandler;
    }

    protected Plugins(SerializationInfo info, StreamingContext context)
    {
      // When the "XmlSchema" entry is null, the set is built from scratch by InitClass instead of
      // from the stored schema.
      string strSchema = (string)info.GetValue("XmlSchema", typeof(string));
      if (strSchema != null)
      {
        DataSet ds = new DataSet();
        ds.ReadXmlSchema(new XmlTextReader(new StringReader(strSchema)));
        // Only a table named Plugin is wrapped in the typed class; any other table in the schema
        // arrives through Merge as a plain DataTable.
        if (ds.Tables["Plugin"] != null)
        {
          // The copying constructor carries over table-level settings only; Merge with
          // MissingSchemaAction.Add then adds the columns by name.
          Tables.Add(new PluginDataTable(ds.Tables["Plugin"]));
        }
        // Set-level properties are copied before Merge, so the merged schema is placed under the
        // same name, namespace, locale and case rules.
        DataSetName = ds.DataSetName;
        Prefix = ds.Prefix;
        Namespace = ds.Namespace;
        Locale = ds.Locale;
        CaseSensitive = ds.CaseSensitive;
        EnforceConstraints = ds.EnforceConstraints;
        Merge(ds, false, MissingSchemaAction.Add);
        // InitVars must come after Merge, because the columns exist only from that point; until
        // then the cached column fields are null.
        InitVars();
      }
      else
      {
        InitClass();
      }
      // Row data is loaded from the serialization info once the schema is in place.
      GetSerializationData(info, context);
      CollectionChangeEventHandler schemaChangedHandler = new CollectionChangeEventHandler(SchemaChanged);
      Tables.CollectionChanged += schemaChangedHandler;
      Relations.CollectionChanged += schemaChangedHandler;
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Browsable(false)]
    public PluginDataTable Plugin
    {
      get
      {
        return tablePlugin;
      }
    }

    public override DataSet Clone()
    {
      Plugins cln = (Plugins)base.Clone();
      // Rebinds the cached table and column fields to the clone's own objects, so the clone's rows
      // do not read columns of the source.
      cln.InitVars();
      return cln;
    }

    /// <summary>
    /// Tables and relations are not written as separate properties; the schema and serialization
    /// data restore them.
    /// </summary>
    protected override bool ShouldSerializeTables()
    {
      return false;
    }

    protected override bool ShouldSerializeRelations()
    {
      return false;
    }

    protected override void ReadXmlSerializable(XmlReader reader)
    {
      // Reset clears the current tables and data, so the incoming document replaces the contents
      // instead of merging into them.
      Reset();
      DataSet ds = new DataSet();
      // Reads schema and data into an untyped set, then follows the same steps as the
      // deserializing constructor: wrap Plugin, copy settings, merge, rebind.
      ds.ReadXml(reader);
      if (ds.Tables["Plugin"] != null)
      {
        Tables.Add(new PluginDataTable(ds.Tables["Plugin"]));
      }
      DataSetName = ds.DataSetName;
      Prefix = ds.Prefix;
      Namespace = ds.Namespace;
      Locale = ds.Locale;
      CaseSensitive = ds.CaseSensitive;
      EnforceConstraints = ds.EnforceConstraints;
      Merge(ds, false, MissingSchemaAction.Add);
      InitVars();
    }

    protected override XmlSchema GetSchemaSerializable()
    {
      MemoryStream stream = new MemoryStream();
      WriteXmlSchema(new XmlTextWriter(stream, null));
      // The stream is rewound after writing; without this the reader would start at the end and
      // find no schema.
      stream.Position = 0;
      return XmlSchema.Read(new XmlTextReader(stream), null);
    }

    internal void InitVars()
    {
      // A missing table gives null here; a table named Plugin that is not a PluginDataTable would
      // make the cast throw.
      tablePlugin = (PluginDataTable)Tables["Plugin"];
      if (tablePlugin != null)
      {
        tablePlugin.InitVars();
      }
    }

    private void InitClass()
    {
      DataSetName = "Plugins";
      Prefix = "";
      Namespace = "http://schemas.example/selranix/QASPlugins.xsd";
      // The locale is fixed to en-US and comparisons are case-insensitive; EnforceConstraints
      // makes the non-null column rules apply.
      Locale = new CultureInfo("en-US");
      CaseSensitive = false;
      EnforceConstraints = true;
      tablePlugin = new PluginDataTable();
      Tables.Add(tablePlugin);
    }

    private bool ShouldSerializePlugin()
    {
      return false;
    }

    private void SchemaChanged(object sender, CollectionChangeEventArgs e)
    {
      // Only Remove actions refresh; after the Plugin table is removed, tablePlugin becomes null.
      if (e.Action == CollectionChangeAction.Remove)
      {
        InitVars();
      }
    }

    public delegate void PluginRowChangeEventHandler(object sender, PluginRowChangeEvent e);

    [DebuggerStepThrough]
    public class PluginDataTable : DataTable, IEnumerable
    {
      private DataColumn columnPath;
      private DataColumn columnPriority;
      private DataColumn columnStartupObject;
      private DataColumn columnEnabled;
      private DataColumn columnPluginID;

      internal PluginDataTable()
        : base("Plugin")
      {
        InitClass();
      }

      internal PluginDataTable(DataTable table)
        : base(table.TableName)
      {
        // Only settings that differ from the source's own DataSet are copied, so equal values keep
        // being inherited. The source table must belong to a DataSet, since table.DataSet is
        // dereferenced.
        if (table.CaseSensitive != table.DataSet.CaseSensitive)
        {
          CaseSensitive = table.CaseSensitive;
        }
        // Locales are compared by name, so two CultureInfo objects for "en-US" count as equal.
        if (table.Locale.ToString() != table.DataSet.Locale.ToString())
        {
          Locale = table.Locale;
        }
        if (table.Namespace != table.DataSet.Namespace)
        {
          Namespace = table.Namespace;
        }
        Prefix = table.Prefix;
        MinimumCapacity = table.MinimumCapacity;
        DisplayExpression = table.DisplayExpression;
      }

      [Browsable(false)]
      public int Count
      {
        get
        {
          return Rows.Count;
        }
      }

      internal DataColumn PathColumn
      {
        get
        {
          return columnPath;
        }
      }

      internal DataColumn PriorityColumn
      {
        get
        {
          return columnPriority;
        }
      }

      internal DataColumn StartupObjectColumn
      {
        get
        {
          return columnStartupObject;
        }
      }

      internal DataColumn EnabledColumn
      {
        get
        {
          return columnEnabled;
        }
      }

      internal DataColumn PluginIDColumn
      {
        get
        {
          return columnPluginID;
        }
      }

      public PluginRow this[int index]
      {
        get
        {
          // Casts the row at that position; an index outside 0..Count-1 throws from the Rows
          // indexer.
          return (PluginRow)Rows[index];
        }
      }

      public event PluginRowChangeEventHandler PluginRowChanged;

      public event PluginRowChangeEventHandler PluginRowChanging;

      public event PluginRowChangeEventHandler PluginRowDeleted;

      public event PluginRowChangeEventHandler PluginRowDeleting;

      public void AddPluginRow(PluginRow row)
      {
        Rows.Add(row);
      }

      public PluginRow AddPluginRow(string Path, int Priority, string StartupObject, bool Enabled, int PluginID)
      {
        PluginRow rowPluginRow = (PluginRow)NewRow();
        // Values are assigned by position, so the array order must match the column order set in
        // InitClass: Path, Priority, StartupObject, Enabled, PluginID.
        rowPluginRow.ItemArray = new object[] { Path, Priority, StartupObject, Enabled, PluginID };
        Rows.Add(rowPluginRow);
        return rowPluginRow;
      }

      public IEnumerator GetEnumerator()
      {
        return Rows.GetEnumerator();
      }

      public override DataTable Clone()
      {
        PluginDataTable cln = (PluginDataTable)base.Clone();
        cln.InitVars();
        return cln;
      }

      protected override DataTable CreateInstance()
      {
        // Makes base Clone and similar calls produce a PluginDataTable instead of a plain
        // DataTable.
        return new PluginDataTable();
      }

      internal void InitVars()
      {
        // Columns are looked up by name; a missing one leaves its field null, and any row accessor
        // that uses it then fails.
        columnPath = Columns["Path"];
        columnPriority = Columns["Priority"];
        columnStartupObject = Columns["StartupObject"];
        columnEnabled = Columns["Enabled"];
        columnPluginID = Columns["PluginID"];
      }

      private void InitClass()
      {
        columnPath = new DataColumn("Path", typeof(string), null, MappingType.Element);
        Columns.Add(columnPath);
        columnPriority = new DataColumn("Priority", typeof(int), null, MappingType.Element);
        Columns.Add(columnPriority);
        columnStartupObject = new DataColumn("StartupObject", typeof(string), null, MappingType.Element);
        Columns.Add(columnStartupObject);
        columnEnabled = new DataColumn("Enabled", typeof(bool), null, MappingType.Element);
        Columns.Add(columnEnabled);
        columnPluginID = new DataColumn("PluginID", typeof(int), null, MappingType.Element);
        Columns.Add(columnPluginID);
        // None of the five columns accepts DBNull, so every value must be set before a row is
        // added, or Rows.Add throws.
        columnPath.AllowDBNull = false;
        columnPriority.AllowDBNull = false;
        columnStartupObject.AllowDBNull = false;
        columnEnabled.AllowDBNull = false;
        columnPluginID.AllowDBNull = false;
      }

      public PluginRow NewPluginRow()
      {
        return (PluginRow)NewRow();
      }

      protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
      {
        // Makes NewRow return PluginRow objects, which the casts in NewPluginRow and AddPluginRow
        // depend on.
        return new PluginRow(builder);
      }

      protected override Type GetRowType()
      {
        return typeof(PluginRow);
      }

      protected override void OnRowChanged(DataRowChangeEventArgs e)
      {
        // The base handler runs first and raises the untyped event; the typed event then follows
        // with the same row and action.
        base.OnRowChanged(e);
        if (PluginRowChanged != null)
        {
          PluginRowChanged(this, new PluginRowChangeEvent((PluginRow)e.Row, e.Action));
        }
      }

      protected override void OnRowChanging(DataRowChangeEventArgs e)
      {
        base.OnRowChanging(e);
        if (PluginRowChanging != null)
        {
          PluginRowChanging(this, new PluginRowChangeEvent((PluginRow)e.Row, e.Action));
        }
      }

      protected override void OnRowDeleted(DataRowChangeEventArgs e)
      {
        base.OnRowDeleted(e);
        if (PluginRowDeleted != null)
        {
          PluginRowDeleted(this, new PluginRowChangeEvent((PluginRow)e.Row, e.Action));
        }
      }

      protected override void OnRowDeleting(DataRowChangeEventArgs e)
      {
        // Raised before the deletion takes effect, so handlers still see the row's current values.
        base.OnRowDeleting(e);
        if (PluginRowDeleting != null)
        {
          PluginRowDeleting(this, new PluginRowChangeEvent((PluginRow)e.Row, e.Action));
        }
      }

      public void RemovePluginRow(PluginRow row)
      {
        Rows.Remove(row);
      }
    }

    [DebuggerStepThrough]
    public class PluginRow : DataRow
    {
      private PluginDataTable tablePlugin;

      internal PluginRow(DataRowBuilder rb)
        : base(rb)
      {
        // The owning table is cached once; the accessors read its cached column fields, so they
        // depend on InitVars having run on that table.
        tablePlugin = (PluginDataTable)Table;
      }

      public string Path
      {
        get
        {
          // The value is unboxed with a cast, which throws if the field holds DBNull, for example
          // on a new row not yet filled.
          return (string)this[tablePlugin.PathColumn];
        }
        set
        {
          this[tablePlugin.PathColumn] = value;
        }
      }

      public int Priority
      {
        get
        {
          return (int)this[tablePlugin.PriorityColumn];
        }
        set
        {
          this[tablePlugin.PriorityColumn] = value;
        }
      }

      public string StartupObject
      {
        get
        {
          return (string)this[tablePlugin.StartupObjectColumn];
        }
        set
        {
          this[tablePlugin.StartupObjectColumn] = value;
        }
      }

      public bool Enabled
      {
        get
        {
          return (bool)this[tablePlugin.EnabledColumn];
        }
        set
        {
          this[tablePlugin.EnabledColumn] = value;
        }
      }

      public int PluginID
      {
        get
        {
          return (int)this[tablePlugin.PluginIDColumn];
        }
        set
        {
          this[tablePlugin.PluginIDColumn] = value;
        }
      }
    }

    [DebuggerStepThrough]
    public class PluginRowChangeEvent : EventArgs
    {
      /// <summary>
      /// The row and action are fixed at construction and exposed read-only to handlers of the four
      /// typed events.
      /// </summary>
      private PluginRow eventRow;
      private DataRowAction eventAction;

      public PluginRowChangeEvent(PluginRow row, DataRowAction action)
      {
        eventRow = row;
        eventAction = action;
      }

      public PluginRow Row
      {
        get
        {
          return eventRow;
        }
      }

      public DataRowAction Action
      {
        get
        {
          return eventAction;
        }
      }
    }
  }
}
