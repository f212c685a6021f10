using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using MailEssentials.Reporting.ConnectivityChart;

namespace ZalriNia.Reporting.ConnectivityChart
{
	/// <summary>
	/// Represents a UI element that will be used to represent a contact's label on a <see cref="ConnectivityGraph"/> chart.
	/// </summary>
	public class ContactLabel : BaseLabel
	{
		/// <summary>
		/// The configuration instance to use when rendering the visual representation of this label.
		/// </summary>
		public new ContactLabelConfig Config { get { return (ContactLabelConfig)base.Config; } protected set { base.Config = value; } }

		/// <summary>
		/// The contact represented the parent <see cref="ConnectivityGraph"/> by this <see cref="ContactLabel"/>.
		/// </summary>
		public ContactNode Contact { get; protected set; }

		/// <summary>
		/// The graph to which this label's contact will belong.
		/// </summary>
		public override ConnectivityGraph Graph { get { return Contact.Graph; } }

		/// <summary>
		/// Specifies where the label should be rendered in respect to its contact's marker on the parent <see cref="ConnectivityGraph"/>.
		/// </summary>
		public ContactLabelPlacement Placement { get; set; }

		/// <summary>
		/// Specifies the color to use when rendering text, background, border, etc for this label and its associated contact.
		/// </summary>
		public override Color ClusterColor { get { return Contact.ClusterColor; } }
		/// <summary>
		/// Specifies the direction to use when adding a drop shadow to this label.  The label will copy this value from the contact whose representation precedes the label itself in the chart.
		/// </summary>
		public override double ShadowDirection { get { return Contact.ShadowDirection; } }

		/// <summary>
		/// Initializes a new <see cref="ContactLabel"/> instance for the given <paramref name="contact" /> and <paramref name="config"/> instances.
		/// </summary>
		public ContactLabel(BaseLabelConfig config, ContactNode contact) : base(config)
		{
			Contact = contact;
		}

		/// <summary>
		/// Gets the text to display for this contact.
		/// </summary>
		public override string GetDisplayText()
		{
			bool wantsDisplayName = string.IsNullOrEmpty(Contact.MailAddress) || (!string.IsNullOrWhiteSpace(Contact.DisplayName) && (Contact.IsSourceContact || Contact.DomainCluster.IsLabelled));
			string text = wantsDisplayName ? Contact.DisplayName : Contact.MailAddress;

            text = TruncateEnd(text, Config.MaxCharacters);

			return text;
		}

		/// <summary>
		/// Calculates the position where this label should be displayed on the parent <see cref="ConnectivityGraph"/>, with respect to, its underlying <see cref="Contact"/>.
		/// </summary>
		public override void CalculatePosition()
		{
			double markerDistance = Config.MarkerDistance;

			switch (Placement)
			{
				case ContactLabelPlacement.Top:
					Left = Contact.Marker.Center.X - DesiredSize.Width / 2;
					Top = Contact.Marker.Top - DesiredSize.Height - markerDistance;
					break;
				case ContactLabelPlacement.Bottom:
					Left = Contact.Marker.Center.X - DesiredSize.Width / 2;
					Top = Contact.Marker.Bottom + markerDistance;
					break;
				case ContactLabelPlacement.Left:
					Left = Contact.Marker.Left - DesiredSize.Width - markerDistance;
					Top = Contact.Marker.Center.Y - DesiredSize.Height / 2;
					break;
				case ContactLabelPlacement.Right:
					Left = Contact.Marker.Right + markerDistance;
					Top = Contact.Marker.Center.Y - DesiredSize.Height / 2;
					break;
				case ContactLabelPlacement.Center:
					Left = Contact.Marker.Center.X - DesiredSize.Width / 2;
					Top = Contact.Marker.Center.Y - DesiredSize.Height / 2;
					break;
			}
		}

	}
}
