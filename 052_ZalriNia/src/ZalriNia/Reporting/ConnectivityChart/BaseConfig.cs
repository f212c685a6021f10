using System.Linq.Expressions;

namespace ZalriNia.Reporting.ConnectivityChart
{
	/// <summary>
	/// Base class used to encapsulate configuration for <see cref="ConnectivityGraph"/> instances.
	/// </summary>
	public abstract class BaseConfig : NotifyPropertyChanged
	{
		/// <summary>
		/// Creates new <see cref="BaseConfig"/> instance.
		/// </summary>
		protected BaseConfig()
		{

		}
	}
}
