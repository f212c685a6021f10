using System;

namespace MEC
{
	public interface IRemotingActivator
	{
		/// <summary>
		/// Get an object instance. Don't throw.
		/// </summary>
		object GetObject(Type type);

		/// <summary>
		/// Try to get an object instance. Don't throw.
		/// </summary>
		bool TryGetObject(Type type, out object instance);

		/// <summary>
		/// Get an object instance. Don't throw.
		/// </summary>
		T GetObject<T>();

		/// <summary>
		/// Try to get an object instance. Don't throw.
		/// </summary>
		bool TryGetObject<T>(out T instance);
	}
}
