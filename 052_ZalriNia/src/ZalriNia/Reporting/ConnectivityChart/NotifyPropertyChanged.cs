using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace ZalriNia.Reporting.ConnectivityChart
{
	/// <summary>
	/// Implements the <see cref="System.ComponentModel.INotifyPropertyChanged"/> interface.
	/// </summary>
	public class NotifyPropertyChanged : System.ComponentModel.INotifyPropertyChanged
	{
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raises the <see cref="PropertyChanged"/> event.
		/// </summary>
		protected virtual void OnPropertyChanged(string propertyName)
		{
			var pc = this.PropertyChanged;
			if (pc != null)
				pc(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Raises the <see cref="PropertyChanged"/> event.
		/// </summary>
		protected virtual void OnPropertyChanged<T>(Expression<Func<T>> propertyExpression)
		{
			var memberExpression = (MemberExpression)propertyExpression.Body;
			var propertyInfo = (PropertyInfo)memberExpression.Member;
			var propertyName = propertyInfo.Name;

			this.OnPropertyChanged(propertyName);
		}

		/// <summary>
		/// Sets a backing field from <paramref name="backingFieldExpression"/> to <paramref name="newValue"/> and raises property changed for 
		/// the field represented by <paramref name="propertyExpression"/>.
		/// </summary>
		/// <typeparam name="T">Type of the property value.</typeparam>
		/// <param name="backingFieldExpression">Expression pointing to the backing field to which the value should be set.</param>
		/// <param name="newValue">Value to set on the backing field.</param>
		/// <param name="propertyExpression">Expression pointing to the property of which the value changed.</param>
		public void SetValue<T>(Expression<Func<T>> backingFieldExpression, T newValue, Expression<Func<T>> propertyExpression)
		{
			var memberExpression = (MemberExpression)backingFieldExpression.Body;
			var fieldInfo = (FieldInfo)memberExpression.Member;
			var oldValue = (T)fieldInfo.GetValue(this);

			if (!EqualityComparer<T>.Default.Equals(oldValue, newValue))
			{
				fieldInfo.SetValue(this, newValue);
				this.OnPropertyChanged(propertyExpression);
			}
		}
	}
}
