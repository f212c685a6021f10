using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace MailEssentials.Utilities.Composition
{
	/// <summary>A service that needs a call once its properties are set.</summary>
	public interface IInitializable
	{
		void Initialize();
	}

	public enum ReuseScope
	{
		/// <summary>A new instance for every resolve.</summary>
		None,
		/// <summary>One instance for the container.</summary>
		Container,
		/// <summary>One instance for the running program.</summary>
		ApplicationInstance
	}

	public interface IContainer
	{
		T Resolve<T>();
		void Setup(Action<Container> setup);
	}

	/// <summary>
	/// A small dependency container: services are registered against a concrete type and a reuse
	/// scope (the last registration of a service wins); resolving creates the type, sets its public
	/// settable properties whose type is a registered service, then calls IInitializable.Initialize.
	/// </summary>
	public class Container : IContainer
	{
		private static readonly Dictionary<Type, object> ApplicationInstances = new Dictionary<Type, object>();
		private readonly Dictionary<Type, Registration> _registrations = new Dictionary<Type, Registration>();
		private readonly Dictionary<Type, object> _instances = new Dictionary<Type, object>();

		public abstract class Registration
		{
			internal Type Concrete;
			internal ReuseScope Scope;
			internal object Instance;
		}

		public sealed class Registration<T> : Registration
		{
			public Registration<T> FromConcreteType<TImpl>() where TImpl : T
			{
				Concrete = typeof(TImpl);
				return this;
			}

			public Registration<T> FromInstance(T instance)
			{
				Instance = instance;
				return this;
			}

			public Registration<T> Scoped(ReuseScope scope)
			{
				Scope = scope;
				return this;
			}
		}

		public void Setup(Action<Container> setup)
		{
			setup(this);
		}

		public Registration<T> Register<T>()
		{
			var registration = new Registration<T> { Concrete = typeof(T) };
			_registrations[typeof(T)] = registration;
			return registration;
		}

		/// <summary>Registers a concrete type as itself (a new instance for every resolve).</summary>
		public void Register(Type type)
		{
			_registrations[type] = new Registration<object> { Concrete = type };
		}

		/// <summary>Registers T as itself (a new instance for every resolve).</summary>
		public void RegisterConcreteService<T>()
		{
			Register(typeof(T));
		}

		public T Resolve<T>()
		{
			return (T)Resolve(typeof(T));
		}

		public object Resolve(Type service)
		{
			Registration registration;
			if (!_registrations.TryGetValue(service, out registration))
				throw new InvalidOperationException("No service registered for " + service.FullName);
			if (registration.Instance != null)
				return registration.Instance;

			Dictionary<Type, object> cache = registration.Scope == ReuseScope.ApplicationInstance ? ApplicationInstances
				: registration.Scope == ReuseScope.Container ? _instances : null;
			object instance;
			if (cache != null && cache.TryGetValue(registration.Concrete, out instance))
				return instance;

			instance = Activator.CreateInstance(registration.Concrete);
			if (cache != null)
				cache[registration.Concrete] = instance;
			foreach (PropertyInfo property in registration.Concrete.GetProperties(BindingFlags.Public | BindingFlags.Instance)
				.Where(p => p.CanWrite && p.GetSetMethod() != null && _registrations.ContainsKey(p.PropertyType)))
			{
				property.SetValue(instance, Resolve(property.PropertyType), null);
			}
			(instance as IInitializable)?.Initialize();
			return instance;
		}
	}
}
