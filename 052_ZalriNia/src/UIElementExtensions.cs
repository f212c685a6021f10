/*
 * Walks a WPF element tree and disposes what it can reach: panel children, a border's child, the
 * content of content controls and presenters, and a framework element's resources. Each reached
 * element is recursed into, and non-element content or resources that implement IDisposable are
 * disposed. Tooltips and command bindings are cleared on the way. A static set, guarded by a lock,
 * holds elements whose disposal is in progress, so reaching one again during that walk returns at
 * once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;

/// <summary>
/// Provides extension methods related to the <see cref="UIElement"/> type.
/// </summary>
public static class UIElementExtensions
{
	/// <summary>
	/// Elements that are currently being disposed.
	/// </summary>
	private static readonly HashSet<UIElement> Disposing = new HashSet<UIElement>();

	/// <summary>
	/// Calls Dispose() on <paramref name="element"/> as well as its direct child element if it is any or a
	/// <see cref="ContentPresenter"/>.
	/// </summary>
	/// <param name="element">Element to call Dispose() on.</param>
	public static void DisposeRecursive(this UIElement element)
	{
		// The set is static and shared by all callers, so every read and write of it happens under
		// this lock.
		lock (Disposing)
		{
			if (Disposing.Contains(element))
			{
				return;
			}

			Disposing.Add(element);
		}

		try
		{
			// A null element still passes the guard, because HashSet accepts null, and returns
			// here; the finally block then removes it again.
			if (element == null)
				return;

			var panel = element as Panel;
			if (panel != null)
			{
				foreach (UIElement child in panel.Children)
					child.DisposeRecursive();
			}

			var border = element as Border;
			if (border != null && border.Child != null)
				border.Child.DisposeRecursive();

			var contentControl = element as ContentControl;
			if (contentControl != null && contentControl.Content != null)
			{
				var contentUIElement = contentControl.Content as UIElement;
				if (contentUIElement != null)
					contentUIElement.DisposeRecursive();

				var disposable = contentControl.Content as IDisposable;
				if (disposable != null)
					disposable.Dispose();
			}

			var contentPresenter = element as ContentPresenter;
			if (contentPresenter != null && contentPresenter.Content != null)
			{
				var contentUIElement = contentPresenter.Content as UIElement;
				if (contentUIElement != null)
					contentUIElement.DisposeRecursive();

				var disposable = contentPresenter.Content as IDisposable;
				if (disposable != null)
					disposable.Dispose();
			}

			ToolTipService.SetToolTip(element, null);

			if (element.CommandBindings != null)
				element.CommandBindings.Clear();

			var frameworkElement = element as FrameworkElement;
			if (frameworkElement != null)
			{
				foreach (DictionaryEntry item in frameworkElement.Resources)
				{
					var uiElement = item.Value as UIElement;
					if (uiElement != null)
						uiElement.DisposeRecursive();

					var disposable = item.Value as IDisposable;
					if (disposable != null)
						disposable.Dispose();
				}
			}

			// The element itself is disposed last, after its children, content and resources.
			var disposableElement = element as IDisposable;
			if (disposableElement != null)
				disposableElement.Dispose();
		}
		finally
		{
			lock (Disposing)
			{
				// Removal in finally runs even when a dispose call throws, so the element is not
				// left marked and can be disposed by a later call.
				Disposing.Remove(element);
			}
		}
	}
}
