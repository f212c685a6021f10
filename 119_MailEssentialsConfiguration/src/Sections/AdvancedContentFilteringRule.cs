/*
 * Presents one advanced content filtering rule, identified by a Guid, as typed properties that
 * hold no state of their own. Each getter and setter forwards a fixed column name to the
 * string-keyed GetValue or SetValue inherited from ContentFilteringRuleBase.
 */
using System;

namespace MailEssentials.Configuration.Sections {
  public class AdvancedContentFilteringRule : ContentFilteringRuleBase {
    /// <summary>
    /// All rules of this type pass the same two fixed names to the base, so only the Guid tells
    /// instances apart.
    /// </summary>
    public AdvancedContentFilteringRule(IConfiguration configuration, Guid guid) : base(guid, "tb_advancedfiltering", "advancedfiltering", configuration) {
    }

    public bool CheckBody {
      get { return GetValue<bool>("chkbody"); }
      set { SetValue<bool>("chkbody", value); }
    }
    public bool CheckSubject {
      get { return GetValue<bool>("chksubject"); }
      set { SetValue<bool>("chksubject", value); }
    }
    public bool CheckHeaders {
      get { return GetValue<bool>("chkheaders"); }
      set { SetValue<bool>("chkheaders", value); }
    }
    public bool CheckAttachmentName {
      get { return GetValue<bool>("chkattachname"); }
      set { SetValue<bool>("chkattachname", value); }
    }
    public bool CheckAttachmentContent {
      get { return GetValue<bool>("chkattachcontent"); }
      set { SetValue<bool>("chkattachcontent", value); }
    }
    /// <summary>
    /// The match modes StartsWith through MatchesRegex are separate bool columns, and nothing in
    /// this class keeps them mutually exclusive.
    /// </summary>
    public bool StartsWith {
      get { return GetValue<bool>("startswith"); }
      set { SetValue<bool>("startswith", value); }
    }

    public bool EndsWith {
      get { return GetValue<bool>("endswith"); }
      set { SetValue<bool>("endswith", value); }
    }
    public bool Contains {
      get { return GetValue<bool>("contains"); }
      set { SetValue<bool>("contains", value); }
    }

    public bool MatchesExactly {
      get { return GetValue<bool>("matchesexactly"); }
      set { SetValue<bool>("matchesexactly", value); }
    }
    public bool MatchesRegex {
      get { return GetValue<bool>("matchesregex"); }
      set { SetValue<bool>("matchesregex", value); }
    }

    public string SearchString {
      get { return GetValue<string>("searchstring"); }
      set { SetValue<string>("searchstring", value); }
    }

    /// <summary>
    /// These overrides back the base class's scan-direction members with the inbound and outbound
    /// columns.
    /// </summary>
    public override bool ScanInbound {
      get { return GetValue<bool>("inbound"); }
      set { SetValue<bool>("inbound", value); }
    }

    public override bool ScanOutbound {
      get { return GetValue<bool>("outbound"); }
      set { SetValue<bool>("outbound", value); }
    }
  }
}
