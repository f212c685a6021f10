/*
 * The in-process MECS configuration: only what its callers use. The administrator's address is the
 * MANAGEREMAIL value of the general rule in the rules database, reached through ConfigurationService
 * (the remoting client rows of the calling program name it).
 */
using MEC;
using MEC.ConfigurationServices;

namespace SelraNix.ML.MECS
{
    public partial class Configuration
    {
        public string GetAdministrator()
        {
            IRuleDb rules = new RemotingActivator().GetObject<IRuleDb>();
            IRule general = rules.Read("Rule://general/<General>");
            try
            {
                return System.Convert.ToString(general.GetValue(GENERAL.MANAGEREMAIL));
            }
            finally
            {
                general.Close();
            }
        }
    }
}
