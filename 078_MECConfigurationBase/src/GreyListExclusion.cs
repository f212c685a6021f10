/*
 * Holds one grey list exclusion entry as a string plus a direction. The one-argument constructor
 * leaves GreyListExclusionDirection at its enum default value.
 */
using System;

namespace MEC.Configuration.Base
{
    [Serializable]
    public class GreyListExclusion
    {
        public GreyListExclusion(string exclusion)
        {
            Exclusion = exclusion;
        }
        public GreyListExclusion(string exclusion,GreyListExclusionDirection direction)
        {
            Exclusion = exclusion;
            GreyListExclusionDirection = direction;
        }

        public string Exclusion { get; set; }
        public GreyListExclusionDirection GreyListExclusionDirection { get; set; }
    }
}
