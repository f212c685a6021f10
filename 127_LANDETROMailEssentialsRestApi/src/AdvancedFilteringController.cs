using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;
using LANDETRO.MailEssentials.RestApi.Models;
using MEC.Configuration.Base;
using MEC.ConfigurationServices;
using Microsoft.Win32;
using System.Configuration;
using System.IO;
using MailEssentials.ControlLists.ContentFiltering.AdvancedFiltering;

namespace LANDETRO.MailEssentials.RestApi
{
    /// <summary>
    /// API controller for managing Advanced Filtering rules
    /// Advanced Filtering provides granular email content analysis with regex pattern matching
    /// and attachment inspection
    /// </summary>
    [System.Web.Http.RoutePrefix("api/appmanager/content-filtering")]
    public class AdvancedFilteringController : ApiController
    {
        /// <summary>
        /// Data folder handed to every CAdvFltr_DBHandler and CSmtpUser_DBHandler Init call. It is
        /// fixed once in the constructor and never changes afterwards.
        /// </summary>
        private readonly string _dbPath;
        /// <summary>
        /// Remoted helper obtained in the constructor. All install-type checks and user lookups in
        /// the user-mapping helpers go through it.
        /// </summary>
        private readonly IRemotingHelper _remotingHelper;

        /// <summary>
        /// Constructor - Initialize database path
        /// </summary>
        public AdvancedFilteringController()
        {
            // The constructor resolves the install path first, because the data path is derived
            // from it.
            string installPath = GetProductInstallPath();
            // Path.Combine with the trailing segments EmailSecurity and Data, so for example an
            // install folder X gives X\EmailSecurity\Data.
            _dbPath = Path.Combine(installPath, "EmailSecurity", "Data");

            // Initialize remoting helper
            var remotingActivator = new MEC.RemotingActivator();
            // The remoting activator returns an object that is cast to IRemotingHelper. A failure
            // here throws from the constructor, so no action on this controller can run.
            _remotingHelper = (IRemotingHelper)remotingActivator.GetObject(typeof(IRemotingHelper));
        }

        /// <summary>
        /// Gets the MailEssentials installation path from registry or configuration
        /// </summary>
        private static string GetProductInstallPath()
        {
            // Lookup order is the app setting, then the registry, then a fixed default. Each
            // earlier source is used only when it is non-empty and the directory actually exists.
            string configPath = ConfigurationManager.AppSettings["ProductInstallPath"];
            if (!string.IsNullOrEmpty(configPath) && Directory.Exists(configPath))
                return configPath;

            // Registry.GetValue returns null when the key or value is missing, and the `as string`
            // cast also yields null for a non-string value. Either case falls through to the next
            // check.
            string registryPath = Registry.GetValue(
                @"HKEY_LOCAL_MACHINE\SOFTWARE\LANDETRO\MailEssentials",
                "InstallPath",
                null) as string;

            if (!string.IsNullOrEmpty(registryPath) && Directory.Exists(registryPath))
                return registryPath;

            // Last resort: a hard-coded folder that is returned without checking whether it
            // exists, so Init calls can still fail later.
            return @"C:\Program Files (x86)\LANDETRO\MailEssentials";
        }

        // ==================== BULK OPERATIONS ====================

