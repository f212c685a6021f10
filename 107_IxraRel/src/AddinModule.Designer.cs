namespace IxraRel
{
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;
    using AddinExpress.MSO;

    /// <summary>
    ///   Add-in Express Add-in Module
    /// </summary>
    public partial class AddinModule : ADXAddinModule
    {
        // required
        
        // menus and toolbars

        // reading pane

        // icons

        // ribbons

        // outlook events

        // explorer message context menu (right-click over msg)

        // explorer right-click context menu (built-in _JunkEmail_ options)

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddinModule));
            // explorer window main menu bar
            this.mecToolbar = new AddinExpress.MSO.ADXOlExplorerCommandBar(this.components);
            this.popSpam = new AddinExpress.MSO.ADXCommandBarPopup(this.components);
            this.btnSpam = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.iconSpamList16x16 = new System.Windows.Forms.ImageList(this.components);
            this.btnAddToBlockList = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.btnAddDomainToBlockList = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.btnAddToGlobalBlockList = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.btnAddDomainToGlobalBlockList = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.popHam = new AddinExpress.MSO.ADXCommandBarPopup(this.components);
            this.btnHam = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.iconHamList16x16 = new System.Windows.Forms.ImageList(this.components);
            this.btnAddToWhiteList = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.btnAddDomainToWhiteList = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.btnAddToGlobalWhiteList = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.btnAddDomainToGlobalWhiteList = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.btnDiscussionList = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.popOptions = new AddinExpress.MSO.ADXCommandBarPopup(this.components);
            this.btnConsole = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.iconOptionsList16x16 = new System.Windows.Forms.ImageList(this.components);
            this.btnSettings = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.btnHelp = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.btnAbout = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.iconHamList = new System.Windows.Forms.ImageList(this.components);
            this.iconOptionsList = new System.Windows.Forms.ImageList(this.components);
            this.iconSpamList = new System.Windows.Forms.ImageList(this.components);
            // reading pane
            this.mecToolbarRM = new AddinExpress.MSO.ADXOlInspectorCommandBar(this.components);
            this.popSpamRM = new AddinExpress.MSO.ADXCommandBarPopup(this.components);
            this.btnSpamRM = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.btnAddToBlockListRM = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.btnAddDomainToBlockListRM = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.btnAddToGlobalBlockListRM = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.btnAddDomainToGlobalBlockListRM = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.popHamRM = new AddinExpress.MSO.ADXCommandBarPopup(this.components);
            this.btnHamRM = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.btnAddToWhiteListRM = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.btnAddDomainToWhiteListRM = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.btnAddToGlobalWhiteListRM = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.btnAddDomainToGlobalWhiteListRM = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.btnDiscussionListRM = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            // ribbon tab: explorer
            this.mecRibbonTabOLExpl = new AddinExpress.MSO.ADXRibbonTab(this.components);
            this.ribbonGroup = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.rbtnSpamSingle = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.rbtnSpam = new AddinExpress.MSO.ADXRibbonSplitButton(this.components);
            this.rbtnSpamMenu = new AddinExpress.MSO.ADXRibbonMenu(this.components);
            this.rbtnAddToBlockList = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.rbtnAddDomainToBlockList = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.rbtnAddToGlobalBlockList = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.rbtnAddDomainToGlobalBlockList = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.rbtnHamSingle = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.rbtnHam = new AddinExpress.MSO.ADXRibbonSplitButton(this.components);
            this.rbtnHamMenu = new AddinExpress.MSO.ADXRibbonMenu(this.components);
            this.rbtnAddToWhiteList = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.rbtnAddDomainToWhiteList = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.rbtnAddToGlobalWhiteList = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.rbtnAddDomainToGlobalWhiteList = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.rbtnDiscussionList = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.rbtnConsole = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.rbtnSettings = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.rbtnHelp = new AddinExpress.MSO.ADXRibbonSplitButton(this.components);
            this.rbtnHelpAboutMenu = new AddinExpress.MSO.ADXRibbonMenu(this.components);
            this.rbtnAbout = new AddinExpress.MSO.ADXRibbonButton(this.components);
            // ribbon tab: read message
            this.mecRibbonTabOLReadMsg = new AddinExpress.MSO.ADXRibbonTab(this.components);
            this.ribbonGroupRM = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.rbtnSpamSingleRM = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.rbtnSpamRM = new AddinExpress.MSO.ADXRibbonSplitButton(this.components);
            this.rbtnSpamMenuRM = new AddinExpress.MSO.ADXRibbonMenu(this.components);
            this.rbtnAddToBlockListRM = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.rbtnAddDomainToBlockListRM = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.rbtnAddToGlobalBlockListRM = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.rbtnAddDomainToGlobalBlockListRM = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.rbtnHamSingleRM = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.rbtnHamRM = new AddinExpress.MSO.ADXRibbonSplitButton(this.components);
            this.rbtnHamMenuRM = new AddinExpress.MSO.ADXRibbonMenu(this.components);
            this.rbtnAddToWhiteListRM = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.rbtnAddDomainToWhiteListRM = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.rbtnAddToGlobalWhiteListRM = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.rbtnAddDomainToGlobalWhiteListRM = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.rbtnDiscussionListRM = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxOutlookEvents = new AddinExpress.MSO.ADXOutlookAppEvents(this.components);
            // explorer message context menu (right-click context menu)
            this.mecRibbonContextMenu = new AddinExpress.MSO.ADXRibbonContextMenu(this.components);
            this.rMenuTopSeparator = new AddinExpress.MSO.ADXRibbonMenuSeparator(this.components);
            this.rMenuCtxSpamTag = new AddinExpress.MSO.ADXRibbonMenu(this.components);
            this.rbtnCtxSpamSingle = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.rbtnCtxSpam = new AddinExpress.MSO.ADXRibbonSplitButton(this.components);
            this.rMenuCtxSpam = new AddinExpress.MSO.ADXRibbonMenu(this.components);
            this.rbtnCtxAddToBlockList = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.rbtnCtxAddDomainToBlockList = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.rbtnCtxAddToGlobalBlockList = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.rbtnCtxAddDomainToGlobalBlockList = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.rbtnCtxHamSingle = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.rbtnCtxHam = new AddinExpress.MSO.ADXRibbonSplitButton(this.components);
            this.rMenuCtxHam = new AddinExpress.MSO.ADXRibbonMenu(this.components);
            this.rbtnCtxAddToWhiteList = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.rbtnCtxAddDomainToWhiteList = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.rbtnCtxAddToGlobalWhiteList = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.rbtnCtxAddDomainToGlobalWhiteList = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.rbtnCtxAddToDiscussionList = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.cmdJunkAddToBlockList = new AddinExpress.MSO.ADXRibbonCommand(this.components);
            this.cmdJunkAddToWhiteList = new AddinExpress.MSO.ADXRibbonCommand(this.components);
            this.cmdJunkAddDomainToWhiteList = new AddinExpress.MSO.ADXRibbonCommand(this.components);
            this.cmdJunkAddToDiscussionList = new AddinExpress.MSO.ADXRibbonCommand(this.components);
            this.cmdJunkHam = new AddinExpress.MSO.ADXRibbonCommand(this.components);
            this.ctrlJunkHam = new AddinExpress.MSO.ADXBuiltInControl(this.components);
            this.ctrlJunkAddToDiscussionList = new AddinExpress.MSO.ADXBuiltInControl(this.components);
            this.ctrlJunkAddDomainToWhiteList = new AddinExpress.MSO.ADXBuiltInControl(this.components);
            this.ctrlJunkAddToWhiteList = new AddinExpress.MSO.ADXBuiltInControl(this.components);
            this.ctrlJunkAddToBlockList = new AddinExpress.MSO.ADXBuiltInControl(this.components);
            this.ctrlJunkOptions = new AddinExpress.MSO.ADXBuiltInControl(this.components);
            this.cmdJunkOptions = new AddinExpress.MSO.ADXRibbonCommand(this.components);
            this.ctrlJunkHamCommandBar = new AddinExpress.MSO.ADXBuiltInControl(this.components);
            // explorer object context menu (right-click over object)
            this.mecToolbarContextMenu = new AddinExpress.MSO.ADXContextMenu(this.components);
            this.popCtxMailEssentials = new AddinExpress.MSO.ADXCommandBarPopup(this.components);
            this.popCtxSpam = new AddinExpress.MSO.ADXCommandBarPopup(this.components);
            this.btnCtxSpam = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.btnCtxAddToBlockList = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.btnCtxAddDomainToBlockList = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.btnCtxAddToGlobalBlockList = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.btnCtxAddDomainToGlobalBlockList = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.popCtxHam = new AddinExpress.MSO.ADXCommandBarPopup(this.components);
            this.btnCtxHam = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.btnCtxAddToWhiteList = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.btnCtxAddDomainToWhiteList = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.btnCtxAddToGlobalWhiteList = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.btnCtxAddDomainToGlobalWhiteList = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.btnCtxDiscussionList = new AddinExpress.MSO.ADXCommandBarButton(this.components);

            // 
            // mecToolbar
            // 
            resources.ApplyResources(this.mecToolbar, "mecToolbar");
            this.mecToolbar.CommandBarTag = "58623fd5-8849-4a32-9f46-d9e2cc187abf";
            this.mecToolbar.Controls.Add(this.popSpam);
            this.mecToolbar.Controls.Add(this.popHam);
            this.mecToolbar.Controls.Add(this.popOptions);
            this.mecToolbar.Temporary = true;
            this.mecToolbar.UpdateCounter = 24;
            // 
            // popSpam
            // 
            resources.ApplyResources(this.popSpam, "popSpam");
            this.popSpam.Controls.Add(this.btnSpam);
            this.popSpam.Controls.Add(this.btnAddToBlockList);
            this.popSpam.Controls.Add(this.btnAddDomainToBlockList);
            this.popSpam.Controls.Add(this.btnAddToGlobalBlockList);
            this.popSpam.Controls.Add(this.btnAddDomainToGlobalBlockList);
            this.popSpam.ControlTag = "33010868-78e4-4efb-b27e-5599583a0b09";
            this.popSpam.Enabled = false;
            this.popSpam.Temporary = true;
            this.popSpam.UpdateCounter = 6;
            // 
            // btnSpam
            // 
            resources.ApplyResources(this.btnSpam, "btnSpam");
            this.btnSpam.ControlTag = "32e9317b-2239-410f-a92b-3bdf51a00b0d";
            this.btnSpam.Image = 4;
            this.btnSpam.ImageList = this.iconSpamList16x16;
            this.btnSpam.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSpam.Style = AddinExpress.MSO.ADXMsoButtonStyle.msoButtonIconAndCaption;
            this.btnSpam.Temporary = true;
            this.btnSpam.UpdateCounter = 15;
            this.btnSpam.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.Spam_OnClick);
            // 
            // iconSpamList16x16
            // 
            this.iconSpamList16x16.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("iconSpamList16x16.ImageStream")));
            this.iconSpamList16x16.TransparentColor = System.Drawing.Color.Transparent;
            this.iconSpamList16x16.Images.SetKeyName(0, "16_op_Block Domain.bmp");
            this.iconSpamList16x16.Images.SetKeyName(1, "16_op_Block Sender.bmp");
            this.iconSpamList16x16.Images.SetKeyName(2, "16_op_Globally Block Domain.bmp");
            this.iconSpamList16x16.Images.SetKeyName(3, "16_op_Globally Block Sender.bmp");
            this.iconSpamList16x16.Images.SetKeyName(4, "16_op_Spam.bmp");
            // 
            // btnAddToBlockList
            // 
            this.btnAddToBlockList.BeginGroup = true;
            resources.ApplyResources(this.btnAddToBlockList, "btnAddToBlockList");
            this.btnAddToBlockList.ControlTag = "67c4cbee-b754-4ac5-b252-664c2584c7a2";
            this.btnAddToBlockList.Image = 1;
            this.btnAddToBlockList.ImageList = this.iconSpamList16x16;
            this.btnAddToBlockList.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnAddToBlockList.Style = AddinExpress.MSO.ADXMsoButtonStyle.msoButtonIconAndCaption;
            this.btnAddToBlockList.Temporary = true;
            this.btnAddToBlockList.UpdateCounter = 11;
            this.btnAddToBlockList.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.AddToBlockList_OnClick);
            // 
            // btnAddDomainToBlockList
            // 
            resources.ApplyResources(this.btnAddDomainToBlockList, "btnAddDomainToBlockList");
            this.btnAddDomainToBlockList.ControlTag = "c51bebe3-9853-44aa-9311-0e41ec6a40dd";
            this.btnAddDomainToBlockList.Image = 0;
            this.btnAddDomainToBlockList.ImageList = this.iconSpamList16x16;
            this.btnAddDomainToBlockList.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnAddDomainToBlockList.Style = AddinExpress.MSO.ADXMsoButtonStyle.msoButtonIconAndCaption;
            this.btnAddDomainToBlockList.Temporary = true;
            this.btnAddDomainToBlockList.UpdateCounter = 10;
            this.btnAddDomainToBlockList.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.AddDomainToBlockList_OnClick);
            // 
            // btnAddToGlobalBlockList
            // 
            this.btnAddToGlobalBlockList.BeginGroup = true;
            resources.ApplyResources(this.btnAddToGlobalBlockList, "btnAddToGlobalBlockList");
            this.btnAddToGlobalBlockList.ControlTag = "a913d03a-1744-4577-bfb2-dbbdcfef2203";
            this.btnAddToGlobalBlockList.Image = 3;
            this.btnAddToGlobalBlockList.ImageList = this.iconSpamList16x16;
            this.btnAddToGlobalBlockList.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnAddToGlobalBlockList.Style = AddinExpress.MSO.ADXMsoButtonStyle.msoButtonIconAndCaption;
            this.btnAddToGlobalBlockList.Temporary = true;
            this.btnAddToGlobalBlockList.UpdateCounter = 11;
            this.btnAddToGlobalBlockList.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.AddToGlobalBlockList_OnClick);
            // 
            // btnAddDomainToGlobalBlockList
            // 
            resources.ApplyResources(this.btnAddDomainToGlobalBlockList, "btnAddDomainToGlobalBlockList");
            this.btnAddDomainToGlobalBlockList.ControlTag = "b33b8d9a-e3de-4529-a987-7964673a1c0a";
            this.btnAddDomainToGlobalBlockList.Image = 2;
            this.btnAddDomainToGlobalBlockList.ImageList = this.iconSpamList16x16;
            this.btnAddDomainToGlobalBlockList.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnAddDomainToGlobalBlockList.Style = AddinExpress.MSO.ADXMsoButtonStyle.msoButtonIconAndCaption;
            this.btnAddDomainToGlobalBlockList.Temporary = true;
            this.btnAddDomainToGlobalBlockList.UpdateCounter = 11;
            this.btnAddDomainToGlobalBlockList.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.AddDomainToGlobalBlockList_OnClick);
            // 
            // popHam
            // 
            resources.ApplyResources(this.popHam, "popHam");
            this.popHam.Controls.Add(this.btnHam);
            this.popHam.Controls.Add(this.btnAddToWhiteList);
            this.popHam.Controls.Add(this.btnAddDomainToWhiteList);
            this.popHam.Controls.Add(this.btnAddToGlobalWhiteList);
            this.popHam.Controls.Add(this.btnAddDomainToGlobalWhiteList);
            this.popHam.Controls.Add(this.btnDiscussionList);
            this.popHam.ControlTag = "4564123e-ee29-493b-bfed-e5fa245b4cfa";
            this.popHam.Enabled = false;
            this.popHam.Temporary = true;
            this.popHam.UpdateCounter = 5;
            // 
            // btnHam
            // 
            resources.ApplyResources(this.btnHam, "btnHam");
            this.btnHam.ControlTag = "dcd4b2a3-eaea-4b37-a7f1-d74e9e77c393";
            this.btnHam.Image = 4;
            this.btnHam.ImageList = this.iconHamList16x16;
            this.btnHam.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnHam.Style = AddinExpress.MSO.ADXMsoButtonStyle.msoButtonIconAndCaption;
            this.btnHam.Temporary = true;
            this.btnHam.UpdateCounter = 11;
            this.btnHam.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.Ham_OnClick);
            // 
            // iconHamList16x16
            // 
            this.iconHamList16x16.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("iconHamList16x16.ImageStream")));
            this.iconHamList16x16.TransparentColor = System.Drawing.Color.Transparent;
            this.iconHamList16x16.Images.SetKeyName(0, "16_op_Allow Domain.bmp");
            this.iconHamList16x16.Images.SetKeyName(1, "16_op_Allow Sender.bmp");
            this.iconHamList16x16.Images.SetKeyName(2, "16_op_Globally Allow Domain.bmp");
            this.iconHamList16x16.Images.SetKeyName(3, "16_op_Globally Allow Sender.bmp");
            this.iconHamList16x16.Images.SetKeyName(4, "16_op_Not Spam.bmp");
            this.iconHamList16x16.Images.SetKeyName(5, "16_op_This is a Mailing List.bmp");
            // 
            // btnAddToWhiteList
            // 
            this.btnAddToWhiteList.BeginGroup = true;
            resources.ApplyResources(this.btnAddToWhiteList, "btnAddToWhiteList");
            this.btnAddToWhiteList.ControlTag = "a7ecd239-93bc-4143-8352-b4c7ef942820";
            this.btnAddToWhiteList.Image = 1;
            this.btnAddToWhiteList.ImageList = this.iconHamList16x16;
            this.btnAddToWhiteList.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnAddToWhiteList.Style = AddinExpress.MSO.ADXMsoButtonStyle.msoButtonIconAndCaption;
            this.btnAddToWhiteList.Temporary = true;
            this.btnAddToWhiteList.UpdateCounter = 11;
            this.btnAddToWhiteList.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.AddToWhiteList_OnClick);
            // 
            // btnAddDomainToWhiteList
            // 
            resources.ApplyResources(this.btnAddDomainToWhiteList, "btnAddDomainToWhiteList");
            this.btnAddDomainToWhiteList.ControlTag = "65833cb6-e2b5-4af2-a99b-03cec82280cf";
            this.btnAddDomainToWhiteList.Image = 0;
            this.btnAddDomainToWhiteList.ImageList = this.iconHamList16x16;
            this.btnAddDomainToWhiteList.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnAddDomainToWhiteList.Style = AddinExpress.MSO.ADXMsoButtonStyle.msoButtonIconAndCaption;
            this.btnAddDomainToWhiteList.Temporary = true;
            this.btnAddDomainToWhiteList.UpdateCounter = 12;
            this.btnAddDomainToWhiteList.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.AddDomainToWhiteList_OnClick);
            // 
            // btnAddToGlobalWhiteList
            // 
            this.btnAddToGlobalWhiteList.BeginGroup = true;
            resources.ApplyResources(this.btnAddToGlobalWhiteList, "btnAddToGlobalWhiteList");
            this.btnAddToGlobalWhiteList.ControlTag = "e7ede46d-a969-433d-81f3-9069e5e0add6";
            this.btnAddToGlobalWhiteList.Image = 3;
            this.btnAddToGlobalWhiteList.ImageList = this.iconHamList16x16;
            this.btnAddToGlobalWhiteList.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnAddToGlobalWhiteList.Style = AddinExpress.MSO.ADXMsoButtonStyle.msoButtonIconAndCaption;
            this.btnAddToGlobalWhiteList.Temporary = true;
            this.btnAddToGlobalWhiteList.UpdateCounter = 12;
            this.btnAddToGlobalWhiteList.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.AddToGlobalWhiteList_OnClick);
            // 
            // btnAddDomainToGlobalWhiteList
            // 
            resources.ApplyResources(this.btnAddDomainToGlobalWhiteList, "btnAddDomainToGlobalWhiteList");
            this.btnAddDomainToGlobalWhiteList.ControlTag = "79896ac0-48e4-42ff-b360-6866824d8593";
            this.btnAddDomainToGlobalWhiteList.Image = 2;
            this.btnAddDomainToGlobalWhiteList.ImageList = this.iconHamList16x16;
            this.btnAddDomainToGlobalWhiteList.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnAddDomainToGlobalWhiteList.Style = AddinExpress.MSO.ADXMsoButtonStyle.msoButtonIconAndCaption;
            this.btnAddDomainToGlobalWhiteList.Temporary = true;
            this.btnAddDomainToGlobalWhiteList.UpdateCounter = 12;
            this.btnAddDomainToGlobalWhiteList.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.AddDomainToGlobalWhiteList_OnClick);
            // 
            // btnDiscussionList
            // 
            this.btnDiscussionList.BeginGroup = true;
            resources.ApplyResources(this.btnDiscussionList, "btnDiscussionList");
            this.btnDiscussionList.ControlTag = "09f93de8-ef12-412d-9570-b82f60c829a3";
            this.btnDiscussionList.Image = 5;
            this.btnDiscussionList.ImageList = this.iconHamList16x16;
            this.btnDiscussionList.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnDiscussionList.Style = AddinExpress.MSO.ADXMsoButtonStyle.msoButtonIconAndCaption;
            this.btnDiscussionList.Temporary = true;
            this.btnDiscussionList.UpdateCounter = 12;
            this.btnDiscussionList.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.DiscussionList_OnClick);
            // 
            // popOptions
            // 
            resources.ApplyResources(this.popOptions, "popOptions");
            this.popOptions.Controls.Add(this.btnConsole);
            this.popOptions.Controls.Add(this.btnSettings);
            this.popOptions.Controls.Add(this.btnHelp);
            this.popOptions.Controls.Add(this.btnAbout);
            this.popOptions.ControlTag = "12d69419-dcb8-48b6-a6dd-ea1be67f5d33";
            this.popOptions.Temporary = true;
            this.popOptions.UpdateCounter = 2;
            // 
            // btnConsole
            // 
            resources.ApplyResources(this.btnConsole, "btnConsole");
            this.btnConsole.ControlTag = "7545f8ea-b634-4f4f-b572-9202f12a8c63";
            this.btnConsole.Image = 4;
            this.btnConsole.ImageList = this.iconOptionsList16x16;
            this.btnConsole.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnConsole.Style = AddinExpress.MSO.ADXMsoButtonStyle.msoButtonIconAndCaption;
            this.btnConsole.Temporary = true;
            this.btnConsole.UpdateCounter = 27;
            this.btnConsole.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.Console_OnClick);
            // 
            // iconOptionsList16x16
            // 
            this.iconOptionsList16x16.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("iconOptionsList16x16.ImageStream")));
            this.iconOptionsList16x16.TransparentColor = System.Drawing.Color.Transparent;
            this.iconOptionsList16x16.Images.SetKeyName(0, "16_op_About.bmp");
            this.iconOptionsList16x16.Images.SetKeyName(1, "16_op_Help.bmp");
            this.iconOptionsList16x16.Images.SetKeyName(2, "16_op_Menu Options.bmp");
            this.iconOptionsList16x16.Images.SetKeyName(3, "16_op_Settings.bmp");
            this.iconOptionsList16x16.Images.SetKeyName(4, "16_op_User Console.bmp");
            // 
            // btnSettings
            // 
            resources.ApplyResources(this.btnSettings, "btnSettings");
            this.btnSettings.ControlTag = "de0b00ca-8c0d-4097-b749-66beeea5bca6";
            this.btnSettings.Image = 3;
            this.btnSettings.ImageList = this.iconOptionsList16x16;
            this.btnSettings.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSettings.Style = AddinExpress.MSO.ADXMsoButtonStyle.msoButtonIconAndCaption;
            this.btnSettings.Temporary = true;
            this.btnSettings.UpdateCounter = 16;
            this.btnSettings.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.Settings_OnClick);
            // 
            // btnHelp
            // 
            this.btnHelp.BeginGroup = true;
            resources.ApplyResources(this.btnHelp, "btnHelp");
            this.btnHelp.ControlTag = "a78364c1-f8f5-4172-978e-3296814b0ca3";
            this.btnHelp.Image = 1;
            this.btnHelp.ImageList = this.iconOptionsList16x16;
            this.btnHelp.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnHelp.Style = AddinExpress.MSO.ADXMsoButtonStyle.msoButtonIconAndCaption;
            this.btnHelp.Temporary = true;
            this.btnHelp.UpdateCounter = 16;
            this.btnHelp.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.Help_OnClick);
            // 
            // btnAbout
            // 
            resources.ApplyResources(this.btnAbout, "btnAbout");
            this.btnAbout.ControlTag = "185325cb-6621-4784-aa76-4d683a5eaf27";
            this.btnAbout.Image = 0;
            this.btnAbout.ImageList = this.iconOptionsList16x16;
            this.btnAbout.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnAbout.Style = AddinExpress.MSO.ADXMsoButtonStyle.msoButtonIconAndCaption;
            this.btnAbout.Temporary = true;
            this.btnAbout.UpdateCounter = 18;
            this.btnAbout.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.About_OnClick);
            // 
            // iconHamList
            // 
            this.iconHamList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("iconHamList.ImageStream")));
            this.iconHamList.TransparentColor = System.Drawing.Color.Transparent;
            this.iconHamList.Images.SetKeyName(0, "op_Allow Domain.ico");
            this.iconHamList.Images.SetKeyName(1, "op_Allow Sender.ico");
            this.iconHamList.Images.SetKeyName(2, "op_Globally Allow Domain.ico");
            this.iconHamList.Images.SetKeyName(3, "op_Globally Allow Sender.ico");
            this.iconHamList.Images.SetKeyName(4, "op_Not Spam.ico");
            this.iconHamList.Images.SetKeyName(5, "op_This is a Mailing List.ico");
            // 
            // iconOptionsList
            // 
            this.iconOptionsList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("iconOptionsList.ImageStream")));
            this.iconOptionsList.TransparentColor = System.Drawing.Color.Transparent;
            this.iconOptionsList.Images.SetKeyName(0, "op_About.ico");
            this.iconOptionsList.Images.SetKeyName(1, "op_Help.ico");
            this.iconOptionsList.Images.SetKeyName(2, "op_Menu Options.ico");
            this.iconOptionsList.Images.SetKeyName(3, "op_Settings.ico");
            this.iconOptionsList.Images.SetKeyName(4, "op_User-Console.ico");
            // 
            // iconSpamList
            // 
            this.iconSpamList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("iconSpamList.ImageStream")));
            this.iconSpamList.TransparentColor = System.Drawing.Color.Transparent;
            this.iconSpamList.Images.SetKeyName(0, "op_Block Domain.ico");
            this.iconSpamList.Images.SetKeyName(1, "op_Block Sender.ico");
            this.iconSpamList.Images.SetKeyName(2, "op_Globally Block Domain.ico");
            this.iconSpamList.Images.SetKeyName(3, "op_Globally Block Sender.ico");
            this.iconSpamList.Images.SetKeyName(4, "op_Spam.ico");
            
            // 
            // mecToolbarRM
            //
            resources.ApplyResources(this.mecToolbarRM, "mecToolbarRM");
            this.mecToolbarRM.CommandBarTag = "38305b64-675e-4bb3-a3cd-0e6a2d2769ba";
            this.mecToolbarRM.Controls.Add(this.popSpamRM);
            this.mecToolbarRM.Controls.Add(this.popHamRM);
            this.mecToolbarRM.Temporary = true;
            this.mecToolbarRM.UpdateCounter = 27;
            // 
            // popSpamRM
            // 
            resources.ApplyResources(this.popSpamRM, "popSpamRM");
            this.popSpamRM.Controls.Add(this.btnSpamRM);
            this.popSpamRM.Controls.Add(this.btnAddToBlockListRM);
            this.popSpamRM.Controls.Add(this.btnAddDomainToBlockListRM);
            this.popSpamRM.Controls.Add(this.btnAddToGlobalBlockListRM);
            this.popSpamRM.Controls.Add(this.btnAddDomainToGlobalBlockListRM);
            this.popSpamRM.ControlTag = "9d31ddbf-afc7-4b3c-9d11-2f0cb6a2169f";
            this.popSpamRM.Temporary = true;
            this.popSpamRM.UpdateCounter = 3;
            // 
            // btnSpamRM
            // 
            resources.ApplyResources(this.btnSpamRM, "btnSpamRM");
            this.btnSpamRM.ControlTag = "1059d72e-d513-4c39-941a-e4d3cbebfe54";
            this.btnSpamRM.Image = 4;
            this.btnSpamRM.ImageList = this.iconSpamList16x16;
            this.btnSpamRM.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSpamRM.Style = AddinExpress.MSO.ADXMsoButtonStyle.msoButtonIconAndCaption;
            this.btnSpamRM.Tag = "1";
            this.btnSpamRM.Temporary = true;
            this.btnSpamRM.UpdateCounter = 18;
            this.btnSpamRM.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.Spam_OnClick);
            // 
            // btnAddToBlockListRM
            // 
            this.btnAddToBlockListRM.BeginGroup = true;
            resources.ApplyResources(this.btnAddToBlockListRM, "btnAddToBlockListRM");
            this.btnAddToBlockListRM.ControlTag = "607ab537-e6c6-4bfa-b675-b3f5295f78d5";
            this.btnAddToBlockListRM.Image = 1;
            this.btnAddToBlockListRM.ImageList = this.iconSpamList16x16;
            this.btnAddToBlockListRM.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnAddToBlockListRM.Style = AddinExpress.MSO.ADXMsoButtonStyle.msoButtonIconAndCaption;
            this.btnAddToBlockListRM.Tag = "1";
            this.btnAddToBlockListRM.Temporary = true;
            this.btnAddToBlockListRM.UpdateCounter = 12;
            this.btnAddToBlockListRM.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.AddToBlockList_OnClick);
            // 
            // btnAddDomainToBlockListRM
            // 
            resources.ApplyResources(this.btnAddDomainToBlockListRM, "btnAddDomainToBlockListRM");
            this.btnAddDomainToBlockListRM.ControlTag = "34cd9aea-ef91-4d16-8bc0-74900c71187a";
            this.btnAddDomainToBlockListRM.Image = 0;
            this.btnAddDomainToBlockListRM.ImageList = this.iconSpamList16x16;
            this.btnAddDomainToBlockListRM.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnAddDomainToBlockListRM.Style = AddinExpress.MSO.ADXMsoButtonStyle.msoButtonIconAndCaption;
            this.btnAddDomainToBlockListRM.Tag = "1";
            this.btnAddDomainToBlockListRM.Temporary = true;
            this.btnAddDomainToBlockListRM.UpdateCounter = 13;
            this.btnAddDomainToBlockListRM.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.AddDomainToBlockList_OnClick);
            // 
            // btnAddToGlobalBlockListRM
            // 
            this.btnAddToGlobalBlockListRM.BeginGroup = true;
            resources.ApplyResources(this.btnAddToGlobalBlockListRM, "btnAddToGlobalBlockListRM");
            this.btnAddToGlobalBlockListRM.ControlTag = "4003457c-9546-46e6-accc-c9f3e1c7924e";
            this.btnAddToGlobalBlockListRM.Image = 3;
            this.btnAddToGlobalBlockListRM.ImageList = this.iconSpamList16x16;
            this.btnAddToGlobalBlockListRM.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnAddToGlobalBlockListRM.Style = AddinExpress.MSO.ADXMsoButtonStyle.msoButtonIconAndCaption;
            this.btnAddToGlobalBlockListRM.Tag = "1";
            this.btnAddToGlobalBlockListRM.Temporary = true;
            this.btnAddToGlobalBlockListRM.UpdateCounter = 11;
            this.btnAddToGlobalBlockListRM.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.AddToGlobalBlockList_OnClick);
            // 
            // btnAddDomainToGlobalBlockListRM
            // 
            resources.ApplyResources(this.btnAddDomainToGlobalBlockListRM, "btnAddDomainToGlobalBlockListRM");
            this.btnAddDomainToGlobalBlockListRM.ControlTag = "74a9ca30-1c32-4bcd-a462-9d3c443a6759";
            this.btnAddDomainToGlobalBlockListRM.Image = 2;
            this.btnAddDomainToGlobalBlockListRM.ImageList = this.iconSpamList16x16;
            this.btnAddDomainToGlobalBlockListRM.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnAddDomainToGlobalBlockListRM.Style = AddinExpress.MSO.ADXMsoButtonStyle.msoButtonIconAndCaption;
            this.btnAddDomainToGlobalBlockListRM.Tag = "1";
            this.btnAddDomainToGlobalBlockListRM.Temporary = true;
            this.btnAddDomainToGlobalBlockListRM.UpdateCounter = 13;
            this.btnAddDomainToGlobalBlockListRM.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.AddDomainToGlobalBlockList_OnClick);
            // 
            // popHamRM
            // 
            resources.ApplyResources(this.popHamRM, "popHamRM");
            this.popHamRM.Controls.Add(this.btnHamRM);
            this.popHamRM.Controls.Add(this.btnAddToWhiteListRM);
            this.popHamRM.Controls.Add(this.btnAddDomainToWhiteListRM);
            this.popHamRM.Controls.Add(this.btnAddToGlobalWhiteListRM);
            this.popHamRM.Controls.Add(this.btnAddDomainToGlobalWhiteListRM);
            this.popHamRM.Controls.Add(this.btnDiscussionListRM);
            this.popHamRM.ControlTag = "c1d6db89-0aa2-4b9c-a43b-9183f60ccfac";
            this.popHamRM.Temporary = true;
            this.popHamRM.UpdateCounter = 4;
            // 
            // btnHamRM
            // 
            resources.ApplyResources(this.btnHamRM, "btnHamRM");
            this.btnHamRM.ControlTag = "0a3334c3-882d-45e4-a347-7a346a657a3c";
            this.btnHamRM.Image = 4;
            this.btnHamRM.ImageList = this.iconHamList16x16;
            this.btnHamRM.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnHamRM.Style = AddinExpress.MSO.ADXMsoButtonStyle.msoButtonIconAndCaption;
            this.btnHamRM.Tag = "1";
            this.btnHamRM.Temporary = true;
            this.btnHamRM.UpdateCounter = 10;
            this.btnHamRM.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.Ham_OnClick);
            // 
            // btnAddToWhiteListRM
            // 
            this.btnAddToWhiteListRM.BeginGroup = true;
            resources.ApplyResources(this.btnAddToWhiteListRM, "btnAddToWhiteListRM");
            this.btnAddToWhiteListRM.ControlTag = "1c7c1830-2a5f-4f82-b182-20fba99922f0";
            this.btnAddToWhiteListRM.Image = 1;
            this.btnAddToWhiteListRM.ImageList = this.iconHamList16x16;
            this.btnAddToWhiteListRM.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnAddToWhiteListRM.Style = AddinExpress.MSO.ADXMsoButtonStyle.msoButtonIconAndCaption;
            this.btnAddToWhiteListRM.Tag = "1";
            this.btnAddToWhiteListRM.Temporary = true;
            this.btnAddToWhiteListRM.UpdateCounter = 13;
            this.btnAddToWhiteListRM.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.AddToWhiteList_OnClick);
            // 
            // btnAddDomainToWhiteListRM
            // 
            resources.ApplyResources(this.btnAddDomainToWhiteListRM, "btnAddDomainToWhiteListRM");
            this.btnAddDomainToWhiteListRM.ControlTag = "248319ee-fc4d-4ab3-ba8b-cdd3fc6645e8";
            this.btnAddDomainToWhiteListRM.Image = 0;
            this.btnAddDomainToWhiteListRM.ImageList = this.iconHamList16x16;
            this.btnAddDomainToWhiteListRM.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnAddDomainToWhiteListRM.Style = AddinExpress.MSO.ADXMsoButtonStyle.msoButtonIconAndCaption;
            this.btnAddDomainToWhiteListRM.Tag = "1";
            this.btnAddDomainToWhiteListRM.Temporary = true;
            this.btnAddDomainToWhiteListRM.UpdateCounter = 13;
            this.btnAddDomainToWhiteListRM.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.AddDomainToWhiteList_OnClick);
            // 
            // btnAddToGlobalWhiteListRM
            // 
            this.btnAddToGlobalWhiteListRM.BeginGroup = true;
            resources.ApplyResources(this.btnAddToGlobalWhiteListRM, "btnAddToGlobalWhiteListRM");
            this.btnAddToGlobalWhiteListRM.ControlTag = "dd19a925-d265-4075-8efe-5a9899cbe95b";
            this.btnAddToGlobalWhiteListRM.Image = 3;
            this.btnAddToGlobalWhiteListRM.ImageList = this.iconHamList16x16;
            this.btnAddToGlobalWhiteListRM.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnAddToGlobalWhiteListRM.Style = AddinExpress.MSO.ADXMsoButtonStyle.msoButtonIconAndCaption;
            this.btnAddToGlobalWhiteListRM.Tag = "1";
            this.btnAddToGlobalWhiteListRM.Temporary = true;
            this.btnAddToGlobalWhiteListRM.UpdateCounter = 13;
            this.btnAddToGlobalWhiteListRM.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.AddToGlobalWhiteList_OnClick);
            // 
            // btnAddDomainToGlobalWhiteListRM
            // 
            resources.ApplyResources(this.btnAddDomainToGlobalWhiteListRM, "btnAddDomainToGlobalWhiteListRM");
            this.btnAddDomainToGlobalWhiteListRM.ControlTag = "b5a460b2-37a7-426b-942c-bf55c6122975";
            this.btnAddDomainToGlobalWhiteListRM.Image = 2;
            this.btnAddDomainToGlobalWhiteListRM.ImageList = this.iconHamList16x16;
            this.btnAddDomainToGlobalWhiteListRM.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnAddDomainToGlobalWhiteListRM.Style = AddinExpress.MSO.ADXMsoButtonStyle.msoButtonIconAndCaption;
            this.btnAddDomainToGlobalWhiteListRM.Tag = "1";
            this.btnAddDomainToGlobalWhiteListRM.Temporary = true;
            this.btnAddDomainToGlobalWhiteListRM.UpdateCounter = 14;
            this.btnAddDomainToGlobalWhiteListRM.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.AddDomainToGlobalWhiteList_OnClick);
            // 
            // btnDiscussionListRM
            // 
            this.btnDiscussionListRM.BeginGroup = true;
            resources.ApplyResources(this.btnDiscussionListRM, "btnDiscussionListRM");
            this.btnDiscussionListRM.ControlTag = "cbbfe13e-3a37-4acc-b504-f23d5091264f";
            this.btnDiscussionListRM.Image = 5;
            this.btnDiscussionListRM.ImageList = this.iconHamList16x16;
            this.btnDiscussionListRM.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnDiscussionListRM.Style = AddinExpress.MSO.ADXMsoButtonStyle.msoButtonIconAndCaption;
            this.btnDiscussionListRM.Tag = "1";
            this.btnDiscussionListRM.Temporary = true;
            this.btnDiscussionListRM.UpdateCounter = 13;
            
            this.btnDiscussionListRM.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.DiscussionList_OnClick);
            // 
            // mecRibbonTabOLExpl
            // 
            resources.ApplyResources(this.mecRibbonTabOLExpl, "mecRibbonTabOLExpl");
            this.mecRibbonTabOLExpl.Controls.Add(this.ribbonGroup);
            this.mecRibbonTabOLExpl.Id = "adxRibbonTab_4820a56933154823ad21467d0af17b61";
            this.mecRibbonTabOLExpl.IdMso = "TabMail";
            this.mecRibbonTabOLExpl.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            // 
            // ribbonGroup
            // 
            this.ribbonGroup.AutoScale = true;
            resources.ApplyResources(this.ribbonGroup, "ribbonGroup");
            this.ribbonGroup.CenterVertically = true;
            this.ribbonGroup.Controls.Add(this.rbtnSpamSingle);
            this.ribbonGroup.Controls.Add(this.rbtnSpam);
            this.ribbonGroup.Controls.Add(this.rbtnHamSingle);
            this.ribbonGroup.Controls.Add(this.rbtnHam);
            this.ribbonGroup.Controls.Add(this.rbtnConsole);
            this.ribbonGroup.Controls.Add(this.rbtnSettings);
            this.ribbonGroup.Controls.Add(this.rbtnHelp);
            this.ribbonGroup.Id = "adxRibbonGroup_b020199360cd495dbd5138fcbc3d9f8e";
            this.ribbonGroup.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonGroup.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            // 
            // rbtnSpamSingle
            // 
            resources.ApplyResources(this.rbtnSpamSingle, "rbtnSpamSingle");
            this.rbtnSpamSingle.Id = "adxRibbonButton_62fae408cc944b6184d28bbd602b8f91";
            this.rbtnSpamSingle.Image = 4;
            this.rbtnSpamSingle.ImageList = this.iconSpamList;
            this.rbtnSpamSingle.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.rbtnSpamSingle.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.rbtnSpamSingle.Size = AddinExpress.MSO.ADXRibbonXControlSize.RibbonControlSizeLarge;
            this.rbtnSpamSingle.Visible = false;
            this.rbtnSpamSingle.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.Spam_OnClick);
            // 
            // rbtnSpam
            // 
            resources.ApplyResources(this.rbtnSpam, "rbtnSpam");
            this.rbtnSpam.Controls.Add(this.rbtnSpamMenu);
            this.rbtnSpam.Enabled = false;
            this.rbtnSpam.Id = "adxRibbonSplitButton_50acbaca88134348af988bf536b47505";
            this.rbtnSpam.Image = 4;
            this.rbtnSpam.ImageList = this.iconSpamList;
            this.rbtnSpam.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.rbtnSpam.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.rbtnSpam.Size = AddinExpress.MSO.ADXRibbonXControlSize.RibbonControlSizeLarge;
            this.rbtnSpam.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.Spam_OnClick);
            // 
            // rbtnSpamMenu
            // 
            resources.ApplyResources(this.rbtnSpamMenu, "rbtnSpamMenu");
            this.rbtnSpamMenu.Controls.Add(this.rbtnAddToBlockList);
            this.rbtnSpamMenu.Controls.Add(this.rbtnAddDomainToBlockList);
            this.rbtnSpamMenu.Controls.Add(this.rbtnAddToGlobalBlockList);
            this.rbtnSpamMenu.Controls.Add(this.rbtnAddDomainToGlobalBlockList);
            this.rbtnSpamMenu.Id = "adxRibbonMenu_c8632e6c149f47499997ba61fe65bdef";
            this.rbtnSpamMenu.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.rbtnSpamMenu.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            // 
            // rbtnAddToBlockList
            // 
            resources.ApplyResources(this.rbtnAddToBlockList, "rbtnAddToBlockList");
            this.rbtnAddToBlockList.Id = "adxRibbonButton_e19b1bdfd8e54dfd9022a4676ecd7a13";
            this.rbtnAddToBlockList.Image = 1;
            this.rbtnAddToBlockList.ImageList = this.iconSpamList;
            this.rbtnAddToBlockList.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.rbtnAddToBlockList.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.rbtnAddToBlockList.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.AddToBlockList_OnClick);
            // 
            // rbtnAddDomainToBlockList
            // 
            resources.ApplyResources(this.rbtnAddDomainToBlockList, "rbtnAddDomainToBlockList");
            this.rbtnAddDomainToBlockList.Id = "adxRibbonButton_e15b748c2ffa449794aae4814e2a355e";
            this.rbtnAddDomainToBlockList.Image = 0;
            this.rbtnAddDomainToBlockList.ImageList = this.iconSpamList;
            this.rbtnAddDomainToBlockList.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.rbtnAddDomainToBlockList.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.rbtnAddDomainToBlockList.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.AddDomainToBlockList_OnClick);
            // 
            // rbtnAddToGlobalBlockList
            // 
            resources.ApplyResources(this.rbtnAddToGlobalBlockList, "rbtnAddToGlobalBlockList");
            this.rbtnAddToGlobalBlockList.Id = "adxRibbonButton_bfadc6488e8e41049a3d8e60440053c1";
            this.rbtnAddToGlobalBlockList.Image = 3;
            this.rbtnAddToGlobalBlockList.ImageList = this.iconSpamList;
            this.rbtnAddToGlobalBlockList.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.rbtnAddToGlobalBlockList.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.rbtnAddToGlobalBlockList.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.AddToGlobalBlockList_OnClick);
            // 
            // rbtnAddDomainToGlobalBlockList
            // 
            resources.ApplyResources(this.rbtnAddDomainToGlobalBlockList, "rbtnAddDomainToGlobalBlockList");
            this.rbtnAddDomainToGlobalBlockList.Id = "adxRibbonButton_d8af921e6d374e1ea98458372e1d0e33";
            this.rbtnAddDomainToGlobalBlockList.Image = 2;
            this.rbtnAddDomainToGlobalBlockList.ImageList = this.iconSpamList;
            this.rbtnAddDomainToGlobalBlockList.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.rbtnAddDomainToGlobalBlockList.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.rbtnAddDomainToGlobalBlockList.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.AddDomainToGlobalBlockList_OnClick);
            // 
            // rbtnHamSingle
            // 
            resources.ApplyResources(this.rbtnHamSingle, "rbtnHamSingle");
            this.rbtnHamSingle.Id = "adxRibbonButton_4f6570b6cbf246959eb50657fe29150f";
            this.rbtnHamSingle.Image = 4;
            this.rbtnHamSingle.ImageList = this.iconHamList;
            this.rbtnHamSingle.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.rbtnHamSingle.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.rbtnHamSingle.Size = AddinExpress.MSO.ADXRibbonXControlSize.RibbonControlSizeLarge;
            this.rbtnHamSingle.Visible = false;
            this.rbtnHamSingle.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.Ham_OnClick);
            // 
            // rbtnHam
            // 
            resources.ApplyResources(this.rbtnHam, "rbtnHam");
            this.rbtnHam.Controls.Add(this.rbtnHamMenu);
            this.rbtnHam.Enabled = false;
            this.rbtnHam.Id = "adxRibbonSplitButton_b9291f66edaa459899b777c026b6cc7a";
            this.rbtnHam.Image = 4;
            this.rbtnHam.ImageList = this.iconHamList;
            this.rbtnHam.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.rbtnHam.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.rbtnHam.Size = AddinExpress.MSO.ADXRibbonXControlSize.RibbonControlSizeLarge;
            this.rbtnHam.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.Ham_OnClick);
            // 
            // rbtnHamMenu
            // 
            resources.ApplyResources(this.rbtnHamMenu, "rbtnHamMenu");
            this.rbtnHamMenu.Controls.Add(this.rbtnAddToWhiteList);
            this.rbtnHamMenu.Controls.Add(this.rbtnAddDomainToWhiteList);
            this.rbtnHamMenu.Controls.Add(this.rbtnAddToGlobalWhiteList);
            this.rbtnHamMenu.Controls.Add(this.rbtnAddDomainToGlobalWhiteList);
            this.rbtnHamMenu.Controls.Add(this.rbtnDiscussionList);
            this.rbtnHamMenu.Id = "adxRibbonMenu_61e469ee626945eaa559e7f67bb5b6d1";
            this.rbtnHamMenu.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.rbtnHamMenu.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            // 
            // rbtnAddToWhiteList
            // 
            resources.ApplyResources(this.rbtnAddToWhiteList, "rbtnAddToWhiteList");
            this.rbtnAddToWhiteList.Id = "adxRibbonButton_bf5d34f13dd74bfe80cffd76d7aab634";
            this.rbtnAddToWhiteList.Image = 1;
            this.rbtnAddToWhiteList.ImageList = this.iconHamList;
            this.rbtnAddToWhiteList.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.rbtnAddToWhiteList.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.rbtnAddToWhiteList.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.AddToWhiteList_OnClick);
            // 
            // rbtnAddDomainToWhiteList
            // 
            resources.ApplyResources(this.rbtnAddDomainToWhiteList, "rbtnAddDomainToWhiteList");
            this.rbtnAddDomainToWhiteList.Id = "adxRibbonButton_f0b66cea2e204dccb8f73f09156e7c38";
            this.rbtnAddDomainToWhiteList.Image = 0;
            this.rbtnAddDomainToWhiteList.ImageList = this.iconHamList;
            this.rbtnAddDomainToWhiteList.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.rbtnAddDomainToWhiteList.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.rbtnAddDomainToWhiteList.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.AddDomainToWhiteList_OnClick);
            // 
            // rbtnAddToGlobalWhiteList
            // 
            resources.ApplyResources(this.rbtnAddToGlobalWhiteList, "rbtnAddToGlobalWhiteList");
            this.rbtnAddToGlobalWhiteList.Id = "adxRibbonButton_29fcaec1c797485b8d9872f3292169ec";
            this.rbtnAddToGlobalWhiteList.Image = 3;
            this.rbtnAddToGlobalWhiteList.ImageList = this.iconHamList;
            this.rbtnAddToGlobalWhiteList.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.rbtnAddToGlobalWhiteList.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.rbtnAddToGlobalWhiteList.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.AddToGlobalWhiteList_OnClick);
            // 
            // rbtnAddDomainToGlobalWhiteList
            // 
            resources.ApplyResources(this.rbtnAddDomainToGlobalWhiteList, "rbtnAddDomainToGlobalWhiteList");
            this.rbtnAddDomainToGlobalWhiteList.Id = "adxRibbonButton_f10e3da98deb48fc818e7832f7eafc00";
            this.rbtnAddDomainToGlobalWhiteList.Image = 2;
            this.rbtnAddDomainToGlobalWhiteList.ImageList = this.iconHamList;
            this.rbtnAddDomainToGlobalWhiteList.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.rbtnAddDomainToGlobalWhiteList.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.rbtnAddDomainToGlobalWhiteList.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.AddDomainToGlobalWhiteList_OnClick);
            // 
            // rbtnDiscussionList
            // 
            resources.ApplyResources(this.rbtnDiscussionList, "rbtnDiscussionList");
            this.rbtnDiscussionList.Id = "adxRibbonButton_eacb4e35a39249cbbc68811660449ab1";
            this.rbtnDiscussionList.Image = 5;
            this.rbtnDiscussionList.ImageList = this.iconHamList;
            this.rbtnDiscussionList.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.rbtnDiscussionList.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.rbtnDiscussionList.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.DiscussionList_OnClick);
            // 
            // rbtnConsole
            // 
            resources.ApplyResources(this.rbtnConsole, "rbtnConsole");
            this.rbtnConsole.Id = "adxRibbonButton_27c7cf524d3f4d95a085c617438ebbc0";
            this.rbtnConsole.Image = 4;
            this.rbtnConsole.ImageList = this.iconOptionsList;
            this.rbtnConsole.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.rbtnConsole.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.rbtnConsole.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.Console_OnClick);
            // 
            // rbtnSettings
            // 
            resources.ApplyResources(this.rbtnSettings, "rbtnSettings");
            this.rbtnSettings.Id = "adxRibbonButton_1d35a28e7bc64ef6b9be44af1bc6dc0a";
            this.rbtnSettings.Image = 3;
            this.rbtnSettings.ImageList = this.iconOptionsList;
            this.rbtnSettings.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.rbtnSettings.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.rbtnSettings.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.Settings_OnClick);
            // 
            // rbtnHelp
            // 
            resources.ApplyResources(this.rbtnHelp, "rbtnHelp");
            this.rbtnHelp.Controls.Add(this.rbtnHelpAboutMenu);
            this.rbtnHelp.Id = "adxRibbonSplitButton_84a1db7ed6b14d838e148547ff6e228e";
            this.rbtnHelp.Image = 1;
            this.rbtnHelp.ImageList = this.iconOptionsList;
            this.rbtnHelp.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.rbtnHelp.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.rbtnHelp.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.Help_OnClick);
            // 
            // rbtnHelpAboutMenu
            // 
            resources.ApplyResources(this.rbtnHelpAboutMenu, "rbtnHelpAboutMenu");
            this.rbtnHelpAboutMenu.Controls.Add(this.rbtnAbout);
            this.rbtnHelpAboutMenu.Id = "adxRibbonMenu_15b3862414fa4598949ba3db03853e7f";
            this.rbtnHelpAboutMenu.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.rbtnHelpAboutMenu.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            // 
            // rbtnAbout
            // 
            resources.ApplyResources(this.rbtnAbout, "rbtnAbout");
            this.rbtnAbout.Id = "adxRibbonButton_85d34435ba8d4a57a0df1060a9499831";
            this.rbtnAbout.Image = 0;
            this.rbtnAbout.ImageList = this.iconOptionsList;
            this.rbtnAbout.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.rbtnAbout.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.rbtnAbout.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.About_OnClick);
            // 
            // mecRibbonTabOLReadMsg
            // 
            resources.ApplyResources(this.mecRibbonTabOLReadMsg, "mecRibbonTabOLReadMsg");
            this.mecRibbonTabOLReadMsg.Controls.Add(this.ribbonGroupRM);
            this.mecRibbonTabOLReadMsg.Id = "adxRibbonTab_d51b8c31c94e487c95fb5abdeb61d33b";
            this.mecRibbonTabOLReadMsg.IdMso = "TabReadMessage";
            this.mecRibbonTabOLReadMsg.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailRead;
            // 
            // ribbonGroupRM
            // 
            this.ribbonGroupRM.AutoScale = true;
            resources.ApplyResources(this.ribbonGroupRM, "ribbonGroupRM");
            this.ribbonGroupRM.CenterVertically = true;
            this.ribbonGroupRM.Controls.Add(this.rbtnSpamSingleRM);
            this.ribbonGroupRM.Controls.Add(this.rbtnSpamRM);
            this.ribbonGroupRM.Controls.Add(this.rbtnHamSingleRM);
            this.ribbonGroupRM.Controls.Add(this.rbtnHamRM);
            this.ribbonGroupRM.Id = "adxRibbonGroup_756c20a3c12f474396cd164e350f41cd";
            this.ribbonGroupRM.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ribbonGroupRM.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailRead;
            // 
            // rbtnSpamSingleRM
            // 
            resources.ApplyResources(this.rbtnSpamSingleRM, "rbtnSpamSingleRM");
            this.rbtnSpamSingleRM.Id = "adxRibbonButton_ce5232b9c3f34534bb252534d96299e1";
            this.rbtnSpamSingleRM.Image = 4;
            this.rbtnSpamSingleRM.ImageList = this.iconSpamList;
            this.rbtnSpamSingleRM.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.rbtnSpamSingleRM.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailRead;
            this.rbtnSpamSingleRM.Size = AddinExpress.MSO.ADXRibbonXControlSize.RibbonControlSizeLarge;
            this.rbtnSpamSingleRM.Tag = 1;
            this.rbtnSpamSingleRM.Visible = false;
            this.rbtnSpamSingleRM.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.Spam_OnClick);
            // 
            // rbtnSpamRM
            // 
            resources.ApplyResources(this.rbtnSpamRM, "rbtnSpamRM");
            this.rbtnSpamRM.Controls.Add(this.rbtnSpamMenuRM);
            this.rbtnSpamRM.Id = "adxRibbonSplitButton_0d1529bd409043d1b552109478bb3dcd";
            this.rbtnSpamRM.Image = 4;
            this.rbtnSpamRM.ImageList = this.iconSpamList;
            this.rbtnSpamRM.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.rbtnSpamRM.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailRead;
            this.rbtnSpamRM.Size = AddinExpress.MSO.ADXRibbonXControlSize.RibbonControlSizeLarge;
            this.rbtnSpamRM.Tag = 1;
            this.rbtnSpamRM.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.Spam_OnClick);
            // 
            // rbtnSpamMenuRM
            // 
            resources.ApplyResources(this.rbtnSpamMenuRM, "rbtnSpamMenuRM");
            this.rbtnSpamMenuRM.Controls.Add(this.rbtnAddToBlockListRM);
            this.rbtnSpamMenuRM.Controls.Add(this.rbtnAddDomainToBlockListRM);
            this.rbtnSpamMenuRM.Controls.Add(this.rbtnAddToGlobalBlockListRM);
            this.rbtnSpamMenuRM.Controls.Add(this.rbtnAddDomainToGlobalBlockListRM);
            this.rbtnSpamMenuRM.Id = "adxRibbonMenu_9fd2e36671d24347901a2b4e7bab8968";
            this.rbtnSpamMenuRM.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.rbtnSpamMenuRM.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailRead;
            // 
            // rbtnAddToBlockListRM
            // 
            resources.ApplyResources(this.rbtnAddToBlockListRM, "rbtnAddToBlockListRM");
            this.rbtnAddToBlockListRM.Id = "adxRibbonButton_a5f778bbcb9a459b8a9e9ceb14fceee1";
            this.rbtnAddToBlockListRM.Image = 1;
            this.rbtnAddToBlockListRM.ImageList = this.iconSpamList;
            this.rbtnAddToBlockListRM.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.rbtnAddToBlockListRM.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailRead;
            this.rbtnAddToBlockListRM.Tag = 1;
            this.rbtnAddToBlockListRM.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.AddToBlockList_OnClick);
            // 
            // rbtnAddDomainToBlockListRM
            // 
            resources.ApplyResources(this.rbtnAddDomainToBlockListRM, "rbtnAddDomainToBlockListRM");
            this.rbtnAddDomainToBlockListRM.Id = "adxRibbonButton_aefc22cb88b44835a83865f7055280eb";
            this.rbtnAddDomainToBlockListRM.Image = 0;
            this.rbtnAddDomainToBlockListRM.ImageList = this.iconSpamList;
            this.rbtnAddDomainToBlockListRM.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.rbtnAddDomainToBlockListRM.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailRead;
            this.rbtnAddDomainToBlockListRM.Tag = 1;
            this.rbtnAddDomainToBlockListRM.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.AddDomainToBlockList_OnClick);
            // 
            // rbtnAddToGlobalBlockListRM
            // 
            resources.ApplyResources(this.rbtnAddToGlobalBlockListRM, "rbtnAddToGlobalBlockListRM");
            this.rbtnAddToGlobalBlockListRM.Id = "adxRibbonButton_919e5e8d789d41169995cdf7bb1df224";
            this.rbtnAddToGlobalBlockListRM.Image = 3;
            this.rbtnAddToGlobalBlockListRM.ImageList = this.iconSpamList;
            this.rbtnAddToGlobalBlockListRM.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.rbtnAddToGlobalBlockListRM.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailRead;
            this.rbtnAddToGlobalBlockListRM.Tag = 1;
            this.rbtnAddToGlobalBlockListRM.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.AddToGlobalBlockList_OnClick);
            // 
            // rbtnAddDomainToGlobalBlockListRM
            // 
            resources.ApplyResources(this.rbtnAddDomainToGlobalBlockListRM, "rbtnAddDomainToGlobalBlockListRM");
            this.rbtnAddDomainToGlobalBlockListRM.Id = "adxRibbonButton_b0c2a89132864220a96f75fbbd788639";
            this.rbtnAddDomainToGlobalBlockListRM.Image = 2;
            this.rbtnAddDomainToGlobalBlockListRM.ImageList = this.iconSpamList;
            this.rbtnAddDomainToGlobalBlockListRM.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.rbtnAddDomainToGlobalBlockListRM.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailRead;
            this.rbtnAddDomainToGlobalBlockListRM.Tag = 1;
            this.rbtnAddDomainToGlobalBlockListRM.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.AddDomainToGlobalBlockList_OnClick);
            // 
            // rbtnHamSingleRM
            // 
            resources.ApplyResources(this.rbtnHamSingleRM, "rbtnHamSingleRM");
            this.rbtnHamSingleRM.Id = "adxRibbonButton_39b362b7ed1c479e9e9413ff5d013a0b";
            this.rbtnHamSingleRM.Image = 4;
            this.rbtnHamSingleRM.ImageList = this.iconHamList;
            this.rbtnHamSingleRM.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.rbtnHamSingleRM.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailRead;
            this.rbtnHamSingleRM.Size = AddinExpress.MSO.ADXRibbonXControlSize.RibbonControlSizeLarge;
            this.rbtnHamSingleRM.Tag = 1;
            this.rbtnHamSingleRM.Visible = false;
            this.rbtnHamSingleRM.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.Ham_OnClick);
            // 
            // rbtnHamRM
            // 
            resources.ApplyResources(this.rbtnHamRM, "rbtnHamRM");
            this.rbtnHamRM.Controls.Add(this.rbtnHamMenuRM);
            this.rbtnHamRM.Id = "adxRibbonSplitButton_de3494d8a617423bbf06b258068280c9";
            this.rbtnHamRM.Image = 4;
            this.rbtnHamRM.ImageList = this.iconHamList;
            this.rbtnHamRM.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.rbtnHamRM.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailRead;
            this.rbtnHamRM.Size = AddinExpress.MSO.ADXRibbonXControlSize.RibbonControlSizeLarge;
            this.rbtnHamRM.Tag = 1;
            this.rbtnHamRM.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.Ham_OnClick);
            // 
            // rbtnHamMenuRM
            // 
            resources.ApplyResources(this.rbtnHamMenuRM, "rbtnHamMenuRM");
            this.rbtnHamMenuRM.Controls.Add(this.rbtnAddToWhiteListRM);
            this.rbtnHamMenuRM.Controls.Add(this.rbtnAddDomainToWhiteListRM);
            this.rbtnHamMenuRM.Controls.Add(this.rbtnAddToGlobalWhiteListRM);
            this.rbtnHamMenuRM.Controls.Add(this.rbtnAddDomainToGlobalWhiteListRM);
            this.rbtnHamMenuRM.Controls.Add(this.rbtnDiscussionListRM);
            this.rbtnHamMenuRM.Id = "adxRibbonMenu_5dec9e9dff894db1aabf76ced5c53c46";
            this.rbtnHamMenuRM.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.rbtnHamMenuRM.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailRead;
            // 
            // rbtnAddToWhiteListRM
            // 
            resources.ApplyResources(this.rbtnAddToWhiteListRM, "rbtnAddToWhiteListRM");
            this.rbtnAddToWhiteListRM.Id = "adxRibbonButton_c153bb33195b4f17af99a2f9287ac99e";
            this.rbtnAddToWhiteListRM.Image = 1;
            this.rbtnAddToWhiteListRM.ImageList = this.iconHamList;
            this.rbtnAddToWhiteListRM.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.rbtnAddToWhiteListRM.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailRead;
            this.rbtnAddToWhiteListRM.Tag = 1;
            this.rbtnAddToWhiteListRM.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.AddToWhiteList_OnClick);
            // 
            // rbtnAddDomainToWhiteListRM
            // 
            resources.ApplyResources(this.rbtnAddDomainToWhiteListRM, "rbtnAddDomainToWhiteListRM");
            this.rbtnAddDomainToWhiteListRM.Id = "adxRibbonButton_826db276fd0d424eb76b6cf6bb399798";
            this.rbtnAddDomainToWhiteListRM.Image = 0;
            this.rbtnAddDomainToWhiteListRM.ImageList = this.iconHamList;
            this.rbtnAddDomainToWhiteListRM.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.rbtnAddDomainToWhiteListRM.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailRead;
            this.rbtnAddDomainToWhiteListRM.Tag = 1;
            this.rbtnAddDomainToWhiteListRM.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.AddDomainToWhiteList_OnClick);
            // 
            // rbtnAddToGlobalWhiteListRM
            // 
            resources.ApplyResources(this.rbtnAddToGlobalWhiteListRM, "rbtnAddToGlobalWhiteListRM");
            this.rbtnAddToGlobalWhiteListRM.Id = "adxRibbonButton_5730502c96da4b0a95029d3bd6e10622";
            this.rbtnAddToGlobalWhiteListRM.Image = 3;
            this.rbtnAddToGlobalWhiteListRM.ImageList = this.iconHamList;
            this.rbtnAddToGlobalWhiteListRM.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.rbtnAddToGlobalWhiteListRM.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailRead;
            this.rbtnAddToGlobalWhiteListRM.Tag = 1;
            this.rbtnAddToGlobalWhiteListRM.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.AddToGlobalWhiteList_OnClick);
            // 
            // rbtnAddDomainToGlobalWhiteListRM
            // 
            resources.ApplyResources(this.rbtnAddDomainToGlobalWhiteListRM, "rbtnAddDomainToGlobalWhiteListRM");
            this.rbtnAddDomainToGlobalWhiteListRM.Id = "adxRibbonButton_04ce929b0c5e4269ab0641e8d3dd14bc";
            this.rbtnAddDomainToGlobalWhiteListRM.Image = 2;
            this.rbtnAddDomainToGlobalWhiteListRM.ImageList = this.iconHamList;
            this.rbtnAddDomainToGlobalWhiteListRM.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.rbtnAddDomainToGlobalWhiteListRM.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailRead;
            this.rbtnAddDomainToGlobalWhiteListRM.Tag = 1;
            this.rbtnAddDomainToGlobalWhiteListRM.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.AddDomainToGlobalWhiteList_OnClick);
            // 
            // rbtnDiscussionListRM
            // 
            resources.ApplyResources(this.rbtnDiscussionListRM, "rbtnDiscussionListRM");
            this.rbtnDiscussionListRM.Id = "adxRibbonButton_024e22510e4f41adbb186c5a019b82ef";
            this.rbtnDiscussionListRM.Image = 5;
            this.rbtnDiscussionListRM.ImageList = this.iconHamList;
            this.rbtnDiscussionListRM.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.rbtnDiscussionListRM.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailRead;
            this.rbtnDiscussionListRM.Tag = 1;
            this.rbtnDiscussionListRM.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.DiscussionList_OnClick);
            // 
            // adxOutlookEvents
            // 
            this.adxOutlookEvents.Quit += new System.EventHandler(this.OutlookEvents_Quit);
            this.adxOutlookEvents.NewInspector += new ADXOlInspector_EventHandler(this.AdxOutlookEvents_NewInspector);
            this.adxOutlookEvents.InspectorClose += new ADXOlInspector_EventHandler(this.AdxOutlookEvents_InspectorClose);
            this.adxOutlookEvents.ExplorerSelectionChange += new ADXOlExplorer_EventHandler(this.AdxOutlookEvents_ExplorerSelectionChange);

            // explorer message right-click context menu (msg context menu)
            // 
            // mecRibbonContextMenu
            // 
            this.mecRibbonContextMenu.ContextMenuNames.AddRange(new string[] {"Outlook.Explorer.ContextMenuMailItem"});
            this.mecRibbonContextMenu.Controls.Add(this.rMenuTopSeparator);
            this.mecRibbonContextMenu.Controls.Add(this.rMenuCtxSpamTag);
            this.mecRibbonContextMenu.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            // 
            // rMenuTopSeparator
            // 
            resources.ApplyResources(this.rMenuTopSeparator, "rMenuTopSeparator");
            this.rMenuTopSeparator.Id = "adxRibbonMenuSeparator_f1d5ac5ae0a1436b9c978ae4f282ec2a";
            this.rMenuTopSeparator.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            // 
            // rMenuCtxSpamTag
            // 
            resources.ApplyResources(this.rMenuCtxSpamTag, "rMenuCtxSpamTag");
            this.rMenuCtxSpamTag.Controls.Add(this.rbtnCtxSpamSingle);
            this.rMenuCtxSpamTag.Controls.Add(this.rbtnCtxSpam);
            this.rMenuCtxSpamTag.Controls.Add(this.rbtnCtxHamSingle);
            this.rMenuCtxSpamTag.Controls.Add(this.rbtnCtxHam);
            this.rMenuCtxSpamTag.Id = "adxRibbonMenu_006522b6bb5848f7bb96267094f91b0a";
            this.rMenuCtxSpamTag.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.rMenuCtxSpamTag.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            // 
            // rbtnCtxSpamSingle
            // 
            resources.ApplyResources(this.rbtnCtxSpamSingle, "rbtnCtxSpamSingle");
            this.rbtnCtxSpamSingle.Id = "adxRibbonButton_9b4dc75e41534521979d3831ac1f9213";
            this.rbtnCtxSpamSingle.Image = 4;
            this.rbtnCtxSpamSingle.ImageList = this.iconSpamList;
            this.rbtnCtxSpamSingle.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.rbtnCtxSpamSingle.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.rbtnCtxSpamSingle.Visible = false;
            this.rbtnCtxSpamSingle.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.Spam_OnClick);
            // 
            // rbtnCtxSpam
            // 
            resources.ApplyResources(this.rbtnCtxSpam, "rbtnCtxSpam");
            this.rbtnCtxSpam.Controls.Add(this.rMenuCtxSpam);
            this.rbtnCtxSpam.Id = "adxRibbonSplitButton_e8c8865492a547a1912d76841a421d46";
            this.rbtnCtxSpam.Image = 4;
            this.rbtnCtxSpam.ImageList = this.iconSpamList;
            this.rbtnCtxSpam.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.rbtnCtxSpam.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.rbtnCtxSpam.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.Spam_OnClick);
            // 
            // rMenuCtxSpam
            // 
            resources.ApplyResources(this.rMenuCtxSpam, "rMenuCtxSpam");
            this.rMenuCtxSpam.Controls.Add(this.rbtnCtxAddToBlockList);
            this.rMenuCtxSpam.Controls.Add(this.rbtnCtxAddDomainToBlockList);
            this.rMenuCtxSpam.Controls.Add(this.rbtnCtxAddToGlobalBlockList);
            this.rMenuCtxSpam.Controls.Add(this.rbtnCtxAddDomainToGlobalBlockList);
            this.rMenuCtxSpam.Id = "adxRibbonMenu_b425118bf1c54c5c8a746ba7d5b18774";
            this.rMenuCtxSpam.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.rMenuCtxSpam.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            // 
            // rbtnCtxAddToBlockList
            // 
            resources.ApplyResources(this.rbtnCtxAddToBlockList, "rbtnCtxAddToBlockList");
            this.rbtnCtxAddToBlockList.Id = "adxRibbonButton_216ad1227c60432ab28b0a9ddb48f705";
            this.rbtnCtxAddToBlockList.Image = 1;
            this.rbtnCtxAddToBlockList.ImageList = this.iconSpamList;
            this.rbtnCtxAddToBlockList.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.rbtnCtxAddToBlockList.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.rbtnCtxAddToBlockList.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.AddToBlockList_OnClick);
            // 
            // rbtnCtxAddDomainToBlockList
            // 
            resources.ApplyResources(this.rbtnCtxAddDomainToBlockList, "rbtnCtxAddDomainToBlockList");
            this.rbtnCtxAddDomainToBlockList.Id = "adxRibbonButton_ad00c5fafa5f420fa614a9f8398c4300";
            this.rbtnCtxAddDomainToBlockList.Image = 0;
            this.rbtnCtxAddDomainToBlockList.ImageList = this.iconSpamList;
            this.rbtnCtxAddDomainToBlockList.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.rbtnCtxAddDomainToBlockList.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.rbtnCtxAddDomainToBlockList.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.AddDomainToBlockList_OnClick);
            // 
            // rbtnCtxAddToGlobalBlockList
            // 
            resources.ApplyResources(this.rbtnCtxAddToGlobalBlockList, "rbtnCtxAddToGlobalBlockList");
            this.rbtnCtxAddToGlobalBlockList.Id = "adxRibbonButton_1451f928dfe74a7eb20a77e83930926b";
            this.rbtnCtxAddToGlobalBlockList.Image = 3;
            this.rbtnCtxAddToGlobalBlockList.ImageList = this.iconSpamList;
            this.rbtnCtxAddToGlobalBlockList.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.rbtnCtxAddToGlobalBlockList.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.rbtnCtxAddToGlobalBlockList.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.AddToGlobalBlockList_OnClick);
            // 
            // rbtnCtxAddDomainToGlobalBlockList
            // 
            resources.ApplyResources(this.rbtnCtxAddDomainToGlobalBlockList, "rbtnCtxAddDomainToGlobalBlockList");
            this.rbtnCtxAddDomainToGlobalBlockList.Id = "adxRibbonButton_d69cf16bcbe149d4b0ba258628590f12";
            this.rbtnCtxAddDomainToGlobalBlockList.Image = 2;
            this.rbtnCtxAddDomainToGlobalBlockList.ImageList = this.iconSpamList;
            this.rbtnCtxAddDomainToGlobalBlockList.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.rbtnCtxAddDomainToGlobalBlockList.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.rbtnCtxAddDomainToGlobalBlockList.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.AddDomainToGlobalBlockList_OnClick);
            // 
            // rbtnCtxHamSingle
            // 
            resources.ApplyResources(this.rbtnCtxHamSingle, "rbtnCtxHamSingle");
            this.rbtnCtxHamSingle.Id = "adxRibbonButton_5a2e85f112d04922ad49a56a28c72476";
            this.rbtnCtxHamSingle.Image = 4;
            this.rbtnCtxHamSingle.ImageList = this.iconHamList;
            this.rbtnCtxHamSingle.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.rbtnCtxHamSingle.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.rbtnCtxHamSingle.Visible = false;
            this.rbtnCtxHamSingle.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.Ham_OnClick);
            // 
            // rbtnCtxHam
            // 
            resources.ApplyResources(this.rbtnCtxHam, "rbtnCtxHam");
            this.rbtnCtxHam.Controls.Add(this.rMenuCtxHam);
            this.rbtnCtxHam.Id = "adxRibbonSplitButton_845108e166bc47179260a30bf667bdfc";
            this.rbtnCtxHam.Image = 4;
            this.rbtnCtxHam.ImageList = this.iconHamList;
            this.rbtnCtxHam.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.rbtnCtxHam.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.rbtnCtxHam.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.Ham_OnClick);
            // 
            // rMenuCtxHam
            // 
            resources.ApplyResources(this.rMenuCtxHam, "rMenuCtxHam");
            this.rMenuCtxHam.Controls.Add(this.rbtnCtxAddToWhiteList);
            this.rMenuCtxHam.Controls.Add(this.rbtnCtxAddDomainToWhiteList);
            this.rMenuCtxHam.Controls.Add(this.rbtnCtxAddToGlobalWhiteList);
            this.rMenuCtxHam.Controls.Add(this.rbtnCtxAddDomainToGlobalWhiteList);
            this.rMenuCtxHam.Controls.Add(this.rbtnCtxAddToDiscussionList);
            this.rMenuCtxHam.Id = "adxRibbonMenu_5fd7598f130a4623bffff52ad037cfd5";
            this.rMenuCtxHam.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.rMenuCtxHam.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            // 
            // rbtnCtxAddToWhiteList
            // 
            resources.ApplyResources(this.rbtnCtxAddToWhiteList, "rbtnCtxAddToWhiteList");
            this.rbtnCtxAddToWhiteList.Id = "adxRibbonButton_17c8b4f196624f6aa560eecbe7774743";
            this.rbtnCtxAddToWhiteList.Image = 1;
            this.rbtnCtxAddToWhiteList.ImageList = this.iconHamList;
            this.rbtnCtxAddToWhiteList.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.rbtnCtxAddToWhiteList.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.rbtnCtxAddToWhiteList.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.AddToWhiteList_OnClick);
            // 
            // rbtnCtxAddDomainToWhiteList
            // 
            resources.ApplyResources(this.rbtnCtxAddDomainToWhiteList, "rbtnCtxAddDomainToWhiteList");
            this.rbtnCtxAddDomainToWhiteList.Id = "adxRibbonButton_e6c4559b03034919aef2c38f813daff2";
            this.rbtnCtxAddDomainToWhiteList.Image = 0;
            this.rbtnCtxAddDomainToWhiteList.ImageList = this.iconHamList;
            this.rbtnCtxAddDomainToWhiteList.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.rbtnCtxAddDomainToWhiteList.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.rbtnCtxAddDomainToWhiteList.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.AddDomainToWhiteList_OnClick);
            // 
            // rbtnCtxAddToGlobalWhiteList
            // 
            resources.ApplyResources(this.rbtnCtxAddToGlobalWhiteList, "rbtnCtxAddToGlobalWhiteList");
            this.rbtnCtxAddToGlobalWhiteList.Id = "adxRibbonButton_7df5b899088f46c2a95c782e4a8ee82c";
            this.rbtnCtxAddToGlobalWhiteList.Image = 3;
            this.rbtnCtxAddToGlobalWhiteList.ImageList = this.iconHamList;
            this.rbtnCtxAddToGlobalWhiteList.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.rbtnCtxAddToGlobalWhiteList.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.rbtnCtxAddToGlobalWhiteList.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.AddToGlobalWhiteList_OnClick);
            // 
            // rbtnCtxAddDomainToGlobalWhiteList
            // 
            resources.ApplyResources(this.rbtnCtxAddDomainToGlobalWhiteList, "rbtnCtxAddDomainToGlobalWhiteList");
            this.rbtnCtxAddDomainToGlobalWhiteList.Id = "adxRibbonButton_e570024c23d54bad9a7f9ec8e8f43a40";
            this.rbtnCtxAddDomainToGlobalWhiteList.Image = 2;
            this.rbtnCtxAddDomainToGlobalWhiteList.ImageList = this.iconHamList;
            this.rbtnCtxAddDomainToGlobalWhiteList.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.rbtnCtxAddDomainToGlobalWhiteList.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.rbtnCtxAddDomainToGlobalWhiteList.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.AddDomainToGlobalWhiteList_OnClick);
            // 
            // rbtnCtxAddToDiscussionList
            // 
            resources.ApplyResources(this.rbtnCtxAddToDiscussionList, "rbtnCtxAddToDiscussionList");
            this.rbtnCtxAddToDiscussionList.Id = "adxRibbonButton_e6f3c98e7f6344fcbbb783a2ee176aee";
            this.rbtnCtxAddToDiscussionList.Image = 5;
            this.rbtnCtxAddToDiscussionList.ImageList = this.iconHamList;
            this.rbtnCtxAddToDiscussionList.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.rbtnCtxAddToDiscussionList.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.rbtnCtxAddToDiscussionList.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.DiscussionList_OnClick);
            // 
            // cmdJunkAddToBlockList
            // 
            this.cmdJunkAddToBlockList.Id = "adxRibbonCommand_432ceae0eb8247bbb962b81bea5cdf3b";
            this.cmdJunkAddToBlockList.IdMso = "JunkEmailAddToBlockedSendersList";
            this.cmdJunkAddToBlockList.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailRead | AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.cmdJunkAddToBlockList.OnAction += new AddinExpress.MSO.ADXRibbonCommand_EventHandler(this.CmdJunkAddToBlockList_OnAction);
            // 
            // cmdJunkAddToWhiteList
            // 
            this.cmdJunkAddToWhiteList.Id = "adxRibbonCommand_2128b1a4846149c387b5b66fa6fecaf4";
            this.cmdJunkAddToWhiteList.IdMso = "JunkEmailAddToSafeSendersList";
            this.cmdJunkAddToWhiteList.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailRead | AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.cmdJunkAddToWhiteList.OnAction += new AddinExpress.MSO.ADXRibbonCommand_EventHandler(this.CmdJunkAddToWhiteList_OnAction);
            // 
            // cmdJunkAddDomainToWhiteList
            // 
            this.cmdJunkAddDomainToWhiteList.Id = "adxRibbonCommand_efadfba33e0f488db98acfd08d942f5f";
            this.cmdJunkAddDomainToWhiteList.IdMso = "JunkEmailAddToSafeDomainList";
            this.cmdJunkAddDomainToWhiteList.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailRead | AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.cmdJunkAddDomainToWhiteList.OnAction += new AddinExpress.MSO.ADXRibbonCommand_EventHandler(this.CmdJunkAddDomainToWhiteList_OnAction);
            // 
            // cmdJunkAddToDiscussionList
            // 
            this.cmdJunkAddToDiscussionList.Id = "adxRibbonCommand_ee5512232e6841a383f8b0177960a71f";
            this.cmdJunkAddToDiscussionList.IdMso = "JunkEmailAddToSafeRecipientsList";
            this.cmdJunkAddToDiscussionList.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailRead | AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.cmdJunkAddToDiscussionList.OnAction += new AddinExpress.MSO.ADXRibbonCommand_EventHandler(this.CmdJunkAddToDiscussionList_OnAction);
            // 
            // cmdJunkHam
            // 
            this.cmdJunkHam.Id = "adxRibbonCommand_28a875bd4dd34a98b4faf69a7eaa4810";
            this.cmdJunkHam.IdMso = "JunkEmailMarkAsNotJunk";
            this.cmdJunkHam.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailRead | AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.cmdJunkHam.OnAction += new AddinExpress.MSO.ADXRibbonCommand_EventHandler(this.CmdJunkHam_OnAction);
            // 
            // ctrlJunkHam
            // 
            this.ctrlJunkHam.CommandBar = null;
            this.ctrlJunkHam.ControlTag = "55da8a88-5f65-4794-83c2-abbc726ab646";
            this.ctrlJunkHam.Id = 9789;
            this.ctrlJunkHam.ActionEx += new AddinExpress.MSO.ADXActionEx_EventHandler(this.CtrlJunkHam_ActionEx);
            // 
            // ctrlJunkAddToDiscussionList
            // 
            this.ctrlJunkAddToDiscussionList.CommandBar = null;
            this.ctrlJunkAddToDiscussionList.ControlTag = "a4df11d7-c431-4272-abb7-18c462dcb1ca";
            this.ctrlJunkAddToDiscussionList.Id = 9788;
            this.ctrlJunkAddToDiscussionList.ActionEx += new AddinExpress.MSO.ADXActionEx_EventHandler(this.CtrlJunkAddToDiscussionList_ActionEx);
            // 
            // ctrlJunkAddDomainToWhiteList
            // 
            this.ctrlJunkAddDomainToWhiteList.CommandBar = null;
            this.ctrlJunkAddDomainToWhiteList.ControlTag = "dc415bbe-caf2-4fbf-b654-7617e110ea92";
            this.ctrlJunkAddDomainToWhiteList.Id = 10028;
            this.ctrlJunkAddDomainToWhiteList.ActionEx += new AddinExpress.MSO.ADXActionEx_EventHandler(this.CtrlJunkAddDomainToWhiteList_ActionEx);
            // 
            // ctrlJunkAddToWhiteList
            // 
            this.ctrlJunkAddToWhiteList.CommandBar = null;
            this.ctrlJunkAddToWhiteList.ControlTag = "901279fa-5c6e-4e43-9a6c-1b4f9039da44";
            this.ctrlJunkAddToWhiteList.Id = 9787;
            this.ctrlJunkAddToWhiteList.ActionEx += new AddinExpress.MSO.ADXActionEx_EventHandler(this.CtrlJunkAddToWhiteList_ActionEx);
            // 
            // ctrlJunkAddToBlockList
            // 
            this.ctrlJunkAddToBlockList.CommandBar = null;
            this.ctrlJunkAddToBlockList.ControlTag = "54e78414-1dee-40b1-b36a-fa6bdc8852b3";
            this.ctrlJunkAddToBlockList.Id = 9786;
            this.ctrlJunkAddToBlockList.ActionEx += new AddinExpress.MSO.ADXActionEx_EventHandler(this.CtrlJunkAddToBlockList_ActionEx);
            // 
            // ctrlJunkOptions
            // 
            this.ctrlJunkOptions.CommandBar = null;
            this.ctrlJunkOptions.ControlTag = "8f2e7e49-0e1f-4fcf-8796-333a8b96d6cb";
            this.ctrlJunkOptions.Id = 9790;
            this.ctrlJunkOptions.ActionEx += new AddinExpress.MSO.ADXActionEx_EventHandler(this.CtrlJunkOptions_ActionEx);
            // 
            // cmdJunkOptions
            // 
            this.cmdJunkOptions.Id = "adxRibbonCommand_0562233135a04ff9994b1ca999f76207";
            this.cmdJunkOptions.IdMso = "JunkEmailOptions";
            this.cmdJunkOptions.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailRead | AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.cmdJunkOptions.OnAction += new AddinExpress.MSO.ADXRibbonCommand_EventHandler(this.CmdJunkOptions_OnAction);
            // 
            // ctrlJunkHamCommandBar
            // 
            this.ctrlJunkHamCommandBar.CommandBar = null;
            this.ctrlJunkHamCommandBar.ControlTag = "53b08b55-5315-4f0f-ad70-993cdbe3218c";
            this.ctrlJunkHamCommandBar.Id = 9652;
            this.ctrlJunkHamCommandBar.ActionEx += new AddinExpress.MSO.ADXActionEx_EventHandler(this.CtrlJunkHamCommandBar_ActionEx);

            // explorer object right-click context menu (built-in _JunkEmail_ options)
            // 
            // mecToolbarContextMenu
            // 
            resources.ApplyResources(this.mecToolbarContextMenu, "mecToolbarContextMenu");
            this.mecToolbarContextMenu.CommandBarTag = "19c112bd-7e74-4e98-a54d-ece3fd2c5bbb";
            this.mecToolbarContextMenu.Controls.Add(this.popCtxMailEssentials);
            this.mecToolbarContextMenu.SupportedApp=AddinExpress.MSO.ADXOfficeHostApp.ohaOutlook;
            this.mecToolbarContextMenu.SupportedApps=AddinExpress.MSO.ADXOfficeHostApp.ohaOutlook;
            this.mecToolbarContextMenu.Temporary = true;
            this.mecToolbarContextMenu.UpdateCounter = 7;
            this.mecToolbarContextMenu.UseForRibbon = false;
            // 
            // popCtxMailEssentials
            // 
            this.popCtxMailEssentials.BeginGroup = true;
            resources.ApplyResources(this.popCtxMailEssentials, "popCtxMailEssentials");
            this.popCtxMailEssentials.Controls.Add(this.popCtxSpam);
            this.popCtxMailEssentials.Controls.Add(this.popCtxHam);
            this.popCtxMailEssentials.ControlTag = "28aa453c-2aca-4e56-ba03-558f3a07261a";
            this.popCtxMailEssentials.Temporary = true;
            this.popCtxMailEssentials.UpdateCounter = 4;
            // 
            // popCtxSpam
            // 
            resources.ApplyResources(this.popCtxSpam, "popCtxSpam");
            this.popCtxSpam.Controls.Add(this.btnCtxSpam);
            this.popCtxSpam.Controls.Add(this.btnCtxAddToBlockList);
            this.popCtxSpam.Controls.Add(this.btnCtxAddDomainToBlockList);
            this.popCtxSpam.Controls.Add(this.btnCtxAddToGlobalBlockList);
            this.popCtxSpam.Controls.Add(this.btnCtxAddDomainToGlobalBlockList);
            this.popCtxSpam.ControlTag = "3ea4924b-f0ba-4177-8edd-a096ef87764e";
            this.popCtxSpam.Temporary = true;
            this.popCtxSpam.UpdateCounter = 2;
            // 
            // btnCtxSpam
            // 
            resources.ApplyResources(this.btnCtxSpam, "btnCtxSpam");
            this.btnCtxSpam.ControlTag = "1dd697da-938f-48e2-9329-62062359b74a";
            this.btnCtxSpam.Image = 4;
            this.btnCtxSpam.ImageList = this.iconSpamList16x16;
            this.btnCtxSpam.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnCtxSpam.Style = AddinExpress.MSO.ADXMsoButtonStyle.msoButtonIconAndCaption;
            this.btnCtxSpam.Temporary = true;
            this.btnCtxSpam.UpdateCounter = 19;
            this.btnCtxSpam.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.Spam_OnClick);
            // 
            // btnCtxAddToBlockList
            // 
            this.btnCtxAddToBlockList.BeginGroup = true;
            resources.ApplyResources(this.btnCtxAddToBlockList, "btnCtxAddToBlockList");
            this.btnCtxAddToBlockList.ControlTag = "a88e6660-c6bf-487f-a7ba-9c98c0ce1c4f";
            this.btnCtxAddToBlockList.Image = 1;
            this.btnCtxAddToBlockList.ImageList = this.iconSpamList16x16;
            this.btnCtxAddToBlockList.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnCtxAddToBlockList.Style = AddinExpress.MSO.ADXMsoButtonStyle.msoButtonIconAndCaption;
            this.btnCtxAddToBlockList.Temporary = true;
            this.btnCtxAddToBlockList.UpdateCounter = 10;
            this.btnCtxAddToBlockList.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.AddToBlockList_OnClick);
            // 
            // btnCtxAddDomainToBlockList
            // 
            resources.ApplyResources(this.btnCtxAddDomainToBlockList, "btnCtxAddDomainToBlockList");
            this.btnCtxAddDomainToBlockList.ControlTag = "c39ee602-e78e-4b31-af68-7b829b6624e0";
            this.btnCtxAddDomainToBlockList.Image = 0;
            this.btnCtxAddDomainToBlockList.ImageList = this.iconSpamList16x16;
            this.btnCtxAddDomainToBlockList.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnCtxAddDomainToBlockList.Style = AddinExpress.MSO.ADXMsoButtonStyle.msoButtonIconAndCaption;
            this.btnCtxAddDomainToBlockList.Temporary = true;
            this.btnCtxAddDomainToBlockList.UpdateCounter = 9;
            this.btnCtxAddDomainToBlockList.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.AddDomainToBlockList_OnClick);
            // 
            // btnCtxAddToGlobalBlockList
            // 
            this.btnCtxAddToGlobalBlockList.BeginGroup = true;
            resources.ApplyResources(this.btnCtxAddToGlobalBlockList, "btnCtxAddToGlobalBlockList");
            this.btnCtxAddToGlobalBlockList.ControlTag = "f4efa4db-88c6-4fa7-9597-ef4a0043f249";
            this.btnCtxAddToGlobalBlockList.Image = 3;
            this.btnCtxAddToGlobalBlockList.ImageList = this.iconSpamList16x16;
            this.btnCtxAddToGlobalBlockList.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnCtxAddToGlobalBlockList.Style = AddinExpress.MSO.ADXMsoButtonStyle.msoButtonIconAndCaption;
            this.btnCtxAddToGlobalBlockList.Temporary = true;
            this.btnCtxAddToGlobalBlockList.UpdateCounter = 9;
            this.btnCtxAddToGlobalBlockList.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.AddToGlobalBlockList_OnClick);
            // 
            // btnCtxAddDomainToGlobalBlockList
            // 
            resources.ApplyResources(this.btnCtxAddDomainToGlobalBlockList, "btnCtxAddDomainToGlobalBlockList");
            this.btnCtxAddDomainToGlobalBlockList.ControlTag = "5f75604e-7bd3-4c93-97d3-67433c179ea3";
            this.btnCtxAddDomainToGlobalBlockList.Image = 2;
            this.btnCtxAddDomainToGlobalBlockList.ImageList = this.iconSpamList16x16;
            this.btnCtxAddDomainToGlobalBlockList.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnCtxAddDomainToGlobalBlockList.Style = AddinExpress.MSO.ADXMsoButtonStyle.msoButtonIconAndCaption;
            this.btnCtxAddDomainToGlobalBlockList.Temporary = true;
            this.btnCtxAddDomainToGlobalBlockList.UpdateCounter = 10;
            this.btnCtxAddDomainToGlobalBlockList.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.AddDomainToGlobalBlockList_OnClick);
            // 
            // popCtxHam
            // 
            resources.ApplyResources(this.popCtxHam, "popCtxHam");
            this.popCtxHam.Controls.Add(this.btnCtxHam);
            this.popCtxHam.Controls.Add(this.btnCtxAddToWhiteList);
            this.popCtxHam.Controls.Add(this.btnCtxAddDomainToWhiteList);
            this.popCtxHam.Controls.Add(this.btnCtxAddToGlobalWhiteList);
            this.popCtxHam.Controls.Add(this.btnCtxAddDomainToGlobalWhiteList);
            this.popCtxHam.Controls.Add(this.btnCtxDiscussionList);
            this.popCtxHam.ControlTag = "309eecb4-fbc2-45a8-927b-0b3f133e8f98";
            this.popCtxHam.Temporary = true;
            this.popCtxHam.UpdateCounter = 2;
            // 
            // btnCtxHam
            // 
            resources.ApplyResources(this.btnCtxHam, "btnCtxHam");
            this.btnCtxHam.ControlTag = "0952f30d-e276-4f5f-995d-d129b2982d5a";
            this.btnCtxHam.Image = 4;
            this.btnCtxHam.ImageList = this.iconHamList16x16;
            this.btnCtxHam.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnCtxHam.Style = AddinExpress.MSO.ADXMsoButtonStyle.msoButtonIconAndCaption;
            this.btnCtxHam.Temporary = true;
            this.btnCtxHam.UpdateCounter = 8;
            this.btnCtxHam.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.Ham_OnClick);
            // 
            // btnCtxAddToWhiteList
            // 
            this.btnCtxAddToWhiteList.BeginGroup = true;
            resources.ApplyResources(this.btnCtxAddToWhiteList, "btnCtxAddToWhiteList");
            this.btnCtxAddToWhiteList.ControlTag = "7fe14a34-0469-4a19-9ce5-4e0bfb2f6004";
            this.btnCtxAddToWhiteList.Image = 1;
            this.btnCtxAddToWhiteList.ImageList = this.iconHamList16x16;
            this.btnCtxAddToWhiteList.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnCtxAddToWhiteList.Style = AddinExpress.MSO.ADXMsoButtonStyle.msoButtonIconAndCaption;
            this.btnCtxAddToWhiteList.Temporary = true;
            this.btnCtxAddToWhiteList.UpdateCounter = 11;
            this.btnCtxAddToWhiteList.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.AddToWhiteList_OnClick);
            // 
            // btnCtxAddDomainToWhiteList
            // 
            resources.ApplyResources(this.btnCtxAddDomainToWhiteList, "btnCtxAddDomainToWhiteList");
            this.btnCtxAddDomainToWhiteList.ControlTag = "375083a5-64c5-4175-8f00-3d07e1449ea6";
            this.btnCtxAddDomainToWhiteList.Image = 0;
            this.btnCtxAddDomainToWhiteList.ImageList = this.iconHamList16x16;
            this.btnCtxAddDomainToWhiteList.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnCtxAddDomainToWhiteList.Style = AddinExpress.MSO.ADXMsoButtonStyle.msoButtonIconAndCaption;
            this.btnCtxAddDomainToWhiteList.Temporary = true;
            this.btnCtxAddDomainToWhiteList.UpdateCounter = 11;
            this.btnCtxAddDomainToWhiteList.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.AddDomainToWhiteList_OnClick);
            // 
            // btnCtxAddToGlobalWhiteList
            // 
            this.btnCtxAddToGlobalWhiteList.BeginGroup = true;
            resources.ApplyResources(this.btnCtxAddToGlobalWhiteList, "btnCtxAddToGlobalWhiteList");
            this.btnCtxAddToGlobalWhiteList.ControlTag = "987c0149-4b21-467b-b332-a1f8ce9f0498";
            this.btnCtxAddToGlobalWhiteList.Image = 3;
            this.btnCtxAddToGlobalWhiteList.ImageList = this.iconHamList16x16;
            this.btnCtxAddToGlobalWhiteList.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnCtxAddToGlobalWhiteList.Style = AddinExpress.MSO.ADXMsoButtonStyle.msoButtonIconAndCaption;
            this.btnCtxAddToGlobalWhiteList.Temporary = true;
            this.btnCtxAddToGlobalWhiteList.UpdateCounter = 10;
            this.btnCtxAddToGlobalWhiteList.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.AddToGlobalWhiteList_OnClick);
            // 
            // btnCtxAddDomainToGlobalWhiteList
            // 
            resources.ApplyResources(this.btnCtxAddDomainToGlobalWhiteList, "btnCtxAddDomainToGlobalWhiteList");
            this.btnCtxAddDomainToGlobalWhiteList.ControlTag = "b085cebf-c29a-473c-963b-0e01bf2e9ed1";
            this.btnCtxAddDomainToGlobalWhiteList.Image = 2;
            this.btnCtxAddDomainToGlobalWhiteList.ImageList = this.iconHamList16x16;
            this.btnCtxAddDomainToGlobalWhiteList.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnCtxAddDomainToGlobalWhiteList.Style = AddinExpress.MSO.ADXMsoButtonStyle.msoButtonIconAndCaption;
            this.btnCtxAddDomainToGlobalWhiteList.Temporary = true;
            this.btnCtxAddDomainToGlobalWhiteList.UpdateCounter = 9;
            this.btnCtxAddDomainToGlobalWhiteList.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.AddDomainToGlobalWhiteList_OnClick);
            // 
            // btnCtxDiscussionList
            // 
            this.btnCtxDiscussionList.BeginGroup = true;
            resources.ApplyResources(this.btnCtxDiscussionList, "btnCtxDiscussionList");
            this.btnCtxDiscussionList.ControlTag = "28955cb0-7154-427a-8588-c077cad6da35";
            this.btnCtxDiscussionList.Image = 5;
            this.btnCtxDiscussionList.ImageList = this.iconHamList16x16;
            this.btnCtxDiscussionList.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnCtxDiscussionList.Style = AddinExpress.MSO.ADXMsoButtonStyle.msoButtonIconAndCaption;
            this.btnCtxDiscussionList.Temporary = true;
            this.btnCtxDiscussionList.UpdateCounter = 9;
            this.btnCtxDiscussionList.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.DiscussionList_OnClick);
            
            // 
            // AddinModule
            // 
            resources.ApplyResources(this, "$this");
            this.RegisterForAllUsers = true;
            this.SupportedApps = AddinExpress.MSO.ADXOfficeHostApp.ohaOutlook;
            this.AddinInitialize += new AddinExpress.MSO.ADXEvents_EventHandler(this.AddinModule_AddinInitialize);
            this.OnSendMessage += new AddinExpress.MSO.ADXSendMessage_EventHandler(this.AddinModule_OnSendMessage);
         }
    }
}
