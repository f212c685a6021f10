namespace SelraNix.ML.MECS
{
    public partial class Configuration
    {
        /// <summary>The in-process configuration, as its interface (the post-install wizard's helpers 062 use it).</summary>
        public static IConfiguration CreateInstance()
        {
            return new Configuration();
        }
    }
}
