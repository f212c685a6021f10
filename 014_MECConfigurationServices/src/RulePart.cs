/*
 * Names the two parts of a rule: table alias and ID.
 */
namespace MEC.ConfigurationServices
{
    public enum RulePart
    {
        TableAlias = 0,
        ID = 1
    }
}
