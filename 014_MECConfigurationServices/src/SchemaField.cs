using System;

namespace MEC.ConfigurationServices
{
    [Serializable]
    public enum SchemaFieldType
    {
        Unknown = -1,
        LinkedTable = 1,
        Long = 3,
        DateTime = 7,
        VarChar = 8,
        Bit = 11,
        DataTable = 0x200C      // VT_ARRAY | VT_VARIANT: rows of values, bound like a linked table
    }

    [Serializable]
    public class SchemaField
    {
        public string Alias { get; set; }
        public string Name { get; set; }
        public SchemaFieldType Type { get; set; }
    }
}
