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
        Bit = 11
    }

    [Serializable]
    public class SchemaField
    {
        public string Alias { get; set; }
        public string Name { get; set; }
        public SchemaFieldType Type { get; set; }
    }
}
