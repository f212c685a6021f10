// Does Outlook's part for the add-in module (107): creates it by its ProgId's class from bin/IxraRel.dll,
// connects it to an Outlook over a mailbox folder (start-up), then selects the first message of the Inbox and
// clicks the module's Spam ribbon button, selects the second and clicks Not Spam. A dialog the add-in opens
// (log-in) is closed after a few seconds, as a user who cancels it would.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using AddinExpress.MSO;
using Outlook = Microsoft.Office.Interop.Outlook;

class RibbonControl : IRibbonControl
{
    public string Id { get; set; }
}

static class Program
{
    [STAThread]
    static int Main(string[] args)
    {
        if (args.Length < 1)
        {
            Console.WriteLine("usage: OutlookAddinHost <mailbox folder with Inbox/*.eml>");
            return 1;
        }
        System.Diagnostics.Trace.Listeners.Add(new System.Diagnostics.ConsoleTraceListener());
        SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
        System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer { Interval = 3000 };
        closer.Tick += delegate { foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToArray()) { Console.WriteLine("(user closes " + f.GetType().Name + ")"); f.Close(); } };
        closer.Start();

        var outlook = new Outlook.Application(args[0], "16.0.0.0");
        string dir = Path.GetDirectoryName(typeof(Program).Assembly.Location);
        var module = (ADXAddinModule)Activator.CreateInstance(Assembly.LoadFrom(Path.Combine(dir, "IxraRel.dll")).GetType("IxraRel.AddinModule"));
        Array custom = new object[0];
        module.OnConnection(outlook, 3, null, ref custom);
        Thread.Sleep(3000);   // the start-up configuration runs on a task
        Application.DoEvents();

        string[] mails = Directory.GetFiles(Path.Combine(args[0], "Inbox"), "*.eml").OrderBy(f => f).Take(2).ToArray();
        Click(outlook, module, mails[0], "rbtnSpam");
        Click(outlook, module, mails[1], "rbtnHam");
        Thread.Sleep(3000);   // the action runs on a task
        Application.DoEvents();
        foreach (string f in Directory.GetFiles(args[0], "*.eml", SearchOption.AllDirectories))
            Console.WriteLine("mailbox: " + f.Substring(args[0].Length));
        return 0;
    }

    static void Click(Outlook.Application outlook, ADXAddinModule module, string mail, string button)
    {
        Outlook.Explorer explorer = outlook.ActiveExplorer();
        explorer.ClearSelection();
        explorer.AddToSelection(explorer.CurrentFolder.GetItem(Path.GetFileName(mail)));
        var control = (ADXRibbonButton)module.GetType().GetField(button, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(module);
        Console.WriteLine("click " + button + " on " + Path.GetFileName(mail));
        module.OnAction(new RibbonControl { Id = control.Id });
    }
}
