/*
 * Names three IP range forms, with explicit values 0, 1 and 2.
 */
namespace Ninja.Core.ConnectionFiltering
{
    public enum IpRangeType
    {
        Single = 0,
        Range = 1,
        Subnet = 2
    }
}