        /// <summary>
        /// Bulk enable or disable multiple Advanced Filtering rules in a single operation
        /// POST /api/appmanager/content-filtering/advanced-rules/bulk-toggle
        /// </summary>
        [HttpPost]
        [Route("advanced-rules/bulk-toggle")]
        public IHttpActionResult BulkToggleAdvancedRules([FromBody] BulkToggleRequest request)
        {
            // The outer try only covers failures outside the per-rule loop. Errors for individual
            // rules are caught inside the loop and recorded, so they do not end the whole request.
            try
            {
                // An empty list is rejected the same way as a missing body or a missing list.
                if (request == null || request.RuleIds == null || !request.RuleIds.Any())
                {
                    return BadRequest("Request body must contain a list of rule IDs");
                }

                // TotalRequested counts duplicates. An ID listed twice is toggled twice, which
                // flips it back to its starting state, and it counts as two successes.
                var result = new BulkOperationResult
                {
                    TotalRequested = request.RuleIds.Count,
                    Successful = 0,
                    Failed = 0,
                    Errors = new List<BulkOperationError>()
                };

                foreach (var ruleId in request.RuleIds)
                {
                    try
                    {
                        // Reuses the single-toggle logic. Its result object is inspected here
                        // instead of being returned to the caller.
                        var toggleResult = InternalToggleAdvancedRule(ruleId);
                        // Only a typed Ok carrying the rule model counts as success. NotFound,
                        // BadRequest and InternalServerError results from the helper all go to the
                        // failure branch.
                        if (toggleResult is System.Web.Http.Results.OkNegotiatedContentResult<AdvancedFilteringRuleDetailModel>)
                        {
                            result.Successful++;
                        }
                        else
                        {
                            result.Failed++;
                            // RuleName is always "Unknown" because the helper's result is not
                            // unpacked to read the rule's name.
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
                        // The exception message is recorded, and the loop goes on to the next ID.
                        result.Errors.Add(new BulkOperationError
                        {
                            RuleId = ruleId,
                            RuleName = "Unknown",
                            Error = ex.Message
                        });
                    }
                }

                // The result is 200 OK even when some or all rules failed. Callers must read
                // Successful, Failed and Errors to learn the outcome.
                return Ok(result);
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }
        }

        // ==================== LIST ALL RULES ====================

        /// <summary>
        /// Get all Advanced Filtering rules with pagination
        /// GET /api/appmanager/content-filtering/advanced-rules?page=1&amp;pageSize=100
        /// </summary>
        [HttpGet]
        [Route("advanced-rules")]
        public IHttpActionResult GetAdvancedRules(int page = 1, int pageSize = 100)
        {
            try
            {
                // The handler is disposed by the using block on every path, including the early
                // returns.
                using (var dbHandler = new CAdvFltr_DBHandler())
                {
                    // Init must succeed before any other handler call. A false result becomes a
                    // 500 response with a generic message.
                    if (!dbHandler.Init(_dbPath))
                    {
                        return InternalServerError(new Exception("Failed to initialize database"));
                    }

                    // Validate pagination parameters
                    if (pageSize < 1)
                    {
                        // This check runs after Init, so a bad pageSize still opens the database
                        // first. A page value below 1 is not rejected; it is clamped further down.
                        return BadRequest("pageSize must be at least 1");
                    }

                    // Load ALL rules by iterating through every priority level
                    var allRules = new List<AdvancedFilteringRuleDetailModel>();
                    // The count sets the upper bound of the position loop. Positions that return
                    // null are skipped, so allRules can end up with fewer entries than totalCount.
                    int totalCount = dbHandler.GetNumberOfAdvancedFilteringRules();

                    for (int priority = 1; priority <= totalCount; priority++)
                    {
                        // Each position from 1 to totalCount is queried with a second argument of
                        // 1. Only rules reachable this way appear in the listing.
                        var dbRule = dbHandler.GetAdvancedFilteringRule(priority, 1);
                        if (dbRule != null)
                        {
                            allRules.Add(MapToModel(dbRule));
                        }
                    }

                    // Sort by priority, then alphabetically by name
                    allRules = allRules.OrderBy(r => r.Priority).ThenBy(r => r.DisplayName).ToList();

                    // Calculate pagination and return page
                    int totalPages = Math.Max(1, (int)Math.Ceiling(totalCount / (double)pageSize));
                    // Example: with totalCount 250 and pageSize 100, totalPages is ceil(2.5) = 3.
                    // A requested page 7 is clamped to 3, and page 0 or a negative page becomes 1.
                    // With zero rules, totalPages is still 1, so page 1 returns an empty Items
                    // list.
                    page = Math.Max(1, Math.Min(page, totalPages));
                    // Page 3 with pageSize 100 skips 200 entries, and Take then returns whatever
                    // is left, at most 100.
                    int skip = (page - 1) * pageSize;
                    var pageRules = allRules.Skip(skip).Take(pageSize).ToList();

                    // TotalItems reports the stored rule count, not the number of rules actually
                    // loaded into allRules.
                    return Ok(new
                    {
                        Items = pageRules,
                        Page = page,
                        PageSize = pageSize,
                        TotalItems = totalCount,
                        TotalPages = totalPages
                    });
                }
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }
        }

        // ==================== GET SINGLE RULE ====================

        /// <summary>
        /// Get a specific Advanced Filtering rule by ID
        /// GET /api/appmanager/content-filtering/advanced-rules/{id}
        /// </summary>
        [HttpGet]
        [Route("advanced-rules/{id}")]
        public IHttpActionResult GetAdvancedRule(string id)
        {
            try
            {
                // Normalize the ID - remove any braces the client might have sent
                string cleanId = id.Trim('{', '}');
                // Trimming and then re-wrapping gives the braced form whether or not the client
                // sent braces: "abc", "{abc}" and "{{abc}}" all become "{abc}". A null id throws
                // here and is turned into a 500 by the catch.
                id = string.Format("{{{0}}}", cleanId);

                using (var dbHandler = new CAdvFltr_DBHandler())
                {
                    if (!dbHandler.Init(_dbPath))
                    {
                        return InternalServerError(new Exception("Failed to initialize database"));
                    }

                    // Iterate through all rules to find the one with matching ID
                    int totalCount = dbHandler.GetNumberOfAdvancedFilteringRules();
                    // This is a linear scan: each position is loaded until a match is found, so
                    // the cost grows with the number of rules.
                    for (int i = 1; i <= totalCount; i++)
                    {
                        var dbRule = dbHandler.GetAdvancedFilteringRule(i, 1);
                        // The ID comparison ignores case, so upper- and lower-case hex digits in
                        // the GUID match each other.
                        if (dbRule != null && dbRule.ID.Equals(id, StringComparison.OrdinalIgnoreCase))
                        {
                            return Ok(MapToModel(dbRule));
                        }
                    }

                    // NotFound is returned when no position from 1 to the count holds a rule with
                    // this ID, and also when the count is zero.
                    return NotFound();
                }
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }
        }

        // ==================== CREATE NEW RULE ====================

        /// <summary>
        /// Create a new Advanced Filtering rule
        /// POST /api/appmanager/content-filtering/advanced-rules
        /// </summary>
        [HttpPost]
        [Route("advanced-rules")]
        public IHttpActionResult CreateAdvancedRule([FromBody] AdvancedFilteringRuleDetailModel model)
        {
            try
            {
                // Validate input
                if (model == null)
                {
                    // All input checks run before the database is opened, so invalid requests
                    // never touch storage.
                    return BadRequest("Request body cannot be empty");
                }

                if (string.IsNullOrWhiteSpace(model.DisplayName))
                {
                    return BadRequest("DisplayName is required");
                }

                if (string.IsNullOrWhiteSpace(model.SearchString))
                {
                    return BadRequest("SearchString is required");
                }

                // At least one content location must be checked
                if (!model.CheckHeaders && !model.CheckSubject && !model.CheckBody && 
                    !model.CheckAttachmentName && !model.CheckAttachmentContent)
                {
                    // The five content-location flags are combined with OR. The rule is rejected
                    // only when every one of them is false.
                    return BadRequest("At least one content location must be selected");
                }

                // At least one pattern matching option must be selected
                if (!model.StartsWith && !model.EndsWith && !model.Contains && 
                    !model.MatchesExactly && !model.MatchesRegex)
                {
                    // Same all-false test as above, applied to the five pattern-matching modes.
                    return BadRequest("At least one pattern matching option must be selected");
                }

                // Validate regex pattern if MatchesRegex is true
                if (model.MatchesRegex)
                {
                    // The regex is compiled only when MatchesRegex is set. Plain-text modes accept
                    // any non-blank SearchString.
                    var validationResult = ValidateRegexPattern(model.SearchString);
                    if (!validationResult.IsValid)
                    {
                        return BadRequest($"Invalid regex pattern: {validationResult.ErrorMessage}");
                    }
                }

                using (var dbHandler = new CAdvFltr_DBHandler())
                {
                    if (!dbHandler.Init(_dbPath))
                    {
                        return InternalServerError(new Exception("Failed to initialize database"));
                    }

                    // Get max priority to set new rule at the end
                    int maxPriority = 0;
                    // Any Priority sent by the client is ignored. The new rule is placed one past
                    // the highest priority found among the loaded rules.
                    int totalCount = dbHandler.GetNumberOfAdvancedFilteringRules();
                    for (int i = 1; i <= totalCount; i++)
                    {
                        var existingRule = dbHandler.GetAdvancedFilteringRule(i, 1);
                        if (existingRule != null && existingRule.Priority > maxPriority)
                        {
                            // With existing priorities 1, 2 and 5, maxPriority ends at 5, so the
                            // new rule gets 6. With no rules it stays 0, so the new rule gets 1.
                            maxPriority = existingRule.Priority;
                        }
                    }

                    // MapToEntity already fills a null Id with a new braced GUID. It also resolves
                    // and checks the rule's users through the remoted helper.
                    var dbRule = MapToEntity(model);
                    // This overwrites the priority that MapToEntity copied from the model.
                    dbRule.Priority = maxPriority + 1;

                    // Ensure ID is set - generate GUID in {GUID} format
                    if (string.IsNullOrEmpty(dbRule.ID))
                    {
                        // Reached only when the client sent an empty-string Id. MapToEntity kept
                        // "" as the ID because the ?? operator replaces only null. Format "B" is
                        // the 32-digit hyphenated GUID inside braces.
                        dbRule.ID = Guid.NewGuid().ToString("B");
                    }

                    // A false result is reported as a 400, on the assumption given in the message
                    // that the name is a duplicate.
                    if (!dbHandler.AddOrUpdateWholeRule(dbRule))
                    {
                        return BadRequest("Failed to create rule. Rule name may already exist.");
                    }

                    // The model is rebuilt from the entity, so the response shows the assigned
                    // priority and ID, with users mapped back for display.
                    return Ok(MapToModel(dbRule));
                }
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }
        }

        // ==================== UPDATE RULE ====================

        /// <summary>
        /// Update an existing Advanced Filtering rule
        /// POST /api/appmanager/content-filtering/advanced-rules/{id}
        /// </summary>
        [HttpPost]
        [Route("advanced-rules/{id}")]
        public IHttpActionResult UpdateAdvancedRule(string id, [FromBody] AdvancedFilteringRuleDetailModel model)
        {
            try
            {
                // Normalize the ID - remove any braces the client might have sent
                string cleanId = id.Trim('{', '}');
                // Same brace normalisation as GetAdvancedRule, so the stored ID comparisons below
                // match braced stored IDs.
                id = string.Format("{{{0}}}", cleanId);

                // Validate input
                if (model == null)
                {
                    return BadRequest("Request body cannot be empty");
                }

                if (string.IsNullOrWhiteSpace(model.DisplayName))
                {
                    return BadRequest("DisplayName is required");
                }

                if (string.IsNullOrWhiteSpace(model.SearchString))
                {
                    return BadRequest("SearchString is required");
                }

                // Unlike create, the priority check needs the current rule count. For that reason
                // the remaining checks run after the database is opened.
                using (var dbHandler = new CAdvFltr_DBHandler())
                {
                    if (!dbHandler.Init(_dbPath))
                    {
                        return InternalServerError(new Exception("Failed to initialize database"));
                    }

                    // Get total number of rules for validation
                    int totalCount = dbHandler.GetNumberOfAdvancedFilteringRules();

                    // Validate priority is within valid range
                    if (model.Priority < 1 || model.Priority > totalCount)
                    {
                        // Example: with 4 rules, only priorities 1 to 4 are accepted. With zero
                        // rules no priority can pass, so every update returns 400 before NotFound
                        // could be reached.
                        return BadRequest($"Priority must be between 1 and {totalCount}");
                    }

                    // At least one content location must be checked
                    if (!model.CheckHeaders && !model.CheckSubject && !model.CheckBody && 
                        !model.CheckAttachmentName && !model.CheckAttachmentContent)
                    {
                        return BadRequest("At least one content location must be selected");
                    }

                    // At least one pattern matching option must be selected
                    if (!model.StartsWith && !model.EndsWith && !model.Contains && 
                        !model.MatchesExactly && !model.MatchesRegex)
                    {
                        return BadRequest("At least one pattern matching option must be selected");
                    }

                    // Validate regex pattern if MatchesRegex is true
                    if (model.MatchesRegex)
                    {
                        var validationResult = ValidateRegexPattern(model.SearchString);
                        if (!validationResult.IsValid)
                        {
                            return BadRequest($"Invalid regex pattern: {validationResult.ErrorMessage}");
                        }
                    }

                    // Load ALL rules by iterating through every priority level (1 to totalCount)
                    List<MEC.Configuration.Base.ContentFilteringRules.AdvancedFiltering> allRules = 
                        new List<MEC.Configuration.Base.ContentFilteringRules.AdvancedFiltering>();
                    // Filled during the single pass that also collects every rule, so the target
                    // rule and its neighbours come from the same read.
                    MEC.Configuration.Base.ContentFilteringRules.AdvancedFiltering existingRule = null;

                    // Positions 1 through totalCount are read, and rules that are not found are
                    // skipped, as in the list endpoint.
                    for (int p = 1; p <= totalCount; p++)
                    {
                        var rule = dbHandler.GetAdvancedFilteringRule(p, 1);
                        if (rule != null)
                        {
                            allRules.Add(rule);
                            if (rule.ID.Equals(id, StringComparison.OrdinalIgnoreCase))
                            {
                                existingRule = rule;
                            }
                        }
                    }

                    // The ID is looked up only after all validation has passed, so an unknown ID
                    // with an invalid body returns 400, not 404.
                    if (existingRule == null)
                    {
                        return NotFound();
                    }

                    int oldPriority = existingRule.Priority;
                    int newPriority = model.Priority;

                    // OldDisplayName carries the stored name into the entity. This keeps the
                    // previous name available alongside the new one when the update is written.
                    model.OldDisplayName = existingRule.DisplayName;
                    // Setting model.Id before mapping makes MapToEntity stamp this ID on every
                    // RuleUsers entry, instead of a freshly generated GUID.
                    model.Id = id;
                    var dbRule = MapToEntity(model);
                    // Set again after mapping so the entity's ID is this normalised ID whatever
                    // the mapping produced.
                    dbRule.ID = id;

                    // === PRIORITY REPRIORITIZATION ===
                    if (oldPriority != newPriority)
                    {
                        // The target rule is excluded, so only its neighbours are shifted. Its own
                        // new priority comes from the model.
                        var otherRules = allRules.Where(r => !r.ID.Equals(id, StringComparison.OrdinalIgnoreCase)).ToList();

                        if (newPriority > oldPriority)
                        {
                            // Moving down: rules between old+1 and new shift UP (decrement)
                            foreach (var rule in otherRules.Where(r => r.Priority > oldPriority && r.Priority <= newPriority))
                            {
                                // Example, moving from 2 to 4: the rules at 3 and 4 become 2 and
                                // 3, which leaves 4 free for the target.
                                rule.Priority--;
                                // Each neighbour is written immediately. If one write fails, the
                                // request returns 400, and neighbours already written keep their
                                // shifted priorities.
                                if (!dbHandler.UpdateRule(rule))
                                {
                                    return BadRequest($"Failed to update priority for rule {rule.DisplayName}");
                                }
                            }
                        }
                        else
                        {
                            // Moving up: rules between new and old-1 shift DOWN (increment)
                            foreach (var rule in otherRules.Where(r => r.Priority >= newPriority && r.Priority < oldPriority))
                            {
                                // Example, moving from 4 to 2: the rules at 2 and 3 become 3 and
                                // 4, which leaves 2 free for the target.
                                rule.Priority++;
                                if (!dbHandler.UpdateRule(rule))
                                {
                                    return BadRequest($"Failed to update priority for rule {rule.DisplayName}");
                                }
                            }
                        }
                    }

                    // Update the target rule last
                    if (!dbHandler.UpdateRule(dbRule))
                    {
                        // The target is written last, after every neighbour shift has succeeded.
                        return BadRequest("Failed to update rule");
                    }

                    // The response is rebuilt from the written entity, with users mapped back for
                    // display.
                    return Ok(MapToModel(dbRule));
                }
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }
        }

        // ==================== DELETE RULE ====================

        /// <summary>
        /// Delete an Advanced Filtering rule
        /// POST /api/appmanager/content-filtering/advanced-rules/delete/{id}
        /// </summary>
        [HttpPost]
        [Route("advanced-rules/delete/{id}")]
        public IHttpActionResult DeleteAdvancedRule(string id)
        {
            try
            {
                // Any exception from the remoting calls becomes a 500. NotFound and Ok come
                // straight from the helper.
                return InternalDeleteAdvancedRule(id);
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }
        }

        // ==================== TOGGLE RULE (ENABLE/DISABLE) ====================

        /// <summary>
        /// Toggle (enable/disable) an Advanced Filtering rule
        /// POST /api/appmanager/content-filtering/advanced-rules/{id}/toggle
        /// </summary>
        [HttpPost]
        [Route("advanced-rules/{id}/toggle")]
        public IHttpActionResult ToggleAdvancedRule(string id)
        {
            try
            {
                // The helper opens its own database handler, so this wrapper only turns exceptions
                // into a 500.
                return InternalToggleAdvancedRule(id);
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }
        }

        // ==================== BULK DELETE ====================

        /// <summary>
        /// Bulk delete multiple Advanced Filtering rules in a single operation
        /// POST /api/appmanager/content-filtering/advanced-rules/bulk-delete
        /// </summary>
        [HttpPost]
        [Route("advanced-rules/bulk-delete")]
        public IHttpActionResult BulkDeleteAdvancedRules([FromBody] BulkDeleteRequest request)
        {
            try
            {
                // Same body validation as bulk toggle.
                if (request == null || request.RuleIds == null || !request.RuleIds.Any())
                {
                    return BadRequest("Request body must contain a list of rule IDs");
                }

                var result = new BulkOperationResult
                {
                    TotalRequested = request.RuleIds.Count,
                    Successful = 0,
                    Failed = 0,
                    Errors = new List<BulkOperationError>()
                };

                // IDs are processed in request order. A repeated ID is processed again and goes
                // through the same existence check as any other ID.
                foreach (var ruleId in request.RuleIds)
                {
                    try
                    {
                        var deleteResult = InternalDeleteAdvancedRule(ruleId);
                        // Ok(new { Success = true }) produces a content type for an anonymous
                        // type, not object, so that result moves on to the name checks below.
                        if (deleteResult is System.Web.Http.Results.OkNegotiatedContentResult<object>)
                        {
                            result.Successful++;
                        }
                        else if (deleteResult.GetType().Name.Contains("BadRequest") || 
                                 deleteResult.GetType().Name.Contains("NotFound") ||
                                 deleteResult.GetType().Name.Contains("InternalServerError"))
                        {
                            // A result whose type name contains BadRequest, NotFound or
                            // InternalServerError counts as a failure, with a generic error text.
                            result.Failed++;
                            result.Errors.Add(new BulkOperationError
                            {
                                RuleId = ruleId,
                                RuleName = "Unknown",
                                Error = "Failed to delete rule"
                            });
                        }
                        else
                        {
                            // Any other result, including the helper's Ok, is counted as a
                            // success.
                            result.Successful++;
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

                // As with bulk toggle, 200 OK is returned whatever the individual outcomes were.
                return Ok(result);
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }
        }

        // ==================== INTERNAL METHODS ====================

        /// <summary>
        /// Internal method to delete a single Advanced Filtering rule
        /// </summary>
        private IHttpActionResult InternalDeleteAdvancedRule(string id)
        {
            var remotingActivator = new MEC.RemotingActivator();
            // Deletion does not use the CAdvFltr_DBHandler. It uses the remoted
            // ConfigurationService, which addresses rules by path.
            var configService = (MEC.ConfigurationServices.ConfigurationService)(remotingActivator.GetObject(typeof(MEC.ConfigurationServices.ConfigurationService)));

            // A null id throws here. In the bulk loop that exception is recorded as a per-rule
            // error.
            string cleanId = id.Trim('{', '}');
            string rulePath = "Rule://AdvancedFiltering/{" + cleanId + "}";

            var rule = configService.Read(rulePath);
            if (rule == null)
            {
                return NotFound();
            }

            // The display name falls back to "Unknown" when the value is missing.
            string ruleName = rule.GetValue("DISPLAYNAME")?.ToString() ?? "Unknown";
            // The priority is captured before deletion, because it decides which remaining rules
            // move up. Convert.ToInt32 treats a null value as 0.
            int deletedPriority = Convert.ToInt32(rule.GetValue("PRIORITY"));

            // The rule read for inspection is closed before the path is deleted.
            rule.Close();

            // Truncate rulePath to 63 characters if too long
            string truncatedRulePath = rulePath;
            int ruleIdx = truncatedRulePath.IndexOf("Rule://");
            if (ruleIdx >= 0 && truncatedRulePath.Length - ruleIdx >= 63)
            {
                truncatedRulePath = truncatedRulePath.Substring(ruleIdx, 63);
            }
            else if (ruleIdx >= 0)
            {
                truncatedRulePath = truncatedRulePath.Substring(ruleIdx);
            }
            configService.Delete(truncatedRulePath);

            // A failure to trigger the update-sequence refresh is ignored, so the delete still
            // reports success.
            try { configService.TriggerUSNUpdate(); } catch { }

            // Example: deleting priority 3 of 5 moves 4 and 5 to 3 and 4. A captured priority of 0
            // or less skips the renumbering entirely.
            if (deletedPriority > 0)
            {
                // Every advanced-filtering rule is enumerated, not only those after the deleted
                // position.
                var enumRules = configService.EnumRules("", "AdvancedFiltering");
                int reprioritizedCount = 0;
                while (enumRules.MoveNext())
                {
                    var enumRule = enumRules.CurrentRule;
                    try
                    {
                        // A rule whose priority cannot be read or written is skipped by the empty
                        // catch, and the loop goes on.
                        int rulePriority = Convert.ToInt32(enumRule.GetValue("PRIORITY"));
                        if (rulePriority > deletedPriority)
                        {
                            enumRule.SetValue("PRIORITY", rulePriority - 1);
                            // Each changed rule is written on its own as soon as its priority is
                            // lowered.
                            configService.Write(enumRule, false);
                            reprioritizedCount++;
                        }
                    }
                    catch { }
                    finally { enumRule.Close(); }
                }
                // Each enumerated rule is closed in the finally block above, and the enumerator
                // itself is closed here.
                enumRules.Close();

                // The refresh is triggered a second time so the renumbered priorities are picked
                // up. Errors are ignored as before.
                try { configService.TriggerUSNUpdate(); } catch { }
            }

            // The response body holds only a success flag. The rule's name and old priority are
            // not returned.
            return Ok(new { Success = true });
        }

        /// <summary>
        /// Internal method to toggle a single Advanced Filtering rule
        /// </summary>
        private IHttpActionResult InternalToggleAdvancedRule(string id)
        {
            string cleanId = id.Trim('{', '}');
            // Same brace normalisation as the public endpoints, so the comparison below matches
            // the stored braced IDs.
            id = string.Format("{{{0}}}", cleanId);

            using (var dbHandler = new CAdvFltr_DBHandler())
            {
                if (!dbHandler.Init(_dbPath))
                {
                    return InternalServerError(new Exception("Failed to initialize database"));
                }

                // Load ALL rules by iterating through every priority level (1 to totalCount)
                int totalCount = dbHandler.GetNumberOfAdvancedFilteringRules();
                MEC.Configuration.Base.ContentFilteringRules.AdvancedFiltering existingRule = null;

                // The loop stops at the first matching position, so later rules are not loaded.
                for (int p = 1; p <= totalCount; p++)
                {
                    var rule = dbHandler.GetAdvancedFilteringRule(p, 1);
                    if (rule != null && rule.ID.Equals(id, StringComparison.OrdinalIgnoreCase))
                    {
                        existingRule = rule;
                        break;
                    }
                }

                // A missing rule returns NotFound. The bulk toggle counts that as a failure.
                if (existingRule == null) return NotFound();

                // The Enabled flag is inverted on the loaded entity. No other field is changed
                // before it is written.
                existingRule.Enabled = !existingRule.Enabled;
                // The ID is captured before UpdateRule and written back afterwards, so the
                // returned model carries the ID the rule had before the call.
                string savedId = existingRule.ID; // Preserve ID before UpdateRule
                if (!dbHandler.UpdateRule(existingRule)) return BadRequest("Failed to update rule");

                existingRule.ID = savedId; // Restore the saved ID

                // The returned value is the typed Ok that BulkToggleAdvancedRules checks for.
                return Ok(MapToModel(existingRule));
            }
        }

        // ==================== HELPER METHODS ====================

        /// <summary>
        /// Result of validating a regex pattern
        /// </summary>
        private class RegexValidationResult
        {
            /// <summary>
            /// Outcome of ValidateRegexPattern. ErrorMessage is null when IsValid is true.
            /// </summary>
            public bool IsValid { get; set; }
            public string ErrorMessage { get; set; }
        }

        /// <summary>
        /// Validates a regex pattern for correctness and safety
        /// </summary>
        private RegexValidationResult ValidateRegexPattern(string pattern)
        {
            // The pattern is built with a 5-second match timeout and compiled. A single match
            // against "test" exercises it before it is accepted.
            try
            {
                // Create a regex with a timeout to prevent ReDoS attacks
                var regex = new System.Text.RegularExpressions.Regex(
                    pattern,
                    System.Text.RegularExpressions.RegexOptions.Compiled,
                    TimeSpan.FromSeconds(5)
                );

                // Test with a simple string to ensure it doesn't cause issues
                var testResult = regex.IsMatch("test");
                
                // A pattern that constructs and completes the trial match is accepted.
                return new RegexValidationResult { IsValid = true, ErrorMessage = null };
            }
            catch (ArgumentException ex)
            {
                // A pattern with invalid syntax throws ArgumentException from the Regex
                // constructor. Its message is passed on to the 400 response.
                return new RegexValidationResult { IsValid = false, ErrorMessage = ex.Message };
            }
            catch (System.Text.RegularExpressions.RegexMatchTimeoutException)
            {
                // Raised when the trial match exceeds the 5-second timeout.
                return new RegexValidationResult { IsValid = false, ErrorMessage = "Regex pattern is too complex and may cause performance issues" };
            }
            catch (Exception ex)
            {
                // Any other exception is also treated as invalid, with its message passed on.
                return new RegexValidationResult { IsValid = false, ErrorMessage = ex.Message };
            }
        }

        /// <summary>
        /// Resolves a user email/account to UserID for storage
        /// </summary>
        /// <param name="userIdentifier">Email address or account name from API</param>
        /// <returns>Resolved UserID</returns>
        private string ResolveUserIdentifier(string userIdentifier)
        {
            // Converts a user string from the API into the value stored as a rule user's UserID.
            // Null or empty input is returned unchanged.
            if (string.IsNullOrEmpty(userIdentifier))
                return userIdentifier;

            try
            {
                // Check install type - EE uses Active Directory, SME uses MSDE
                var installType = _remotingHelper.GetInstallTypeEnum();
                // Any install type other than InstallType.Sme takes the directory-lookup path.
                bool isEnterprise = installType != InstallType.Sme;
                
                // Debug.WriteLine is compiled only into DEBUG builds, so these traces do not
                // appear in release builds.
                System.Diagnostics.Debug.WriteLine($"[DEBUG] ResolveUserIdentifier - Input: '{userIdentifier}', InstallType: {installType}");

                // On InstallType.Sme installs the input is stored as given. IsValidUser later
                // checks it against the SMTP user database.
                if (!isEnterprise)
                {
                    System.Diagnostics.Debug.WriteLine($"[DEBUG] ResolveUserIdentifier - SME install, returning as-is");
                    return userIdentifier;
                }

                // For Enterprise Edition, we need to resolve email addresses to account names
                // First check if the input already looks like an account name (no @ symbol)
                if (!userIdentifier.Contains("@"))
                {
                    // Input without an '@' is returned as given, with no lookup.
                    System.Diagnostics.Debug.WriteLine($"[DEBUG] ResolveUserIdentifier - EE install, no @ found, returning as-is");
                    return userIdentifier;
                }

                // Input looks like an email - try to resolve it using FindUser
                System.Diagnostics.Debug.WriteLine($"[DEBUG] ResolveUserIdentifier - EE install, searching for email: '{userIdentifier}'");

                try
                {
                    // FindUser is called with an empty search string and 0, and each returned item
                    // is then matched locally.
                    var usersFound = _remotingHelper.FindUser("", 0);

                    if (usersFound != null && usersFound.Count > 0)
                    {
                        System.Diagnostics.Debug.WriteLine($"[DEBUG] ResolveUserIdentifier - Got {usersFound.Count} results from FindUser(\"\")");

                        foreach (var item in usersFound)
                        {
                            // Each item is cast to a string array. Column 2 is compared with the
                            // input, and column 4 is what gets returned.
                            var row = (string[])item;
                            string account = row[2];
                            string email = row[4];

                            System.Diagnostics.Debug.WriteLine($"[DEBUG] ResolveUserIdentifier - User entry: account='{account}', email='{email}'");

                            // Check if this row's account matches the user's input
                            if (string.Equals(account, userIdentifier, StringComparison.OrdinalIgnoreCase))
                            {
                                System.Diagnostics.Debug.WriteLine($"[DEBUG] ResolveUserIdentifier - Found match! Resolved '{userIdentifier}' to account name: '{email}'");
                                // The first row whose column 2 equals the input, ignoring case,
                                // supplies the return value.
                                return email;
                            }
                        }
                    }
                    else
                    {
                        System.Diagnostics.Debug.WriteLine($"[DEBUG] ResolveUserIdentifier - FindUser returned 0 results");
                    }
                }
                catch (Exception findEx)
                {
                    // A lookup failure is only traced, and execution falls through to return the
                    // input unchanged.
                    System.Diagnostics.Debug.WriteLine($"[DEBUG] ResolveUserIdentifier - FindUser error: {findEx.Message}");
                }

                System.Diagnostics.Debug.WriteLine($"[DEBUG] ResolveUserIdentifier - Could not resolve email '{userIdentifier}', returning as-is");
                // When no row matches, the input itself is stored, subject to IsValidUser.
                return userIdentifier;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"[DEBUG] ResolveUserIdentifier - Error: {ex.Message}");
                // Any other failure, including in GetInstallTypeEnum, also returns the input
                // unchanged.
                return userIdentifier;
            }
        }

        /// <summary>
        /// Builds the API model from a stored entity. Scalar fields are copied one-to-one, and
        /// stored user IDs are turned back into display values for the frontend.
        /// </summary>
        private AdvancedFilteringRuleDetailModel MapToModel(MEC.Configuration.Base.ContentFilteringRules.AdvancedFiltering entity)
        {
            if (entity == null)
                return null;

            var model = new AdvancedFilteringRuleDetailModel
            {
                Id = entity.ID,
                DisplayName = entity.DisplayName,
                Enabled = entity.Enabled,
                Priority = entity.Priority,
                Inbound = entity.Inbound,
                Outbound = entity.Outbound,
                ScanInternal = entity.ScanInternal,
                // Content locations
                CheckHeaders = entity.CheckHeaders,
                CheckSubject = entity.CheckSubject,
                CheckBody = entity.CheckBody,
                CheckAttachmentName = entity.CheckAttachmentName,
                CheckAttachmentContent = entity.CheckAttachmentContent,
                // Pattern matching
                StartsWith = entity.StartsWith,
                EndsWith = entity.EndsWith,
                Contains = entity.Contains,
                MatchesExactly = entity.MatchesExactly,
                MatchesRegex = entity.MatchesRegex,
                SearchString = entity.SearchString,
                // Actions
                ActionType = entity.ActionType,
                Block = entity.Block,
                AutoSanitize = entity.AutoSanitize,
                NotifyUser = entity.NotifyUser,
                NotifyManager = entity.NotifyManager,
                Log = entity.Log,
                LogFile = entity.LogFile,
                MoveToFolder = entity.MoveToFolder,
                // Scope
                ExcludeUsers = entity.ExcludeUsers,
                OldDisplayName = entity.OldDisplayName
            };

            // Map users (UserIDs) - resolve for display
            model.Users = new List<string>();
            // With no stored users, Users stays an empty list rather than null, and the install
            // type is not queried.
            if (entity.Users != null)
            {
                // The install type is queried once per rule, not once per user.
                var installType = _remotingHelper.GetInstallTypeEnum();
                bool isEnterprise = installType != InstallType.Sme;
                
                foreach (var user in entity.Users)
                {
                    // Resolve UserID for the frontend
                    if (isEnterprise)
                    {
                        // A failed reverse lookup returns null. The raw UserID is then shown
                        // instead, so every stored user still appears in the list.
                        var accountName = ReverseResolveUserToEmail(user.UserID);
                        if (!string.IsNullOrWhiteSpace(accountName))
                        {
                            model.Users.Add(accountName);
                        }
                        else
                        {
                            // Fallback to UserID if resolution fails
                            model.Users.Add(user.UserID);
                        }
                    }
                    else
                    {
                        // On InstallType.Sme installs the stored UserID is shown as is.
                        model.Users.Add(user.UserID);
                    }
                }
            }

            // The model's Users count always equals the stored users count, because every entry
            // adds exactly one string.
            return model;
        }

        /// <summary>
        /// Builds the stored entity from an API model. A null Id gets a new braced GUID, and each
        /// listed user is resolved and validated, with users that fail validation silently dropped.
        /// </summary>
        private MEC.Configuration.Base.ContentFilteringRules.AdvancedFiltering MapToEntity(AdvancedFilteringRuleDetailModel model)
        {
            if (model == null)
                return null;

            // The entity's ID is fixed here, before the user loop, so every RuleUsers entry
            // carries this same RuleID.
            var entity = new MEC.Configuration.Base.ContentFilteringRules.AdvancedFiltering
            {
                ID = model.Id ?? Guid.NewGuid().ToString("B"),
                DisplayName = model.DisplayName,
                Enabled = model.Enabled,
                Priority = model.Priority,
                Inbound = model.Inbound,
                Outbound = model.Outbound,
                ScanInternal = model.ScanInternal,
                // Content locations
                CheckHeaders = model.CheckHeaders,
                CheckSubject = model.CheckSubject,
                CheckBody = model.CheckBody,
                CheckAttachmentName = model.CheckAttachmentName,
                CheckAttachmentContent = model.CheckAttachmentContent,
                // Pattern matching
                StartsWith = model.StartsWith,
                EndsWith = model.EndsWith,
                Contains = model.Contains,
                MatchesExactly = model.MatchesExactly,
                MatchesRegex = model.MatchesRegex,
                SearchString = model.SearchString,
                // Actions
                ActionType = model.ActionType,
                Block = model.Block,
                AutoSanitize = model.AutoSanitize,
                NotifyUser = model.NotifyUser,
                NotifyManager = model.NotifyManager,
                Log = model.Log,
                LogFile = model.LogFile,
                MoveToFolder = model.MoveToFolder,
                // Scope
                ExcludeUsers = model.ExcludeUsers,
                OldDisplayName = model.OldDisplayName,
                // Rule users
                Users = new List<MEC.Configuration.Base.ContentFilteringRules.RuleUsers>()
            };

            // Map users - resolve and validate each one
            if (model.Users != null)
            {
                foreach (var user in model.Users)
                {
                    // Blank entries are skipped without being reported.
                    if (string.IsNullOrWhiteSpace(user))
                        continue;

                    // Resolution never throws: on failure it returns the input unchanged.
                    string resolvedUserId = ResolveUserIdentifier(user);
                    
                    // Exceptions from validation are not caught here, so they reach the calling
                    // action and become a 500.
                    if (IsValidUser(resolvedUserId, user))
                    {
                        // Each accepted user becomes one RuleUsers row with the rule type
                        // "advancedfiltering". A user listed twice produces two rows.
                        entity.Users.Add(new MEC.Configuration.Base.ContentFilteringRules.RuleUsers
                        {
                            UserID = resolvedUserId,
                            RuleType = "advancedfiltering",
                            RuleID = entity.ID
                        });
                    }
                }
            }

            // The entity may end up with fewer users than the model listed, because invalid or
            // blank entries were dropped.
            return entity;
        }

        /// <summary>
        /// Decides whether a resolved user may be attached to a rule. Directory installs ask the
        /// remoted helper, and InstallType.Sme installs query the SMTP user database. Blank input
        /// is rejected at once.
        /// </summary>
        private bool IsValidUser(string resolvedUserId, string originalUserId)
        {
            if (string.IsNullOrWhiteSpace(resolvedUserId))
                return false;

            try
            {
                // Check install type - EE uses Active Directory, SME uses MSDE
                var installType = _remotingHelper.GetInstallTypeEnum();
                // The branch choice uses the same install-type rule as ResolveUserIdentifier and
                // ReverseResolveUserToEmail.
                bool isEnterprise = installType != InstallType.Sme;

                if (isEnterprise)
                {
                    // For Enterprise, verify resolved account name is valid
                    try
                    {
                        // Only a non-blank result from ResolveUser counts as valid.
                        // UserNotFoundException is turned into false, while other exceptions
                        // propagate.
                        var accountName = _remotingHelper.ResolveUser(resolvedUserId);
                        if (!string.IsNullOrWhiteSpace(accountName))
                        {
                            return true;
                        }
                        return false;
                    }
                    catch (UserNotFoundException)
                    {
                        return false;
                    }
                }
                else
                {
                    // For SME, validate the user exists in database
                    using (var db = new global::MailEssentials.ControlLists.SmtpUser.CSmtpUser_DBHandler())
                    {
                        // A failed Init counts as an invalid user, not an error.
                        if (db.Init(_dbPath))
                        {
                            // Try to get the user - if it returns a non-empty ID, the user exists
                            string userGuid = db.GetUserID(resolvedUserId);
                            // The user exists only if GetUserID returns a non-blank ID for the
                            // resolved value.
                            return !string.IsNullOrWhiteSpace(userGuid);
                        }
                        return false;
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Resolves a UserID to email address
        /// </summary>
        /// <param name="userID">UserID from database</param>
        /// <returns>Email address if found, null otherwise</returns>
        private string ReverseResolveUserToEmail(string userID)
        {
            // Turns a stored UserID back into an email for display. It returns null when every
            // route fails, and it never throws.
            if (string.IsNullOrWhiteSpace(userID))
                return null;

            try
            {
                // A failure in GetInstallTypeEnum falls into the outer catch, and null is
                // returned.
                var installType = _remotingHelper.GetInstallTypeEnum();
                bool isEnterprise = installType != InstallType.Sme;
                
                System.Diagnostics.Debug.WriteLine($"[DEBUG] ReverseResolveUserToEmail - Input: '{userID}', InstallType: {installType}, IsEnterprise: {isEnterprise}");
                
                if (isEnterprise)
                {
                    // For Enterprise Edition, ResolveUser returns the user's display name
                    try
                    {
                        // On directory installs the resolved value is treated as a display name.
                        // An email is first looked for inside parentheses, then by a second
                        // directory search.
                        var result = _remotingHelper.ResolveUser(userID);
                        if (!string.IsNullOrWhiteSpace(result))
                        {
                            System.Diagnostics.Debug.WriteLine($"[DEBUG] ReverseResolveUserToEmail - ResolveUser returned: '{result}'");
                            
                            // Try to extract email from display name format like "Full Name (name@domain.com)"
                            string extractedEmail = ExtractEmailFromDisplayName(result);
                            // The text in parentheses is preferred, because it needs no further
                            // remote call.
                            if (!string.IsNullOrWhiteSpace(extractedEmail))
                            {
                                return extractedEmail;
                            }

                            // Otherwise look the user up by display name
                            extractedEmail = FindEmailByDisplayName(result);
                            // If the display-name search also finds nothing, the method falls
                            // through to return null.
                            if (!string.IsNullOrWhiteSpace(extractedEmail))
                            {
                                return extractedEmail;
                            }
                        }
                    }
                    catch (Exception resolveEx)
                    {
                        System.Diagnostics.Debug.WriteLine($"[DEBUG] ReverseResolveUserToEmail - ResolveUser error: {resolveEx.Message}");
                    }
                }
                else
                {
                    // For SME Edition, resolve via database
                    System.Diagnostics.Debug.WriteLine($"[DEBUG] ReverseResolveUserToEmail - SME install, querying database");
                    
                    // On InstallType.Sme installs the email comes straight from the SMTP user
                    // database. A failed Init leads to null.
                    using (var db = new global::MailEssentials.ControlLists.SmtpUser.CSmtpUser_DBHandler())
                    {
                        if (db.Init(_dbPath))
                        {
                            // A blank email from the database also leads to null.
                            string email = db.GetUserEmail(userID);
                            if (!string.IsNullOrWhiteSpace(email))
                            {
                                return email;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"[DEBUG] ReverseResolveUserToEmail - Error: {ex.Message}");
            }
            
            System.Diagnostics.Debug.WriteLine($"[DEBUG] ReverseResolveUserToEmail - Failed to resolve UserID: '{userID}'");
            // Null here makes MapToModel fall back to the raw UserID.
            return null;
        }
        
        /// <summary>
        /// Extract email address from display name format like
        /// "Full Name (email@domain.com)"
        /// </summary>
        private string ExtractEmailFromDisplayName(string displayName)
        {
            // Returns the first parenthesised segment that looks like an email, or null when there
            // is none.
            if (string.IsNullOrWhiteSpace(displayName))
                return null;
            
            try
            {
                // Try to find email pattern between parentheses
                int searchIndex = 0;
                
                // Scans left to right, one "(...)" pair at a time, until no opening or closing
                // parenthesis remains.
                while (true)
                {
                    int parenStart = displayName.IndexOf('(', searchIndex);
                    if (parenStart == -1) break;
                    
                    // The closing parenthesis is searched for only after the opening one, so text
                    // like ") (" is not taken as a pair.
                    int parenEnd = displayName.IndexOf(')', parenStart);
                    if (parenEnd == -1) break;
                    
                    string candidate = displayName.Substring(parenStart + 1, parenEnd - parenStart - 1).Trim();
                    // A candidate is accepted only if it contains '@' and '.' and has no space.
                    // This is a shape test, not full address validation.
                    if (candidate.Contains("@") && candidate.Contains(".") && !candidate.Contains(" "))
                    {
                        return candidate;
                    }
                    
                    // The search resumes after the current closing parenthesis. An unmatched '('
                    // ends the loop with null.
                    searchIndex = parenEnd + 1;
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"[DEBUG] ExtractEmailFromDisplayName - Error: {ex.Message}");
            }
            
            return null;
        }
        
        /// <summary>
        /// Find email address by looking up user by display name using FindUser.
        /// </summary>
        private string FindEmailByDisplayName(string displayName)
        {
            // Searches the directory by display name and returns the first column of the first hit
            // that looks like an email.
            if (string.IsNullOrWhiteSpace(displayName))
                return null;
            
            try
            {
                // Only the first returned row is examined, even when the display name matches
                // several users.
                var usersFound = _remotingHelper.FindUser(displayName, 0);
                if (usersFound != null && usersFound.Count > 0)
                {
                    var row = (string[])usersFound[0];
                    // Try all columns to find an email
                    for (int i = 0; i < row.Length; i++)
                    {
                        var col = row[i];
                        // The first non-blank column containing both '@' and '.' is returned,
                        // whatever its position in the row.
                        if (!string.IsNullOrWhiteSpace(col) && col.Contains("@") && col.Contains("."))
                        {
                            return col;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"[DEBUG] FindEmailByDisplayName - Error: {ex.Message}");
            }
            
            // Null is returned on no hits, no matching column or any exception.
            return null;
        }
    }
}
