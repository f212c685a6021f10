/*
 * Data contracts that ISynchronizedConfiguration passes between the master and the slave nodes
 * of a multi-node setup. No caller reads their members, so they carry none.
 */
using System.Runtime.Serialization;

namespace MEC.Configuration.Base
{
    [DataContract]
    public class ChunkSize
    {
    }

    [DataContract]
    public class TemplateName
    {
    }

    [DataContract]
    public class GWContract
    {
    }

    [DataContract]
    public class GBContract
    {
    }

    [DataContract]
    public class AWContract
    {
    }

    [DataContract]
    public class PWContract
    {
    }

    [DataContract]
    public class PBContract
    {
    }

    [DataContract]
    public class PSContract
    {
    }

    [DataContract]
    public class SUContract
    {
    }

    [DataContract]
    public class LDContract
    {
    }

    [DataContract]
    public class KFContract
    {
    }

    [DataContract]
    public class KFUserContract
    {
    }

    [DataContract]
    public class KFSubjContract
    {
    }

    [DataContract]
    public class KFBodyContract
    {
    }

    [DataContract]
    public class KFAttContract
    {
    }

    [DataContract]
    public class AFContract
    {
    }

    [DataContract]
    public class AFUserContract
    {
    }

    [DataContract]
    public class AFAttContract
    {
    }

    [DataContract]
    public class ACFContract
    {
    }

    [DataContract]
    public class ACFUserContract
    {
    }

    [DataContract]
    public class DEContract
    {
    }

    [DataContract]
    public class DEExclusionContract
    {
    }

    [DataContract]
    public class EEContract
    {
    }

    [DataContract]
    public class EELContract
    {
    }

    [DataContract]
    public class AccessControlContract
    {
    }

    [DataContract]
    public class AntispamContract
    {
    }

    [DataContract]
    public class AutoupdateContract
    {
    }

    [DataContract]
    public class GeneralSettingsSyncContract
    {
    }

    [DataContract]
    public class HtmlSanitizerObjContract
    {
    }

    [DataContract]
    public class PluginGroupContract
    {
    }

    [DataContract]
    public class TEMContract
    {
    }

    [DataContract]
    public class TMContract
    {
    }

    [DataContract]
    public class TRContract
    {
    }

    [DataContract]
    public class VSContract
    {
    }

    [DataContract]
    public class VSLContract
    {
    }

    [DataContract]
    public class VSLPriorityContract
    {
    }

}
