using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;

namespace LANDETRO.Common.Win.Localization
{
	/// <summary>Which text wins when a form is localized: the form's own (code-behind) text or the product's strings.</summary>
	public enum LocalizationOrder
	{
		VariableFirst,
		Codebehind
	}

	/// <summary>
	/// Designer component that localizes the forms added to it for a product and culture.
	/// Partial: other members live in other files of this folder.
	/// </summary>
	public partial class LocalizationProvider : Component
	{
		private readonly List<Form> forms = new List<Form>();

		public LocalizationProvider()
		{
		}

		public LocalizationProvider(IContainer container)
		{
			container.Add(this);
		}

		public void AddForm(Form form)
		{
			forms.Add(form);
		}

		/// <summary>
		/// Sets the UI culture of the calling thread. With Codebehind the texts the forms got from
		/// their own resources stay; otherwise a text the product's strings have for
		/// "product.form.control" replaces the control's text.
		/// </summary>
		public void ApplyCulture(string product, string culture, LocalizationOrder order)
		{
			Thread.CurrentThread.CurrentUICulture = GetCulture(culture);
			if (order == LocalizationOrder.Codebehind)
				return;
			foreach (Form form in forms)
				Apply(product + "." + form.Name, form);
		}

		/// <summary>The culture of that name; a name the system does not know (callers pass "en-EN") falls back to its language.</summary>
		private static CultureInfo GetCulture(string culture)
		{
			try
			{
				return new CultureInfo(culture);
			}
			catch (CultureNotFoundException)
			{
				return new CultureInfo(culture.Split('-')[0]);
			}
		}

		private static void Apply(string prefix, Control control)
		{
			foreach (Control child in control.Controls)
			{
				string text = LANDETRO.Common.Localization.SimpleStrings.Lookup(prefix + "." + child.Name);
				if (text != null)
					child.Text = text;
				Apply(prefix, child);
			}
		}
	}

	/// <summary>The product's message box: shows the text with the caption, buttons and icon over the owner.</summary>
	public static class MessageBox
	{
		public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
		{
			return System.Windows.Forms.MessageBox.Show(owner, text, caption, buttons, icon);
		}
	}
}
