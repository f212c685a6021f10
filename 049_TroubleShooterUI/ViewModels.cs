// The view models of the log collector's pages (049), which the pages create.
using System.ComponentModel;
using System.Linq;
using TroubleShooter.Core;
using TroubleShooter.UI.Properties;

namespace TroubleShooter.UI.Pages
{
	public abstract class PageViewModel : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		protected void Changed(string name)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(name));
		}
	}

	/// <summary>The customer's details; IsErrorLogged while a required one is missing (e-mail, last name, problem; the case number of an existing case).</summary>
	public class CustomerViewModel : PageViewModel
	{
		public string Email { get; set; }
		public string FirstName { get; set; }
		public string LastName { get; set; }
		public string Phone { get; set; }
		public string Country { get; set; }
		public string Company { get; set; }
		public bool IsExistingCase { get; set; }
		public string CaseNumber { get; set; }
		public string ProblemDescription { get; set; }

		public string Error
		{
			get
			{
				if (string.IsNullOrWhiteSpace(Email)) return Resources.Required_Email;
				if (string.IsNullOrWhiteSpace(LastName)) return Resources.Required_LastName;
				if (IsExistingCase && string.IsNullOrWhiteSpace(CaseNumber)) return Resources.Required_CaseNumber;
				if (string.IsNullOrWhiteSpace(ProblemDescription)) return Resources.Required_Problem;
				return null;
			}
		}

		public bool IsErrorLogged
		{
			get { return Error != null; }
		}
	}

	/// <summary>The tasks' warnings of the collection.</summary>
	public class WarningsPageViewModel : PageViewModel
	{
		public string Warnings
		{
			get
			{
				var lines = WizardStatics.GENERATOR.Model == null ? new string[0]
					: WizardStatics.GENERATOR.Warnings().Select(t => t.Name + ": " + t.Message).ToArray();
				return lines.Length == 0 ? Resources.Msg_NoWarnings : string.Join("\n", lines);
			}
		}
	}

	public class SuccessFinishPageViewModel : WarningsPageViewModel
	{
		public string Note { get; private set; }

		public void UpdateView()
		{
			Note = string.Format("{0}\n{1}", Resources.LabelFinishSuccessNote_Content, Archive.PATH);
			Changed("Note");
			Changed("Warnings");
		}
	}

	public class FailureFinishPageViewModel : PageViewModel
	{
		public string Note { get; private set; }

		/// <summary>The failure; when the upload failed, where the archive is for the FTP upload by hand.</summary>
		public void UpdateView()
		{
			Note = Archive.UPLOAD && Archive.PATH != null
				? string.Format("{0}\n{1}\n{2}", Resources.LabelFinishFailureNote1_Content, Resources.LabelFinishFailureNoteFtp_Content, Archive.PATH)
				: Resources.LabelFinishFailureNote1_Content;
			Changed("Note");
		}
	}

	public class CancelledFinishPageViewModel : PageViewModel
	{
		public string Note { get; private set; }

		public void UpdateView()
		{
			Note = Resources.LabelFinishCancelledNote_Content;
			Changed("Note");
		}
	}
}
