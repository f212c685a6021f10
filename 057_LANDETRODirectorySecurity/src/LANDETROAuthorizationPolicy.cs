/*
 * Copies the principal chosen during authentication into the evaluation context, rejecting the
 * call with a fault when that principal carries a directory error.
 */
#region Using Directives

using System;
using System.IdentityModel.Policy;
using System.IdentityModel.Claims;
using System.ServiceModel;
using LANDETRO.Directory.Data;
using System.Security.Principal;

#endregion

namespace LANDETRO.Directory.Security
{
    /// <summary>
    /// LANDETROAuthorizationPolicy implementation
    /// </summary>
    public class LANDETROAuthorizationPolicy : IAuthorizationPolicy
    {
        /// <summary>
        /// Each policy instance gets its own identifier, exposed through Id.
        /// </summary>
        private Guid id = Guid.NewGuid();

        public bool Evaluate(EvaluationContext evaluationContext, ref object state)
        {
            IPrincipal principal = OperationContext.Current.IncomingMessageProperties["Principal"] as IPrincipal;
            GFIDSPrincipal dsPrincipal = principal as GFIDSPrincipal;

            if (dsPrincipal != null)
            {
                GFIDSIdentity credentials = principal.Identity as GFIDSIdentity;
                // A GFIDSPrincipal whose identity holds an error becomes a FaultException carrying
                // that error, so the operation never runs.
                if (credentials.Error != null)
                    throw new FaultException<GFIDSError>(new GFIDSError(credentials.Error.DirectoryError), credentials.Error.DirectoryError.ToString());
            }

            evaluationContext.Properties["Principal"] = principal;

            // Returning true marks evaluation as complete, so WCF does not call this policy again
            // for the same context.
            return true;
        }

        private IIdentity GetClientIdentity(EvaluationContext evaluationContext)
        {
            return null;
        }

        public ClaimSet Issuer
        {
            get { return ClaimSet.System; }
        }

        public string Id
        {
            get { return this.id.ToString(); }
        }
    }
}
