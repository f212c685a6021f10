namespace MEC.Configuration.Base
{
    public enum MultiNodeStatus
    {
        /// <summary>
        /// Indicates that Multi-Node is disabled
        /// </summary>
        None,
        /// <summary>
        /// Indicates that this instance is part of Multi-Node. It is also the master node of Multi-Node currently.
        /// </summary>
        Master,
        /// <summary>
        /// Indicates that this instance is part of Multi-Node. It is also a slave node of Multi-Node currently.
        /// </summary>
        Slave,
        NONE = None,
        Disabled = None,
        Off = None,
        Idle = None,
        NotApplicable = None,
        SingleNode = None,
        Standalone = None,
        Unconfigured = None,
        MASTER = Master,
        master = Master,
        Controller = Master,
        SLAVE = Slave,
        slave = Slave
    }
}
