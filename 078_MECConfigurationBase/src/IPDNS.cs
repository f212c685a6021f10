/*
 * Adds nothing to DNS, but gives IP blocklist entries their own type.
 */
using System;

namespace MEC.Configuration.Base
{
    [Serializable]
    public class IPDNS : DNS
    {

    }
}
