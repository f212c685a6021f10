/*
 * Defines the Add-in Express module that Outlook loads through COM as the IxraRel add-in,
 * declaring the fields for its command bars, ribbon tabs, context menus and image lists, along
 * with shared state for authentication, settings and synchronization forms. The constructor turns
 * on visual styles, runs UpgradeSettings and then SetCulture, and only then calls
 * InitializeComponent, so these steps finish before any component is built. The volatile flags and
 * the lock object are fields that the class's other members may touch from more than one thread.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Imaging;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.ServiceModel;
using System.Security.Cryptography.X509Certificates;
using AddinExpress.MSO;
using Microsoft.Office.Core;
using Outlook = Microsoft.Office.Interop.Outlook;
using MEC.Configuration.Base;
using MEC.Outlook.Core;
using MEC.Outlook.Forms;

#endregion

namespace IxraRel {
    [ProgId("IxraRel.AddinModule")]
    [Guid("5DA29A37-BE98-41F2-89F8-59FA3BAD9595")]
    public partial class AddinModule : ADXAddinModule {
        
        /// <summary>
        /// WM_USER (0x0400, 1024) is the Win32 base for private window messages, and the codes
        /// below are offsets from it: MSG_SETCONFIG is 1024 + 1000 = 2024.
        /// </summary>
        private const Int32 WM_USER = 0x0400;
        private const Int32 MSG_SETCONFIG = WM_USER + 1000;
        /// <summary>
        /// 1024 + 2000 = 3024, and MSG_SETCONFIG_APPLY below is 1024 + 2500 = 3524, so the three
        /// codes never overlap.
        /// </summary>
        private const Int32 MSG_SETCONFIG_FAIL = WM_USER + 2000;
        private const Int32 MSG_SETCONFIG_APPLY = WM_USER + 2500;

        /// <summary>
        /// Command bar fields serve Outlook's older toolbar interface: mecToolbar is an explorer
        /// bar, and the fields ending in RM belong to the inspector bar mecToolbarRM.
        /// </summary>
        private ADXOlExplorerCommandBar mecToolbar;
        private ADXCommandBarPopup popSpam;
        private ADXCommandBarButton btnSpam;
        private ADXCommandBarButton btnAddToBlockList;
        private ADXCommandBarButton btnAddDomainToBlockList;
        private ADXCommandBarButton btnAddToGlobalBlockList;
        private ADXCommandBarPopup popHam;
        private ADXCommandBarPopup popOptions;
        private ADXCommandBarButton btnAddDomainToGlobalBlockList;
        private ADXCommandBarButton btnAddToWhiteList;
        private ADXCommandBarButton btnAddDomainToWhiteList;
        private ADXCommandBarButton btnAddToGlobalWhiteList;
        private ADXCommandBarButton btnAddDomainToGlobalWhiteList;
        private ADXCommandBarButton btnDiscussionList;
        private ADXCommandBarButton btnConsole;
        private ADXCommandBarButton btnSettings;
        private ADXCommandBarButton btnHelp;
        private ADXCommandBarButton btnAbout;
        private ADXOlInspectorCommandBar mecToolbarRM;
        private ADXCommandBarPopup popSpamRM;
        private ADXCommandBarButton btnAddToBlockListRM;
        private ADXCommandBarButton btnAddDomainToBlockListRM;
        private ADXCommandBarButton btnAddToGlobalBlockListRM;
        private ADXCommandBarButton btnAddDomainToGlobalBlockListRM;
        private ADXCommandBarPopup popHamRM;
        private ADXCommandBarButton btnAddToWhiteListRM;
        private ADXCommandBarButton btnAddDomainToWhiteListRM;
        private ADXCommandBarButton btnAddToGlobalWhiteListRM;
        private ADXCommandBarButton btnAddDomainToGlobalWhiteListRM;
        private ADXCommandBarButton btnDiscussionListRM;
        /// <summary>
        /// Ribbon counterparts of the command bar controls: mecRibbonTabOLExpl holds the explorer
        /// controls and mecRibbonTabOLReadMsg holds the RM controls.
        /// </summary>
        private ADXRibbonTab mecRibbonTabOLExpl;
        private ADXRibbonGroup ribbonGroup;
        private ADXRibbonSplitButton rbtnSpam;
        private ADXRibbonMenu rbtnSpamMenu;
        private ADXRibbonButton rbtnAddToBlockList;
        private ADXRibbonButton rbtnAddDomainToBlockList;
        private ADXRibbonButton rbtnAddToGlobalBlockList;
        private ADXRibbonButton rbtnAddDomainToGlobalBlockList;
        private ADXRibbonSplitButton rbtnHam;
        private ADXRibbonMenu rbtnHamMenu;
        private ADXRibbonButton rbtnAddToWhiteList;
        private ADXRibbonButton rbtnAddDomainToWhiteList;
        private ADXRibbonButton rbtnAddToGlobalWhiteList;
        private ADXRibbonButton rbtnAddDomainToGlobalWhiteList;
        private ADXRibbonButton rbtnDiscussionList;
        private ADXRibbonButton rbtnConsole;
        private ADXRibbonButton rbtnSettings;
        private ADXRibbonSplitButton rbtnHelp;
        private ADXRibbonMenu rbtnHelpAboutMenu;
        private ADXRibbonButton rbtnAbout;
        private ADXRibbonTab mecRibbonTabOLReadMsg;
        private ADXRibbonGroup ribbonGroupRM;
        private ADXRibbonSplitButton rbtnSpamRM;
        private ADXRibbonMenu rbtnSpamMenuRM;
        private ADXRibbonSplitButton rbtnHamRM;
        private ADXRibbonMenu rbtnHamMenuRM;
        private ADXRibbonButton rbtnAddToBlockListRM;
        private ADXRibbonButton rbtnAddDomainToBlockListRM;
        private ADXRibbonButton rbtnAddToGlobalBlockListRM;
        private ADXRibbonButton rbtnAddDomainToGlobalBlockListRM;
        private ADXRibbonButton rbtnAddToWhiteListRM;
        private ADXRibbonButton rbtnAddDomainToWhiteListRM;
        private ADXRibbonButton rbtnAddToGlobalWhiteListRM;
        private ADXRibbonButton rbtnAddDomainToGlobalWhiteListRM;
        private ADXRibbonButton rbtnDiscussionListRM;
        private ADXCommandBarButton btnHam;
        private ADXCommandBarButton btnSpamRM;
        private ADXCommandBarButton btnHamRM;
        private ADXRibbonButton rbtnSpamSingle;
        private ADXRibbonButton rbtnHamSingle;
        private ADXRibbonButton rbtnSpamSingleRM;
        private ADXRibbonButton rbtnHamSingleRM;
        /// <summary>
        /// Each image list has a 16x16 companion, one set for each of the spam, ham and options
        /// groups.
        /// </summary>
        private ImageList iconSpamList;
        private ImageList iconHamList;
        private ImageList iconOptionsList;
        private ImageList iconSpamList16x16;
        private ImageList iconHamList16x16;
        private ImageList iconOptionsList16x16;
        private ADXRibbonContextMenu mecRibbonContextMenu;
        private ADXRibbonSplitButton rbtnCtxSpam;
        private ADXRibbonMenu rMenuCtxSpam;
        private ADXRibbonSplitButton rbtnCtxHam;
        private ADXRibbonMenu rMenuCtxHam;
        private ADXRibbonButton rbtnCtxAddToWhiteList;
        private ADXRibbonButton rbtnCtxAddDomainToWhiteList;
        private ADXRibbonButton rbtnCtxAddToDiscussionList;
        private ADXRibbonButton rbtnCtxAddToBlockList;
        private ADXRibbonButton rbtnCtxAddDomainToBlockList;
        private ADXRibbonButton rbtnCtxAddToGlobalBlockList;
        private ADXRibbonButton rbtnCtxAddDomainToGlobalBlockList;
        private ADXRibbonButton rbtnCtxAddToGlobalWhiteList;
        private ADXRibbonButton rbtnCtxAddDomainToGlobalWhiteList;
        private ADXRibbonMenuSeparator rMenuTopSeparator;
        private ADXRibbonMenu rMenuCtxSpamTag;
        /// <summary>
        /// The ADXRibbonCommand and ADXBuiltInControl fields refer to controls that Outlook already
        /// has rather than to new controls.
        /// </summary>
        private ADXRibbonCommand cmdJunkAddToBlockList;
        private ADXRibbonCommand cmdJunkAddToWhiteList;
        private ADXRibbonCommand cmdJunkAddDomainToWhiteList;
        private ADXRibbonCommand cmdJunkAddToDiscussionList;
        private ADXRibbonCommand cmdJunkHam;
        private ADXRibbonCommand cmdJunkOptions;
        private ADXBuiltInControl ctrlJunkHam;
        private ADXBuiltInControl ctrlJunkAddToDiscussionList;
        private ADXBuiltInControl ctrlJunkAddDomainToWhiteList;
        private ADXBuiltInControl ctrlJunkAddToWhiteList;
        private ADXBuiltInControl ctrlJunkAddToBlockList;
        private ADXBuiltInControl ctrlJunkOptions;
        private ADXBuiltInControl ctrlJunkHamCommandBar;
        private ADXRibbonButton rbtnCtxSpamSingle;
        private ADXRibbonButton rbtnCtxHamSingle;
        private ADXContextMenu mecToolbarContextMenu;
        private ADXCommandBarPopup popCtxMailEssentials;
        private ADXCommandBarPopup popCtxSpam;
        private ADXCommandBarButton btnCtxSpam;
        private ADXCommandBarButton btnCtxAddToBlockList;
        private ADXCommandBarButton btnCtxAddDomainToBlockList;
        private ADXCommandBarButton btnCtxAddToGlobalBlockList;
        private ADXCommandBarButton btnCtxAddDomainToGlobalBlockList;
        private ADXCommandBarPopup popCtxHam;
        private ADXCommandBarButton btnCtxHam;
        private ADXCommandBarButton btnCtxAddToWhiteList;
        private ADXCommandBarButton btnCtxAddDomainToWhiteList;
        private ADXCommandBarButton btnCtxAddToGlobalWhiteList;
        private ADXCommandBarButton btnCtxAddDomainToGlobalWhiteList;
        private ADXCommandBarButton btnCtxDiscussionList;

        private IContainer components;

        /// <summary>
        /// The flag is volatile, so every thread reads the latest value written, not a cached copy;
        /// internal lets other classes in the same assembly read and set it.
        /// </summary>
        internal volatile Boolean authSuccessed;
        private volatile Boolean authFormDisplayed;

        /// <summary>
        /// IntPtr.Zero is the null window handle, meaning no authentication form window is known.
        /// </summary>
        private IntPtr authFormHandle = IntPtr.Zero;

        private volatile Boolean settingsFormDisplayed;
        /// <summary>
        /// Starts as the null handle, like authFormHandle, and pairs with settingsFormDisplayed.
        /// </summary>
        private IntPtr settingsFormHandle = IntPtr.Zero;

        private volatile Boolean synchTasksLauched;
        private SynchTasks synchTasks;

        private NotificationForm notificationForm;
        /// <summary>
        /// A SynchronizationContext lets work be posted back to the thread that the context belongs
        /// to.
        /// </summary>
        private SynchronizationContext synchronizationContext;

        private Manager manager;
        /// <summary>
        /// Being readonly, this reference can never be replaced, so every lock taken on it uses the
        /// same monitor.
        /// </summary>
        private readonly object managerLock = new object();

        private volatile Boolean calledHome;

        private ADXOutlookAppEvents adxOutlookEvents;

        private ClientServiceProps clientProps = new ClientServiceProps();

        private IClientAccessService configSetupClient;

        private CultureInfo globalCulture;


        /// <summary>
        /// No access modifier is given, so the field is private; it starts at -1.
        /// </summary>
        Int32 OutookMajorVersion = -1;


        public AddinModule() {
            // Visual styles apply only to controls created after this call, so it comes before
            // InitializeComponent.
            Application.EnableVisualStyles();
            UpgradeSettings();
            SetCulture();
            InitializeComponent();
        }

        /// <summary>
        /// Static, so one list is shared by every instance of the module; List&lt;T&gt; does no
        /// locking of its own, so use from several threads needs outside synchronization.
        /// </summary>
        public static List<ProcessedMessage> messageTracker = new List<ProcessedMessage>();

        /// <summary>
        /// Built with no options, so tasks started through it use the factory's default creation
        /// options and scheduler.
        /// </summary>
        System.Threading.Tasks.TaskFactory Factory = new System.Threading.Tasks.TaskFactory();
    }
}
