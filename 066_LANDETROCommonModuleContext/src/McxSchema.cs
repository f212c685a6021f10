/*
 * Gathers the string constants of the module context: separator lines, registry-related file and
 * value names, and URI-shaped keys that name entries in the McxImpl property table.
 */
namespace LANDETRO.Common.ModuleContext
{
	/// <summary>
	/// Schema managed by MCX
	/// </summary>
	public class McxSchema
	{
        
        //Constants ///////////////////////////////////////////////////////////

        public const string MCXCONST_DOUBLESEP  =
            "=======================================================================================";
        public const string MCXCONST_SINGLESEP  =
            "---------------------------------------------------------------------------------------";
        public const string MCXCONST_HASHSEP    =
            "#######################################################################################";
        /// <summary>
        /// Names of an ini file and of two registry values, all kept as plain strings.
        /// </summary>
        public const string MCXCONST_REGENTRYFILENAME   = "registrykey.ini";
        public const string MCXCONST_DEBUGREGVALUE      = "debug";
        public const string MCXCONST_DEBUGLOGDIRREGVALUE = "logdir";

        //Prop IDs ////////////////////////////////////////////////////////////

        /// <summary>
        /// Product repository directory
        /// </summary>
        public const string MCXPROP_PRODUCTDIR      = 
            "http://mcx_prop/product/directory"; // R/O

        /// <summary>
        /// These keys are only Hashtable keys for getProp and setProp, so the URI form is a naming
        /// style, and a lookup matches only when the string is exactly equal.
        /// </summary>
        public const string MCXPROP_PRODUCTDATDIR   = 
            "http://mcx_prop/product/datadirectory";

        public const string MCXPROP_PRODUCTTEMPDIR  = 
            "http://mcx_prop/product/tempdirectory";

        /// <summary>
        /// This key and the next three use the "mcxprop" prefix, not "mcx_prop", so copy keys
        /// exactly and do not rebuild them from a pattern.
        /// </summary>
        public const string MCXPROP_PRODUCTDEBUGLOGDIR  = 
            "http://mcxprop/product/debugdirectory";

        public const string MCXPROP_BASEREGKEY =
            "http://mcxprop/product/baseregkey";

        public const string MCXPROP_CONFIGREGKEY =
            "http://mcxprop/product/configregkey";

        public const string MCXPROP_DEBUGMODE =
            "http://mcxprop/product/debug_mode";

        public const string MCXPROP_MODULETRACERNAME =
            "http://mcx_prop/module/tracername"; // R/O

        /// <summary>
        /// McxImpl.initContext sets this key to the folder of the executing assembly.
        /// </summary>
        public const string MCXPROP_MODULEDIR       = 
            "http://mcx_prop/module/directory";  // R/O

		/// <summary>
		/// The class holds only constants, so an instance carries no state.
		/// </summary>
		public McxSchema()
		{
		}
	}
}
