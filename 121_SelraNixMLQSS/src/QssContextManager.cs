/*
 * Supplies the SMTP service instance number, read once from the rule store and then cached. The
 * constructor only stores the module context and marks the value as unread with -1. The first get
 * of SmtpSvcInstance fetches a rule-database object through remoting, reads the general rule and
 * keeps its SMTPSVCINSTANCE value.
 */
using System;

using LANDETRO.Common.ModuleContext;

using MEC;
using MEC.ConfigurationServices;

namespace SelraNix.ML.QSS
{
	/// <summary>
	/// Retrieves run-time operating parameters.
	/// </summary>
	public class QssContextManager : IQssContextManager
	{
		private readonly IMcx _mMcx;
		private int _mSmtpSvcInstance;
		private readonly MEC.RemotingActivator _remotingActivator;

		public QssContextManager(IMcx mcx)
		{
			this._remotingActivator = new MEC.RemotingActivator();

			mcx.logDebugInfo("QssContextManager::QssContextManager...");
			_mMcx = mcx;
			_mSmtpSvcInstance = -1;
			mcx.logDebugInfo("QssContextManager::QssContextManager...ok");
		}

		#region IQssContextManager Members

		/// <summary>
		/// Static, so every instance shares this one lock, and concurrent first reads on an
		/// instance run the remote lookup only once.
		/// </summary>
		private static readonly object ObjectLock = typeof(QssContextManager);

		public int SmtpSvcInstance
		{
			get
			{
				lock (ObjectLock)
				{
					if (_mSmtpSvcInstance == -1)
					{
						try
						{
							_mMcx.logDebugInfo("QssContextManager::get_SmtpSvcInstance::Initializing smtpsvcinstance...");
							IRuleDb pRuleDb = (IRuleDb)_remotingActivator.GetObject(typeof(IRuleDb));
							IRule pRule = pRuleDb.Read("Rule://general/<General>");

							// The cast needs a boxed int; any other stored type throws and lands
							// in the catch below.
							_mSmtpSvcInstance = (int)pRule.GetValue("SMTPSVCINSTANCE");
							_mMcx.logDebugInfo("QssContextManager::get_SmtpSvcInstance::smtpsvcinstance[" + _mSmtpSvcInstance + "]");
							_mMcx.logDebugInfo("QssContextManager::get_SmtpSvcInstance::Initializing smtpsvcinstance...ok");
						}
						catch (Exception exc)
						{
							_mMcx.logDebugError("QssContextManager::get_SmtpSvcInstance::Initializing smtpsvcinstance..." + exc.ToString());
							// Any failure leaves 1 rather than -1, so later gets return 1 without
							// retrying the lookup.
							_mSmtpSvcInstance = 1;
						}
					}

					return _mSmtpSvcInstance;
				}
			}
		}

		#endregion
	}
}
