/*
 * A disclaimer added to outgoing mail for a domain or a user/group, in HTML and plain text,
 * above or below the message, with the users it is not added for.
 */
using System;
using System.Collections.Generic;

namespace MEC.Configuration.Base
{
    [Serializable]
    public class DisclaimerObj
    {
        public DisclaimerObj()
        {
            Exclusions = new List<DisclaimerExclusion>();
        }

        public int Id { get; set; }
        public string Name { get; set; }
        public bool IsEnabled { get; set; }
        public int Priority { get; set; }
        public DisclaimerType Type { get; set; }
        public string TypeText { get; set; }
        public string UserOrGroupOrDomain { get; set; }
        public DisclaimerPosition Position { get; set; }
        public string PositionText { get; set; }
        public string HTML { get; set; }
        public DisclaimerEncoding HTMLEncoding { get; set; }
        public string Text { get; set; }
        public DisclaimerEncoding TextEncoding { get; set; }
        public List<DisclaimerExclusion> Exclusions { get; set; }
    }

    [Serializable]
    public class DisclaimerExclusion
    {
        public int DisclaimerId { get; set; }
        public string Object { get; set; }
    }
}
