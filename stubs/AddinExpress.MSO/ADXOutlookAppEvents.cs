// Stand-in for the module's Outlook application events component (ADXOutlookAppEvents): the explorer's
// SelectionChange becomes ExplorerSelectionChange; the other events are declared for the module's handlers.
using System;
using System.ComponentModel;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace AddinExpress.MSO
{
    public delegate void ADXOlInspector_EventHandler(object sender, object inspector, string folderName);
    public delegate void ADXOlExplorer_EventHandler(object sender, object explorer);

    public class ADXOutlookAppEvents : Component
    {
        public ADXOutlookAppEvents(IContainer container) { container.Add(this); }

        public event EventHandler Quit;
        public event ADXOlInspector_EventHandler NewInspector;
        public event ADXOlInspector_EventHandler InspectorClose;
        public event ADXOlExplorer_EventHandler ExplorerSelectionChange;

        internal void Connect(Outlook._Application application)
        {
            Outlook.Explorer explorer = application.ActiveExplorer();
            explorer.SelectionChange += () => { if (ExplorerSelectionChange != null) ExplorerSelectionChange(this, explorer); };
        }
    }
}
