// Stand-in for the add-in module base (ADXAddinModule): Outlook connects to the module (OnConnection, as
// IDTExtensibility2 does), which keeps the host application, hooks its Outlook application events components
// to the host's explorer and raises AddinInitialize; a ribbon callback (OnAction, the control's Id as Outlook
// passes it) raises the OnClick of that ribbon button in the module's container; SendMessage posts the message
// back to the thread that connected the module (its hidden window's part) and raises OnSendMessage there.
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;

namespace AddinExpress.MSO
{
    public delegate void ADXEvents_EventHandler(object sender, EventArgs e);
    public delegate void ADXSendMessage_EventHandler(object sender, ADXSendMessageEventArgs e);

    public enum ADXOfficeHostApp { ohaOutlook = 0x10 }

    public class ADXSendMessageEventArgs : EventArgs
    {
        public ADXSendMessageEventArgs(int message) { Message = message; }
        public int Message { get; private set; }
    }

    public interface IRibbonControl
    {
        string Id { get; }
    }

    public class ADXAddinModule : Component
    {
        private SynchronizationContext context;

        public static ADXAddinModule CurrentInstance { get; private set; }

        public object HostApplication { get; private set; }

        public bool RegisterForAllUsers { get; set; }
        public ADXOfficeHostApp SupportedApps { get; set; }

        public event ADXEvents_EventHandler AddinInitialize;
        public event ADXSendMessage_EventHandler OnSendMessage;

        public virtual IContainer GetContainer()
        {
            return null;
        }

        public static void ADXRegister(Type t) { }
        public static void ADXUnregister(Type t) { }
        public virtual void UninstallControls() { }

        public void OnConnection(object application, int connectMode, object addInInst, ref Array custom)
        {
            CurrentInstance = this;
            HostApplication = application;
            context = SynchronizationContext.Current;
            foreach (ADXOutlookAppEvents events in GetContainer().Components.OfType<ADXOutlookAppEvents>())
                events.Connect(application as Microsoft.Office.Interop.Outlook._Application);
            if (AddinInitialize != null) AddinInitialize(this, EventArgs.Empty);
        }

        public void OnAction(IRibbonControl control)
        {
            ADXRibbonButton button = GetContainer().Components.OfType<ADXRibbonButton>().FirstOrDefault(b => b.Id == control.Id);
            if (button != null)
                button.RaiseClick(control);
        }

        public void SendMessage(int message)
        {
            SendOrPostCallback raise = state => { if (OnSendMessage != null) OnSendMessage(this, new ADXSendMessageEventArgs(message)); };
            if (context != null) context.Post(raise, null); else raise(null);
        }
    }
}
