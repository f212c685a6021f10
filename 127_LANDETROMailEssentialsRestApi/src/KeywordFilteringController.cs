/*
 * Serves a Web API for keyword content-filtering rules kept in the product's data folder. It lists
 * rules with paging, fetches, creates, updates, deletes and enables or disables them, and also
 * deletes or toggles them in bulk. Rule access goes through a CContCheck_DBHandler that is opened
 * per operation on _dbPath, reads rules by 1-based position up to the reported count, and finds a
 * rule by comparing brace-wrapped IDs without regard to case. When a rule is updated or deleted,
 * the rules around it have their Priority shifted so that no gap is left. MapToModel and
 * MapToEntity convert between stored rules and the API model, and they translate user entries
 * between email addresses and directory names through the remoting helper, depending on whether
 * the install type is SMTP.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using System.IO;
using LANDETRO.MailEssentials.RestApi.Models;
using MEC;
using MEC.Configuration.Base;
using MEC.Configuration.Base.ContentFilteringRules;
using Microsoft.Win32;
using System.Configuration;
using MailEssentials.ControlLists;
using MailEssentials.ControlLists.ContentFiltering.ContentChecking;
using MailEssentials.ControlLists.SmtpUser;

namespace LANDETRO.MailEssentials.RestApi
{
    /// <summary>
    /// Controller for keyword rules under the api/appmanager/content-filtering prefix. Every field
    /// except _smtpUserHandler is set once in the constructor.
    /// </summary>
    [RoutePrefix("api/appmanager/content-filtering")]
    public class KeywordFilteringController : ApiController
    {
        /// <summary>
        /// Folder passed to every database handler's Init. The constructor builds it as the install
        /// path plus EmailSecurity\Data.
        /// </summary>
        private readonly string _dbPath;
        /// <summary>
        /// Remoting proxy, fetched once per controller instance. It reads the install type (SMTP or
        /// directory mode) and finds or resolves users.
        /// </summary>
        private readonly IRemotingHelper _remotingHelper;
        /// <summary>
        /// SMTP user database handler, created on first use by IsValidUser or
        /// ReverseResolveUserToEmail. It is set back to null when Init fails, so a later call tries
        /// again. Once initialized, it is reused for the rest of this controller's lifetime.
        /// </summary>
        private CSmtpUser_DBHandler _smtpUserHandler;

        /// <summary>
        /// Works out the data folder and the remoting proxy up front so each action can use them
        /// directly. If GetObject throws, the controller cannot be constructed.
        /// </summary>
        public KeywordFilteringController()
        {
            string productInstallPath = GetProductInstallPath();
            // For an install path of D:\App, _dbPath becomes D:\App\EmailSecurity\Data.
            _dbPath = Path.Combine(productInstallPath, "EmailSecurity", "Data");

            // Get remoting interface for user resolution
            RemotingActivator activator = new RemotingActivator();
            _remotingHelper = (IRemotingHelper)activator.GetObject(typeof(IRemotingHelper));
        }

        /// <summary>
        /// Picks the product folder in this order: the ProductInstallPath app setting, then the
        /// InstallPath registry value, then a fixed default. The first two are used only if they
        /// are non-empty and the directory exists. The default is returned without any existence
        /// check.
        /// </summary>
        private static string GetProductInstallPath()
        {
            string installPath = ConfigurationManager.AppSettings["ProductInstallPath"];
            if (!string.IsNullOrEmpty(installPath) && Directory.Exists(installPath))
            {
                return installPath;
            }

            // Registry.GetValue returns null when the key or value is missing, and the as-cast
            // gives null for a value that is not a string. Either way the code falls through to
            // the next source.
            string registryPath = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\LANDETRO\MailEssentials", "InstallPath", null) as string;
            if (!string.IsNullOrEmpty(registryPath) && Directory.Exists(registryPath))
            {
                return registryPath;
            }

            return @"C:\Program Files (x86)\LANDETRO\MailEssentials";
        }

        /// <summary>
        /// GET keyword-rules returns one page of rules, ordered by Priority and then DisplayName,
        /// together with paging metadata. Every rule is read and sorted before the page is cut, so
        /// the order holds across pages.
        /// </summary>
        [HttpGet]
        [Route("keyword-rules")]
        public IHttpActionResult GetKeywordRules(int page = 1, int pageSize = 100)
        {
            try
            {
                using (var db = new CContCheck_DBHandler())
                {
                    // A false result from Init is reported as a 500 with a fixed message instead
                    // of being thrown. The same check guards every handler opened in this
                    // controller.
                    if (!db.Init(_dbPath))
                    {
                        return InternalServerError(new Exception("Failed to initialize database"));
                    }

                    // Validate pagination parameters
                    if (pageSize < 1)
                    {
                        return BadRequest("pageSize must be at least 1");
                    }

                    // Only a pageSize below 1 is rejected. A page below 1 or past the end is
                    // clamped instead.
                    int total = db.GetNumberOfKeywordFilteringRules();
                    // Example: total 250 and pageSize 100 give ceiling(2.5) = 3 pages, and a
                    // requested page 5 clamps to 3. That page skips 200 and takes the last 50
                    // rules. With total 0, totalPages is still 1, so page 1 returns an empty list.
                    int totalPages = Math.Max(1, (int)Math.Ceiling(total / (double)pageSize));
                    page = Math.Max(1, Math.Min(page, totalPages));

                    var rules = new List<KeywordFilteringRuleDetailModel>();
                    // Database uses 1-based indexing
                    for (int i = 1; i <= total; i++)
                    {
                        // Rules are read by position from 1 to the count. The second argument is
                        // always 1 in this controller. A null entry is skipped, so the result can
                        // hold fewer rules than total reports.
                        var rule = db.GetKeywordFilteringRule(i, 1);
                        if (rule != null)
                        {
                            rules.Add(MapToModel(rule));
                        }
                    }

                    // Sort by priority first, then by displayName for rules with same priority
                    rules = rules.OrderBy(r => r.Priority).ThenBy(r => r.DisplayName).ToList();

                    // Apply pagination
                    var paginatedRules = rules
                        .Skip((page - 1) * pageSize)
                        .Take(pageSize)
                        .ToList();

                    // Serializes as rules, page, pageSize, total and totalPages. page holds the
                    // clamped value, not the one requested, and total is the stored count rather
                    // than the number of rules read.
                    return Ok(new { rules = paginatedRules, page, pageSize, total, totalPages });
                }
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// GET keyword-rules/{id} scans the rules in position order and returns the first one whose
        /// ID matches the normalized id, ignoring case. It returns 404 when none match.
        /// </summary>
        [HttpGet]
        [Route("keyword-rules/{id}")]
        public IHttpActionResult GetKeywordRule(string id)
        {
            try
            {
                // Normalize ID to ensure it has braces
                string cleanId = id.Trim('{', '}');
                // Trim removes every leading and trailing brace, then one pair is added back, so
                // abc, {abc} and {{abc}} all become {abc}. Update, delete, toggle and bulk delete
                // repeat this step so that an ID matches however the client wrapped it.
                id = string.Format("{{{0}}}", cleanId);

                using (var db = new CContCheck_DBHandler())
                {
                    if (!db.Init(_dbPath))
                        return InternalServerError(new Exception("Failed to initialize database"));

                    int total = db.GetNumberOfKeywordFilteringRules();
                    // Database uses 1-based indexing
                    for (int i = 1; i <= total; i++)
                    {
                        var rule = db.GetKeywordFilteringRule(i, 1);
                        if (rule != null && rule.ID.Equals(id, StringComparison.OrdinalIgnoreCase))
                        {
                            return Ok(MapToModel(rule));
                        }
                    }
                    return NotFound();
                }
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// POST keyword-rules checks the body, places the new rule after the current highest
        /// priority, and stores it with AddOrUpdateWholeRule. It returns the entity it built,
        /// mapped back to the model.
        /// </summary>
        [HttpPost]
        [Route("keyword-rules")]
        public IHttpActionResult CreateKeywordRule([FromBody] KeywordFilteringRuleDetailModel model)
        {
            try
            {
                if (model == null)
                    return BadRequest("Request body cannot be empty");

                if (string.IsNullOrWhiteSpace(model.DisplayName))
                    return BadRequest("DisplayName is required");

                using (var db = new CContCheck_DBHandler())
                {
                    if (!db.Init(_dbPath))
                        return InternalServerError(new Exception("Failed to initialize database"));

                    // Get all existing rules to calculate next priority
                    int maxPriority = 0;

                    // The scan only tracks the highest Priority. With priorities 1, 2 and 5 the
                    // new rule gets 6, and with no rules it gets 1. Any Priority sent by the
                    // client is replaced.
                    int total = db.GetNumberOfKeywordFilteringRules();
                    // Database uses 1-based indexing
                    for (int i = 1; i <= total; i++)
                    {
                        var rule = db.GetKeywordFilteringRule(i, 1);
                        if (rule != null)
                        {
                            if (rule.Priority > maxPriority)
                                maxPriority = rule.Priority;
                        }
                    }

                    var entity = MapToEntity(model);
                    entity.Priority = maxPriority + 1; // Always assign to last
                    // MapToEntity already puts in a GUID when Id is null. This check also covers
                    // an empty Id. The B format gives a GUID wrapped in braces, the same form the
                    // ID normalization produces.
                    if (string.IsNullOrEmpty(entity.ID))
                        entity.ID = Guid.NewGuid().ToString("B");

                    // When the store reports failure it comes back as a 400, not a 500.
                    if (!db.AddOrUpdateWholeRule(entity))
                        return BadRequest("Failed to create rule");

                    return Ok(MapToModel(entity));
                }
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// POST keyword-rules/{id} replaces a rule's settings. If Priority changes, it moves the
        /// rule within the order by shifting the rules between the old and new positions. It needs
        /// a body with a DisplayName and a Priority between 1 and the current rule count.
        /// </summary>
        [HttpPost]
        [Route("keyword-rules/{id}")]
        public IHttpActionResult UpdateKeywordRule(string id, [FromBody] KeywordFilteringRuleDetailModel model)
        {
            try
            {
                string cleanId = id.Trim('{', '}');
                id = string.Format("{{{0}}}", cleanId);

                if (model == null)
                    return BadRequest("Request body cannot be empty");

                if (string.IsNullOrWhiteSpace(model.DisplayName))
                    return BadRequest("DisplayName is required");

                using (var db = new CContCheck_DBHandler())
                {
                    if (!db.Init(_dbPath))
                        return InternalServerError(new Exception("Failed to initialize database"));

                    int totalRules = db.GetNumberOfKeywordFilteringRules();
                    // The bound is the stored rule count, and it is checked before the target rule
                    // is looked up. An unknown id sent with an out-of-range priority therefore
                    // gets a 400 rather than a 404.
                    if (model.Priority < 1 || model.Priority > totalRules)
                        return BadRequest($"Priority must be between 1 and {totalRules}");

                    // Get all rules to find the one being updated and calculate priority adjustments
                    var allRules = new List<ContentChecking>();
                    ContentChecking existingRule = null;

                    // Database uses 1-based indexing
                    for (int i = 1; i <= totalRules; i++)
                    {
                        // Every rule is kept in allRules because the priority shift below edits
                        // these loaded objects and writes them back one at a time.
                        var r = db.GetKeywordFilteringRule(i, 1);
                        if (r != null)
                        {
                            allRules.Add(r);
                            if (r.ID.Equals(id, StringComparison.OrdinalIgnoreCase))
                            {
                                existingRule = r;
                            }
                        }
                    }

                    if (existingRule == null)
                        return NotFound();

                    int oldPriority = existingRule.Priority;
                    int newPriority = model.Priority;

                    // Ensure model.Id is set for MapToEntity
                    model.Id = id;
                    // model.Id has just been overwritten with the normalized route id, so any Id
                    // in the body is ignored. MapToEntity also tags each kept user entry with this
                    // id.
                    var entity = MapToEntity(model);
                    entity.ID = id; // Ensure ID is set
                    // OldDisplayName carries the stored name into the first save. The rename
                    // branch below sets it again before the second write.
                    entity.OldDisplayName = existingRule.DisplayName;

                    // Handle priority changes if priority is different
                    if (oldPriority != newPriority)
                    {
                        var otherRules = allRules.Where(r => !r.ID.Equals(id, StringComparison.OrdinalIgnoreCase)).ToList();

                        // Example with five rules: moving a rule from 2 to 4 turns the rules at 3
                        // and 4 into 2 and 3, and moving from 4 to 2 turns the rules at 2 and 3
                        // into 3 and 4. In both cases the edited rule takes the freed slot when it
                        // is saved at the end.
                        if (newPriority > oldPriority)
                        {
                            // Moving up in priority - shift down rules between old and new
                            var rulesToShiftDown = otherRules.Where(r => r.Priority > oldPriority && r.Priority <= newPriority);
                            foreach (var rule in rulesToShiftDown)
                            {
                                rule.Priority--;
                                // Each shifted rule is saved as soon as it changes. A failure
                                // returns 400, but the shifts already made stay written and the
                                // edited rule itself is not saved.
                                if (!db.UpdateRule(rule))
                                    return BadRequest($"Failed to update priority for rule {rule.DisplayName}");
                            }
                        }
                        else
                        {
                            // Moving down in priority - shift up rules between new and old
                            var rulesToShiftUp = otherRules.Where(r => r.Priority >= newPriority && r.Priority < oldPriority);
                            foreach (var rule in rulesToShiftUp)
                            {
                                rule.Priority++;
                                if (!db.UpdateRule(rule))
                                    return BadRequest($"Failed to update priority for rule {rule.DisplayName}");
                            }
                        }
                    }

                    // Handle display name change
                    bool displayNameChanged = !existingRule.DisplayName.Equals(model.DisplayName, StringComparison.OrdinalIgnoreCase);

                    // Rename path: UpdateRule writes the rule record first, then OldDisplayName is
                    // set to the new name and AddOrUpdateWholeRule saves the whole rule again.
                    // Because the comparison ignores case, a name that differs only in letter case
                    // takes the single-save path.
                    if (displayNameChanged)
                    {
                        // Update rule record first
                        if (!db.UpdateRule(entity))
                            return BadRequest("Failed to update rule");

                        // Then save the whole rule again with OldDisplayName set to the new name
                        entity.OldDisplayName = model.DisplayName;
                        if (!db.AddOrUpdateWholeRule(entity))
                            return BadRequest("Failed to update rule keywords");
                    }
                    else
                    {
                        // Just update without display name change
                        if (!db.AddOrUpdateWholeRule(entity))
                            return BadRequest("Failed to update rule");
                    }

                    // The response maps the entity built from the request, not a fresh read. User
                    // entries that MapToEntity dropped are therefore missing from it.
                    return Ok(MapToModel(entity));
                }
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// POST keyword-rules/delete/{id} delegates to InternalDeleteKeywordRule and turns any
        /// exception that escapes into a 500.
        /// </summary>
        [HttpPost]
        [Route("keyword-rules/delete/{id}")]
        public IHttpActionResult DeleteKeywordRule(string id)
        {
            try
            {
                return InternalDeleteKeywordRule(id);
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// POST keyword-rules/{id}/toggle delegates to InternalToggleKeywordRule and turns any
        /// exception that escapes into a 500.
        /// </summary>
        [HttpPost]
        [Route("keyword-rules/{id}/toggle")]
        public IHttpActionResult ToggleKeywordRule(string id)
        {
            try
            {
                return InternalToggleKeywordRule(id);
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// POST keyword-rules/bulk-delete loads every rule once, matches the requested IDs against
        /// them, and deletes the matches with one handler. It then renumbers the remaining
        /// priorities, and the response reports per-ID success and failure.
        /// </summary>
        [HttpPost]
        [Route("keyword-rules/bulk-delete")]
        public IHttpActionResult BulkDeleteKeywordRules([FromBody] BulkDeleteRequest request)
        {
            try
            {
                // A missing or empty list is rejected. Duplicate IDs are not merged: each one
                // counts toward TotalRequested and is looked up on its own.
                if (request == null || request.RuleIds == null || !request.RuleIds.Any())
                    return BadRequest("Request body must contain a list of rule IDs");

                var result = new BulkOperationResult
                {
                    TotalRequested = request.RuleIds.Count,
                    Successful = 0,
                    Failed = 0,
                    Errors = new List<BulkOperationError>()
                };

                using (var db = new CContCheck_DBHandler())
                {
                    if (!db.Init(_dbPath))
                        return InternalServerError(new Exception("Failed to initialize database"));

                    int totalRules = db.GetNumberOfKeywordFilteringRules();
                    // With no stored rules, every requested ID is reported as failed and the
                    // response is still 200 with the result.
                    if (totalRules == 0)
                    {
                        // No rules exist - mark all as failed
                        result.Failed = request.RuleIds.Count;
                        foreach (var ruleId in request.RuleIds)
                        {
                            result.Errors.Add(new BulkOperationError
                            {
                                RuleId = ruleId,
                                RuleName = "Unknown",
                                Error = "No rules exist in the system"
                            });
                        }
                        return Ok(result);
                    }

                    // Get all rules to process
                    var allRules = new List<ContentChecking>();
                    // Database uses 1-based indexing
                    for (int i = 1; i <= totalRules; i++)
                    {
                        var r = db.GetKeywordFilteringRule(i, 1);
                        if (r != null)
                            allRules.Add(r);
                    }

                    // Find rules to delete
                    var rulesToDelete = new List<ContentChecking>();

                    // An ID that matches nothing is counted as failed with RuleName Unknown and
                    // never reaches DeleteRule. Its error keeps the ID exactly as sent, while
                    // delete errors further down use the stored ID and name.
                    foreach (string ruleId in request.RuleIds)
                    {
                        string cleanId = ruleId.Trim('{', '}');
                        string formattedId = string.Format("{{{0}}}", cleanId);

                        var rule = allRules.FirstOrDefault(r => r.ID.Equals(formattedId, StringComparison.OrdinalIgnoreCase));
                        if (rule != null)
                        {
                            rulesToDelete.Add(rule);
                        }
                        else
                        {
                            result.Failed++;
                            result.Errors.Add(new BulkOperationError
                            {
                                RuleId = ruleId,
                                RuleName = "Unknown",
                                Error = "Rule not found"
                            });
                        }
                    }

                    // Sort by priority descending to delete from highest to lowest
                    rulesToDelete = rulesToDelete.OrderByDescending(r => r.Priority).ToList();

                    // Delete each rule
                    foreach (var rule in rulesToDelete)
                    {
                        // Each deletion has its own try/catch, so a false result or an exception
                        // is recorded and the loop goes on to the next rule.
                        try
                        {
                            // Rules go to DeleteRule from highest priority to lowest, with no
                            // shifting after each one. Gaps are closed in a single pass after the
                            // loop.
                            if (db.DeleteRule(rule))
                            {
                                result.Successful++;
                            }
                            else
                            {
                                result.Failed++;
                                result.Errors.Add(new BulkOperationError
                                {
                                    RuleId = rule.ID,
                                    RuleName = rule.DisplayName,
                                    Error = "Failed to delete rule"
                                });
                            }
                        }
                        catch (Exception ex)
                        {
                            result.Failed++;
                            result.Errors.Add(new BulkOperationError
                            {
                                RuleId = rule.ID,
                                RuleName = rule.DisplayName,
                                Error = ex.Message
                            });
                        }
                    }

                    // Re-index priorities after bulk deletion
                    if (result.Successful > 0)
                    {
                        var remainingRules = new List<ContentChecking>();
                        // The remaining rules are read again from the store rather than taken from
                        // allRules, then renumbered 1..N in their current order. Example:
                        // remaining priorities 1, 3, 4 and 7 become 1, 2, 3 and 4, and only the
                        // three that changed are written. UpdateRule results are not checked.
                        int remainingTotal = db.GetNumberOfKeywordFilteringRules();
                        // Database uses 1-based indexing
                        for (int i = 1; i <= remainingTotal; i++)
                        {
                            var r = db.GetKeywordFilteringRule(i, 1);
                            if (r != null)
                                remainingRules.Add(r);
                        }

                        // Sort by current priority and re-index; update failures do not fail the operation
                        remainingRules = remainingRules.OrderBy(r => r.Priority).ToList();
                        for (int i = 0; i < remainingRules.Count; i++)
                        {
                            int expectedPriority = i + 1;
                            if (remainingRules[i].Priority != expectedPriority)
                            {
                                remainingRules[i].Priority = expectedPriority;
                                db.UpdateRule(remainingRules[i]);
                            }
                        }
                    }
                }

                // Every requested ID adds exactly one to either Successful or Failed, so the two
                // add up to TotalRequested unless an exception reaches the outer catch.
                return Ok(result);
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// POST keyword-rules/bulk-toggle calls InternalToggleKeywordRule once per ID. Each toggle
        /// therefore opens its own database handler and saves on its own, and an ID listed twice is
        /// flipped twice.
        /// </summary>
        [HttpPost]
        [Route("keyword-rules/bulk-toggle")]
        public IHttpActionResult BulkToggleKeywordRules([FromBody] BulkToggleRequest request)
        {
            try
            {
                if (request == null || request.RuleIds == null || !request.RuleIds.Any())
                    return BadRequest("Request body must contain a list of rule IDs");

                var result = new BulkOperationResult
                {
                    TotalRequested = request.RuleIds.Count,
                    Successful = 0,
                    Failed = 0,
                    Errors = new List<BulkOperationError>()
                };

                foreach (string ruleId in request.RuleIds)
                {
                    try
                    {
                        var toggleResult = InternalToggleKeywordRule(ruleId);
                        // Only the concrete Ok result that InternalToggleKeywordRule returns with
                        // a mapped model counts as success. NotFound, BadRequest and the 500 from
                        // a failed Init all count as failures with a generic message and RuleName
                        // Unknown.
                        if (toggleResult is System.Web.Http.Results.OkNegotiatedContentResult<KeywordFilteringRuleDetailModel>)
                        {
                            result.Successful++;
                        }
                        else
                        {
                            result.Failed++;
                            result.Errors.Add(new BulkOperationError
                            {
                                RuleId = ruleId,
                                RuleName = "Unknown",
                                Error = "Failed to toggle rule"
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        result.Failed++;
                        result.Errors.Add(new BulkOperationError
                        {
                            RuleId = ruleId,
                            RuleName = "Unknown",
                            Error = ex.Message
                        });
                    }
                }

                return Ok(result);
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// Deletes one rule and closes the priority gap it leaves. It returns NotFound, BadRequest,
        /// or Ok with a success flag. Exceptions are not caught here and reach the calling action's
        /// catch.
        /// </summary>
        private IHttpActionResult InternalDeleteKeywordRule(string id)
        {
            string cleanId = id.Trim('{', '}');
            id = string.Format("{{{0}}}", cleanId);

            using (var db = new CContCheck_DBHandler())
            {
                if (!db.Init(_dbPath))
                    return InternalServerError(new Exception("Failed to initialize database"));

                int totalRules = db.GetNumberOfKeywordFilteringRules();
                // Database uses 1-based indexing
                ContentChecking ruleToDelete = null;
                List<ContentChecking> allRules = new List<ContentChecking>();

                for (int i = 1; i <= totalRules; i++)
                {
                    var r = db.GetKeywordFilteringRule(i, 1);
                    if (r != null)
                    {
                        allRules.Add(r);
                        if (r.ID.Equals(id, StringComparison.OrdinalIgnoreCase))
                        {
                            ruleToDelete = r;
                        }
                    }
                }

                if (ruleToDelete == null)
                    return NotFound();

                // The priority is saved before deletion because the shift below is measured
                // against it. Example: deleting priority 2 out of 1..5 turns rules 3, 4 and 5 into
                // 2, 3 and 4.
                int deletedPriority = ruleToDelete.Priority;

                if (!db.DeleteRule(ruleToDelete))
                    return BadRequest("Failed to delete rule");

                // After deletion, shift up ALL rules that had priority higher than deleted rule
                // This ensures continuous sequential numbering (1, 2, 3, 4, 5, ...)

                // Find all rules that need priority adjustment
                var rulesToShift = allRules.Where(r =>
                    r.Priority > deletedPriority &&
                    !r.ID.Equals(id, StringComparison.OrdinalIgnoreCase)).ToList();

                // Shift up each rule by decrementing its priority; failures are ignored
                foreach (var rule in rulesToShift)
                {
                    // Each loaded rule is edited in place and written on its own, so a later
                    // failure does not undo the earlier shifts.
                    rule.Priority--;
                    db.UpdateRule(rule);
                }

                return Ok(new { success = true });
            }
        }

        /// <summary>
        /// Finds the first rule whose ID matches the normalized id, flips Enabled and saves the
        /// whole rule. The ID is copied before the save and written back onto the object
        /// afterwards, so the returned model shows the ID the rule had when it was loaded.
        /// </summary>
        private IHttpActionResult InternalToggleKeywordRule(string id)
        {
            string cleanId = id.Trim('{', '}');
            id = string.Format("{{{0}}}", cleanId);

            using (var db = new CContCheck_DBHandler())
            {
                if (!db.Init(_dbPath))
                    return InternalServerError(new Exception("Failed to initialize database"));

                int total = db.GetNumberOfKeywordFilteringRules();
                ContentChecking rule = null;

                // Database uses 1-based indexing
                for (int i = 1; i <= total; i++)
                {
                    var r = db.GetKeywordFilteringRule(i, 1);
                    if (r != null && r.ID.Equals(id, StringComparison.OrdinalIgnoreCase))
                    {
                        rule = r;
                        break;
                    }
                }

                if (rule == null)
                    return NotFound();

                rule.Enabled = !rule.Enabled;
                // Preserve ID before save
                string preservedId = rule.ID;

                if (!db.AddOrUpdateWholeRule(rule))
                    return BadRequest("Failed to update rule");

                // Restore ID after save
                rule.ID = preservedId;

                return Ok(MapToModel(rule));
            }
        }

        /// <summary>
        /// Converts a user entry sent by the client into the form stored on the rule. Null or empty
        /// input, SMTP installs and values without @ come back unchanged. Otherwise it lists users
        /// from FindUser with an empty query and returns the fifth field of the first entry whose
        /// third field equals the input, ignoring case. With no match, or on any exception, the
        /// input is returned as is.
        /// </summary>
        private string ResolveUserIdentifier(string userIdentifier)
        {
            if (string.IsNullOrEmpty(userIdentifier))
                return userIdentifier;

            try
            {
                var installType = _remotingHelper.GetInstallTypeEnum();
                // Any install type other than InstallType.SMTP counts as directory mode here, and
                // the other user helpers use the same test.
                bool isAD = installType != InstallType.SMTP;

                // Only resolve email addresses in AD mode
                if (!isAD)
                {
                    return userIdentifier;
                }

                // Check if it's an email address (contains @)
                if (!userIdentifier.Contains("@"))
                {
                    return userIdentifier; // Already a directory service name
                }

                // Try to find the user in the directory service
                try
                {
                    var userInfoList = _remotingHelper.FindUser("", 0);
                    if (userInfoList != null && userInfoList.Count > 0)
                    {
                        foreach (var userInfo in userInfoList)
                        {
                            // Each entry is cast to a string array and read at positions 2 and 4.
                            // A shorter array or an entry of another type throws, and the inner
                            // catch turns that into the fallback return.
                            var userArray = (string[])userInfo;
                            string directoryServiceName = userArray[2];
                            string email = userArray[4];

                            // Compare the entry's third field (case-insensitive)
                            if (string.Equals(directoryServiceName, userIdentifier, StringComparison.OrdinalIgnoreCase))
                            {
                                return email;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // Fall through to return email
                }

                // Fallback: return as-is
                return userIdentifier;
            }
            catch (Exception)
            {
                return userIdentifier;
            }
        }

        /// <summary>
        /// Copies a stored rule into the API model one field at a time. Keyword, attachment and
        /// user lists start empty and are filled only from non-null entity lists, so the model
        /// never carries a null list.
        /// </summary>
        private KeywordFilteringRuleDetailModel MapToModel(ContentChecking entity)
        {
            if (entity == null) return null;

            var model = new KeywordFilteringRuleDetailModel
            {
                Id = entity.ID,
                DisplayName = entity.DisplayName,
                Enabled = entity.Enabled,
                Priority = entity.Priority,
                Inbound = entity.Inbound,
                Outbound = entity.Outbound,
                ScanInternal = entity.ScanInternal,
                ScanFtpHttp = entity.ScanFtpHttp,
                CheckSubject = entity.CheckSubject,
                CheckBody = entity.CheckBody,
                CheckDisplayName = entity.CheckDisplayName,
                CheckPgp = entity.CheckPGP,
                WholeWordSubject = entity.WholeWordSubject,
                WholeWord = entity.WholeWord,
                AttachmentCheckingMode = entity.AttachmentCheckingMode,
                ActionType = entity.ActionType,
                Block = entity.Block,
                AutoSanitize = entity.AutoSanitize,
                NotifyUser = entity.NotifyUser,
                NotifyManager = entity.NotifyManager,
                Log = entity.Log,
                LogFile = entity.LogFile,
                MoveToFolder = entity.MoveToFolder,
                ExcludeUsers = entity.ExcludeUsers,
                SubjectKeywords = new List<KeywordModel>(),
                BodyKeywords = new List<KeywordModel>(),
                AttachmentTypes = new List<string>(),
                Users = new List<string>()
            };

            // Map subject list
            if (entity.SubjectList != null)
            {
                foreach (var subj in entity.SubjectList)
                {
                    model.SubjectKeywords.Add(new KeywordModel
                    {
                        Words = subj.Words,
                        Operand = subj.Operand,
                        Index = subj.Index
                    });
                }
            }

            // Map body list
            if (entity.BodyList != null)
            {
                foreach (var body in entity.BodyList)
                {
                    model.BodyKeywords.Add(new KeywordModel
                    {
                        Words = body.Words,
                        Operand = body.Operand,
                        Index = body.Index
                    });
                }
            }

            // Map attachment list
            if (entity.AttachmentList != null)
            {
                foreach (var att in entity.AttachmentList)
                {
                    model.AttachmentTypes.Add(att.Extension);
                }
            }

            // Map users - reverse resolve directory service names to email addresses in AD mode
            if (entity.Users != null)
            {
                // The install type is read once per mapping here, and ReverseResolveUserToEmail
                // reads it again for each user. An exception from this call is not caught in
                // MapToModel and ends up as the action's 500.
                var installType = _remotingHelper.GetInstallTypeEnum();
                bool isAD = installType != InstallType.SMTP;

                foreach (var user in entity.Users)
                {
                    if (isAD)
                    {
                        // Try to reverse resolve to email address
                        string email = ReverseResolveUserToEmail(user.UserID);
                        // A blank or null reverse resolution falls back to the stored UserID, so
                        // every stored user appears in the model in some form.
                        if (!string.IsNullOrWhiteSpace(email))
                        {
                            model.Users.Add(email);
                        }
                        else
                        {
                            // Fallback: return directory service name if we can't reverse resolve
                            model.Users.Add(user.UserID);
                        }
                    }
                    else
                    {
                        // SMTP mode: return as-is (already email address)
                        model.Users.Add(user.UserID);
                    }
                }
            }

            return model;
        }

        /// <summary>
        /// Builds a storable rule from the API model and creates a braced GUID when Id is null.
        /// Lists start empty and are filled from the model's non-null lists. Each non-blank user is
        /// run through ResolveUserIdentifier and kept only if IsValidUser accepts it. Each kept
        /// entry gets rule type contentchecking and this entity's ID.
        /// </summary>
        private ContentChecking MapToEntity(KeywordFilteringRuleDetailModel model)
        {
            if (model == null) return null;

            var entity = new ContentChecking
            {
                ID = model.Id ?? Guid.NewGuid().ToString("B"),
                DisplayName = model.DisplayName,
                Enabled = model.Enabled,
                Priority = model.Priority,
                Inbound = model.Inbound,
                Outbound = model.Outbound,
                ScanInternal = model.ScanInternal,
                ScanFtpHttp = model.ScanFtpHttp,
                CheckSubject = model.CheckSubject,
                CheckBody = model.CheckBody,
                CheckDisplayName = model.CheckDisplayName,
                CheckPGP = model.CheckPgp,
                WholeWordSubject = model.WholeWordSubject,
                WholeWord = model.WholeWord,
                AttachmentCheckingMode = model.AttachmentCheckingMode,
                ActionType = model.ActionType,
                Block = model.Block,
                AutoSanitize = model.AutoSanitize,
                NotifyUser = model.NotifyUser,
                NotifyManager = model.NotifyManager,
                Log = model.Log,
                LogFile = model.LogFile,
                MoveToFolder = model.MoveToFolder,
                ExcludeUsers = model.ExcludeUsers,
                SubjectList = new List<CCSubject>(),
                BodyList = new List<CCBody>(),
                AttachmentList = new List<CCAttachment>(),
                Users = new List<RuleUsers>()
            };

            // Map keyword lists
            if (model.SubjectKeywords != null)
            {
                foreach (var kw in model.SubjectKeywords)
                {
                    entity.SubjectList.Add(new CCSubject
                    {
                        Words = kw.Words,
                        Operand = kw.Operand,
                        Index = kw.Index
                    });
                }
            }

            if (model.BodyKeywords != null)
            {
                foreach (var kw in model.BodyKeywords)
                {
                    entity.BodyList.Add(new CCBody
                    {
                        Words = kw.Words,
                        Operand = kw.Operand,
                        Index = kw.Index
                    });
                }
            }

            if (model.AttachmentTypes != null)
            {
                foreach (var ext in model.AttachmentTypes)
                {
                    entity.AttachmentList.Add(new CCAttachment
                    {
                        Extension = ext
                    });
                }
            }

            if (model.Users != null)
            {
                foreach (var userId in model.Users)
                {
                    if (string.IsNullOrWhiteSpace(userId))
                        continue;

                    // Resolve email to directory service name in AD mode
                    string resolvedUserId = ResolveUserIdentifier(userId);

                    // Only add user if it's valid (exists in database/directory service)
                    if (IsValidUser(resolvedUserId, userId))
                    {
                        entity.Users.Add(new RuleUsers
                        {
                            UserID = resolvedUserId,
                            RuleType = "contentchecking",
                            RuleID = entity.ID
                        });
                    }
                    // Skip invalid users - they'll be saved without the excluded user
                }
            }

            return entity;
        }

        /// <summary>
        /// Checks whether a resolved user exists. In directory mode that means ResolveUser returns
        /// non-blank text. In SMTP mode it means GetUserID finds the user in the SMTP user
        /// database, opened lazily into _smtpUserHandler. UserNotFoundException gives false, and
        /// any other exception propagates to the caller.
        /// </summary>
        private bool IsValidUser(string resolvedUserId, string originalUserId)
        {
            if (string.IsNullOrWhiteSpace(resolvedUserId))
                return false;

            try
            {
                var installType = _remotingHelper.GetInstallTypeEnum();
                bool isAD = installType != InstallType.SMTP;

                if (isAD)
                {
                    // In AD mode, verify the user exists in the directory service using ResolveUser
                    try
                    {
                        string result = _remotingHelper.ResolveUser(resolvedUserId);
                        // If resolution returns a non-empty result, the user exists
                        bool isValid = !string.IsNullOrWhiteSpace(result);
                        return isValid;
                    }
                    catch (UserNotFoundException)
                    {
                        // ResolveUser throws this when the user doesn't exist - skip
                        return false;
                    }
                }
                else
                {
                    // In SMTP mode, verify the user exists in the SMTP user database
                    if (_smtpUserHandler == null)
                    {
                        _smtpUserHandler = new CSmtpUser_DBHandler();
                        // When Init fails, the handler is dropped so the next call tries again,
                        // and the user is treated as invalid. That user is then left out of the
                        // saved rule.
                        if (!_smtpUserHandler.Init(_dbPath))
                        {
                            _smtpUserHandler = null;
                            return false; // Cannot validate without database access
                        }
                    }

                    // Check if user exists in the SMTP user database
                    string dbUserId = _smtpUserHandler.GetUserID(resolvedUserId);
                    bool exists = !string.IsNullOrWhiteSpace(dbUserId);

                    return exists;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Turns a stored UserID into an email address for display, returning null when nothing is
        /// found or any step throws. In directory mode it resolves the ID to a display string, then
        /// looks for an address in parentheses inside it, then searches FindUser with that string.
        /// In SMTP mode it asks the SMTP user database through GetUserEmail, opening the handler
        /// first if needed.
        /// </summary>
        private string ReverseResolveUserToEmail(string userID)
        {
            if (string.IsNullOrWhiteSpace(userID))
                return null;

            try
            {
                var installType = _remotingHelper.GetInstallTypeEnum();
                bool isAD = installType != InstallType.SMTP;

                if (isAD)
                {
                    try
                    {
                        string displayName = _remotingHelper.ResolveUser(userID);
                        if (!string.IsNullOrWhiteSpace(displayName))
                        {
                            // Try to extract email from display name format: "Display Name (user@domain.com)"
                            string email = ExtractEmailFromDisplayName(displayName);
                            if (!string.IsNullOrWhiteSpace(email))
                            {
                                return email;
                            }

                            // Try FindUser with display name
                            email = FindEmailByDisplayName(displayName);
                            if (!string.IsNullOrWhiteSpace(email))
                            {
                                return email;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // Fall through
                    }
                }
                else
                {
                    // SMTP mode: use database handler
                    try
                    {
                        if (_smtpUserHandler == null)
                        {
                            _smtpUserHandler = new CSmtpUser_DBHandler();
                            if (!_smtpUserHandler.Init(_dbPath))
                            {
                                _smtpUserHandler = null;
                                return null;
                            }
                        }

                        string email = _smtpUserHandler.GetUserEmail(userID);
                        if (!string.IsNullOrWhiteSpace(email))
                        {
                            return email;
                        }
                    }
                    catch (Exception)
                    {
                        // Fall through
                    }
                }
            }
            catch (Exception)
            {
                // Return null on any error
            }

            return null;
        }

        /// <summary>
        /// Scans the parenthesized groups from left to right and returns the first trimmed group
        /// that contains an @ and a dot and no space. If no group qualifies, or a ( has no later ),
        /// it returns null.
        /// </summary>
        private string ExtractEmailFromDisplayName(string displayName)
        {
            if (string.IsNullOrWhiteSpace(displayName))
                return null;

            try
            {
                // Try to find email pattern in parentheses: "Display Name (email@domain.com)"
                int startIndex = 0;
                while (true)
                {
                    int openParen = displayName.IndexOf('(', startIndex);
                    if (openParen == -1)
                        break;

                    int closeParen = displayName.IndexOf(')', openParen);
                    if (closeParen == -1)
                        break;

                    // Example: in X (a) (b) the first group opens at index 2 and closes at 4, so
                    // Substring(3, 1) gives a. The scan then resumes at index 5 and reads b from
                    // the next group. A nested group ends at the first ) after the (.
                    string candidate = displayName.Substring(openParen + 1, closeParen - openParen - 1).Trim();

                    // Check if it looks like an email (contains @ and .)
                    if (candidate.Contains("@") && candidate.Contains(".") && !candidate.Contains(" "))
                    {
                        return candidate;
                    }

                    startIndex = closeParen + 1;
                }
            }
            catch (Exception)
            {
                // Return null on error
            }

            return null;
        }

        /// <summary>
        /// Searches users by the display string and looks only at the first result. It returns that
        /// entry's first field that is non-blank and contains both an @ and a dot. It returns null
        /// when the list is empty, no field qualifies, or the call or cast throws.
        /// </summary>
        private string FindEmailByDisplayName(string displayName)
        {
            if (string.IsNullOrWhiteSpace(displayName))
                return null;

            try
            {
                // Use FindUser to find by display name
                var userInfoList = _remotingHelper.FindUser(displayName, 0);

                if (userInfoList != null && userInfoList.Count > 0)
                {
                    var userInfo = (string[])userInfoList[0];
                    // Return the first field that looks like an email address
                    for (int i = 0; i < userInfo.Length; i++)
                    {
                        string email = userInfo[i];
                        if (!string.IsNullOrWhiteSpace(email) &&
                            email.Contains("@") &&
                            email.Contains("."))
                        {
                            return email;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Return null on error
            }

            return null;
        }
    }
}
