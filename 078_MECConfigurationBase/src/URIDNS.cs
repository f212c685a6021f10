/*
 * Gives DNS its own serializable type for URI blocklist entries and adds no members.
 */
using System;

namespace MEC.Configuration.Base
{
    [System.SerializableAttribute()]
    public class URIDNS : DNS
    {
    }
}
