// The product's WPF wizard navigation (LANDETRO.Common.WPF.Navigation), which the log collector UI (049) uses:
// a region's history of pages with Back/Next, and the contract of a page in it.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;

namespace LANDETRO.Common.WPF.Navigation
{
	/// <summary>A page of a navigation region.</summary>
	public interface INavigateable
	{
		/// <summary>Whether the region may leave this page.</summary>
		bool CanNavigate(NavigationViewModel vm);

		FrameworkElement GetUIElement();

		/// <summary>The page has become the current one.</summary>
		void Navigated(NavigationViewModel vm);
	}

	/// <summary>
	/// The pages of one region: the current page, those behind it (Back) and the one queued next (AddNextEntry, Next).
	/// The navigator control binds to it.
	/// </summary>
	public class NavigationViewModel : INotifyPropertyChanged
	{
		private readonly Stack<INavigateable> back = new Stack<INavigateable>();
		private INavigateable next;
		private INavigateable current;
		private bool nextAllowed, backAllowed, disableNavigator;

		public NavigationViewModel(string regionName, Dispatcher dispatcher)
		{
			RegionName = regionName;
			Dispatcher = dispatcher;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public string RegionName { get; private set; }
		public Dispatcher Dispatcher { get; private set; }

		public INavigateable Current
		{
			get { return current; }
			private set { current = value; Changed("Current"); Changed("CurrentElement"); }
		}

		public FrameworkElement CurrentElement
		{
			get { return current == null ? null : current.GetUIElement(); }
		}

		public bool NextAllowed { get { return nextAllowed; } set { nextAllowed = value; Changed("NextAllowed"); } }
		public bool BackAllowed { get { return backAllowed; } set { backAllowed = value; Changed("BackAllowed"); } }
		/// <summary>Hides the Back and Next buttons (a final page).</summary>
		public bool DisableNavigator { get { return disableNavigator; } set { disableNavigator = value; Changed("DisableNavigator"); } }

		/// <summary>Queues the page that Next goes to.</summary>
		public void AddNextEntry(INavigateable page)
		{
			next = page;
		}

		public void Next()
		{
			if (next == null || !NextAllowed || (current != null && !current.CanNavigate(this)))
				return;
			if (current != null)
				back.Push(current);
			INavigateable page = next;
			next = null;
			Show(page);
		}

		public void Back()
		{
			if (back.Count == 0 || !BackAllowed || (current != null && !current.CanNavigate(this)))
				return;
			next = null;
			Show(back.Pop());
		}

		private void Show(INavigateable page)
		{
			Current = page;
			BackAllowed = back.Count > 0;
			page.Navigated(this);
		}

		private void Changed(string name)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(name));
		}
	}
}
