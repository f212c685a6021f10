/*
 * Two outcomes for a found token: skip the disclaimer, or disclaim only then.
 */
namespace Ninja.Plugins.Disclaimers
{
    public enum TokenFoundAction
    {
        DoNotDisclaim,
        OnlyDisclaim
    }
}
