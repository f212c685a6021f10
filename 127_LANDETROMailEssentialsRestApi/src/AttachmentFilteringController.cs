/*
 * Serves a Web API for attachment filtering rules: list, read, create, update, delete and
 * enable/disable, plus bulk delete and bulk toggle. Each database operation opens its own rule
 * handler on a data folder derived from the install path found at construction. It reads rules by
 * 1-based position up to the handler's count, and single-rule actions match IDs after normalizing
 * them to one pair of braces. Priority is treated as a 1-based position: create appends after the
 * highest, update shifts the rules between the old and new slots, and deletes close the gap. The
 * mapping helpers convert between the stored entity and the API model, turning user entries into
 * SIDs or back into emails through the remoting helper when the install type is not NonDomain.
 */
using LANDETRO.MailEssentials.RestApi.Models;
using MEC.Configuration.Base;
using MEC.Configuration.Base.ContentFilteringRules;
using MailEssentials.ControlLists.ContentFiltering.AttachmentFiltering;
using MailEssentials.ControlLists.SmtpUser;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Http;
using System.Web.Http.Results;
using Microsoft.Win32;
using System.Configuration;

namespace LANDETRO.MailEssentials.RestApi
{
    /// <summary>
    /// Update, delete and toggle are all POST and differ only by path. Web API attribute routing
    /// ranks literal segments above parameters, so POST attachment-rules/bulk-delete and
    /// bulk-toggle reach their own actions rather than UpdateAttachmentRule with an id of
    /// 'bulk-delete'.
    /// </summary>
    [RoutePrefix("api/appmanager/content-filtering")]
    public class AttachmentFilteringController : ApiController
    {
        /// <summary>
        /// Folder holding the rule store and the SMTP user store. It is fixed for the controller
        /// instance's lifetime and passed to every handler's Init.
        /// </summary>
        private readonly string _dbPath;
        /// <summary>
        /// Remote object used by the mapping helpers for install type checks and user lookups. It
        /// is obtained once per controller instance in the constructor.
        /// </summary>
        private readonly IRemotingHelper _remotingHelper;

        public AttachmentFilteringController()
        {
            // The fallback chain always yields some path, so a missing setting or registry value
            // is not an error here. A wrong path only shows up later, when a handler's Init
            // returns false and the action answers 500.
            string installPath = GetProductInstallPath();
            // Gives installPath\EmailSecurity\Data; Path.Combine inserts the separators.
            _dbPath = Path.Combine(installPath, "EmailSecurity", "Data");
            
            // Initialize remoting helper for user operations
            var activator = new MEC.RemotingActivator();
            // The activator's result is cast directly, so an object that does not implement
            // IRemotingHelper makes the constructor throw InvalidCastException.
            _remotingHelper = (IRemotingHelper)activator.GetObject(typeof(IRemotingHelper));
        }

        /// <summary>
        /// Gets the product installation path from configuration or registry
        /// </summary>
        private static string GetProductInstallPath()
        {
            // Try configuration first
            string configPath = ConfigurationManager.AppSettings["ProductInstallPath"];
            // A configured path wins only if the folder also exists on disk. A set but missing
            // folder falls through to the registry instead of failing.
            if (!string.IsNullOrEmpty(configPath) && Directory.Exists(configPath))
            {
                return configPath;
            }

            // Fall back to registry
            string registryPath = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\LANDETRO\MailEssentials", "InstallPath", null) as string;
            // Registry.GetValue returns null when the key or value is absent, and 'as string' also
            // turns a non-string value into null, so both cases fall through to the fixed default.
            // The default itself is not checked for existence.
            if (!string.IsNullOrEmpty(registryPath) && Directory.Exists(registryPath))
            {
                return registryPath;
            }

            // Default path
            return @"C:\Program Files (x86)\LANDETRO\MailEssentials";
        }

        /// <summary>
        /// Gets a paginated list of attachment filtering rules
        /// </summary>
        [HttpGet]
        [Route("attachment-rules")]
        public IHttpActionResult GetAttachmentRules(int page = 1, int pageSize = 100)
        {
            // Any exception, including a remoting failure while mapping users, is returned as a
            // 500 with the exception attached.
            try
            {
                using (var dbHandler = new CAttachFltr_DBHandler())
                {
                    // Init must succeed before any other handler call. A false return is treated
                    // as a server fault, not a client error.
                    if (!dbHandler.Init(_dbPath))
                    {
                        return InternalServerError(new Exception("Failed to initialize database"));
                    }

                    // Zero or negative page sizes are rejected. The check runs only after Init, so
                    // when the store cannot be opened the 500 takes precedence over this 400.
                    if (pageSize < 1)
                    {
                        return BadRequest("pageSize must be at least 1");
                    }

                    int totalCount = dbHandler.GetNumberOfAttachmentFilteringRules();
                    // Ceiling division with a floor of one page: 250 rules at 100 per page gives
                    // ceil(2.5) = 3 pages. Zero rules still gives 1 page, so an empty store
                    // returns page 1 with no rules.
                    int totalPages = Math.Max(1, (int)Math.Ceiling(totalCount / (double)pageSize));
                    
                    // Out-of-range pages are clamped rather than rejected: page 5 of 3 becomes 3,
                    // and page 0 or -2 becomes 1.
                    page = Math.Max(1, Math.Min(page, totalPages));

                    var allRules = new List<AttachmentFilteringRuleDetailModel>();
                    // Positions run from 1 to the handler's reported count, and null entries are
                    // skipped. TotalCount in the response is therefore the handler's count and can
                    // exceed the number of rules actually returned.
                    for (int i = 1; i <= totalCount; i++)
                    {
                        var rule = dbHandler.GetAttachmentFilteringRule(i, 1);
                        if (rule != null)
                        {
                            allRules.Add(MapToModel(rule));
                        }
                    }

                    // Paging happens in memory after every rule is loaded. Ties in Priority are
                    // broken by DisplayName, so page contents stay stable when priorities repeat.
                    allRules = allRules.OrderBy(r => r.Priority).ThenBy(r => r.DisplayName).ToList();
                    
                    // With 250 rules, page 3 and pageSize 100, this skips 200 rules and takes the
                    // remaining 50.
                    var pagedRules = allRules.Skip((page - 1) * pageSize).Take(pageSize).ToList();

                    return Ok(new
                    {
                        Rules = pagedRules,
                        Page = page,
                        PageSize = pageSize,
                        TotalCount = totalCount,
                        TotalPages = totalPages
                    });
                }
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// Gets a single attachment filtering rule by ID
        /// </summary>
        [HttpGet]
        [Route("attachment-rules/{id}")]
        public IHttpActionResult GetAttachmentRule(string id)
        {
            try
            {
                // Stored IDs are in braced GUID form, so the route value is accepted with or
                // without braces: 'abc' and '{abc}' both become '{abc}'. Trim strips every leading
                // and trailing brace, so '{{abc}}' also becomes '{abc}'.
                string cleanedId = id.Trim('{', '}');
                id = $"{{{cleanedId}}}";

                using (var dbHandler = new CAttachFltr_DBHandler())
                {
                    if (!dbHandler.Init(_dbPath))
                        return InternalServerError(new Exception("Failed to initialize database"));

                    int totalCount = dbHandler.GetNumberOfAttachmentFilteringRules();
                    
                    // Linear scan by position. The first rule whose ID matches case-insensitively
                    // is returned, so upper- and lowercase GUID text find the same rule.
                    for (int i = 1; i <= totalCount; i++)
                    {
                        var rule = dbHandler.GetAttachmentFilteringRule(i, 1);
                        if (rule != null && rule.ID.Equals(id, StringComparison.OrdinalIgnoreCase))
                        {
                            return Ok(MapToModel(rule));
                        }
                    }

                    // Reached when no position yields a matching ID, including when the store is
                    // empty.
                    return NotFound();
                }
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// Creates a new attachment filtering rule
        /// </summary>
        [HttpPost]
        [Route("attachment-rules")]
        public IHttpActionResult CreateAttachmentRule([FromBody] AttachmentFilteringRuleDetailModel model)
        {
            try
            {
                // Checks run in this order before the store is opened, so a request reports only
                // the first problem found.
                if (model == null)
                    return BadRequest("Request body cannot be empty");

                if (string.IsNullOrWhiteSpace(model.DisplayName))
                    return BadRequest("DisplayName is required");

                // Only the check-all-attachments mode may omit file types; every other mode needs
                // at least one pattern.
                if (model.AttcheckMode != AttachFilterAttchkmode.CHECK_ALL_ATTACHMENTS && (model.FileTypes == null || !model.FileTypes.Any()))
                    return BadRequest("File types are required for the selected filtering mode");

                // Supplied patterns are validated even in check-all mode. IsValidFilePattern
                // defines the accepted shapes.
                if (model.FileTypes != null)
                {
                    foreach (var fileType in model.FileTypes)
                    {
                        if (!IsValidFilePattern(fileType))
                            return BadRequest($"Invalid file pattern: {fileType}");
                    }
                }

                // The size limit is enforced only when CheckSize is set. With CheckSize off, any
                // MaxAttachSize, zero included, is stored as given.
                if (model.CheckSize && model.MaxAttachSize <= 0)
                    return BadRequest("Maximum attachment size must be greater than 0");

                using (var dbHandler = new CAttachFltr_DBHandler())
                {
                    if (!dbHandler.Init(_dbPath))
                        return InternalServerError(new Exception("Failed to initialize database"));

                    // New rules go to the end of the list (lowest priority)
                    int maxPriority = 0;
                    // The client's Priority is ignored on create, and the new rule is placed after
                    // the current highest. For example, existing priorities 1, 2 and 5 give 6, and
                    // an empty store gives 1.
                    int totalCount = dbHandler.GetNumberOfAttachmentFilteringRules();
                    for (int i = 1; i <= totalCount; i++)
                    {
                        var rule = dbHandler.GetAttachmentFilteringRule(i, 1);
                        if (rule != null && rule.Priority > maxPriority)
                        {
                            maxPriority = rule.Priority;
                        }
                    }

                    // Mapping resolves and validates users. A lookup error rethrown by IsValidUser
                    // ends in the outer catch as a 500.
                    var rule_entity = MapToEntity(model);
                    rule_entity.Priority = maxPriority + 1; // Last position
                    // MapToEntity already assigns a new GUID when the model's Id is null, so this
                    // only replaces an empty-string Id. Format "B" produces the braced form that
                    // every ID lookup normalizes to.
                    if (string.IsNullOrEmpty(rule_entity.ID))
                        rule_entity.ID = Guid.NewGuid().ToString("B");
                    
                    // A false return is answered with 400, and the message gives a duplicate
                    // display name as the likely cause.
                    if (!dbHandler.AddOrUpdateWholeRule(rule_entity))
                        return BadRequest("Failed to create rule. Rule name may already exist.");

                    // The response is mapped back from the entity, so users appear as
                    // reverse-resolved emails or as stored identifiers rather than exactly as
                    // submitted.
                    return Ok(MapToModel(rule_entity));
                }
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// Updates an existing attachment filtering rule
        /// </summary>
        [HttpPost]
        [Route("attachment-rules/{id}")]
        public IHttpActionResult UpdateAttachmentRule(string id, [FromBody] AttachmentFilteringRuleDetailModel model)
        {
            try
            {
                // Same brace normalization as the read endpoint. It runs first so the ID used for
                // matching, for the model and for the entity is the same string.
                string cleanedId = id.Trim('{', '}');
                id = $"{{{cleanedId}}}";

                if (model == null)
                    return BadRequest("Request body cannot be empty");

                // Unlike create, validation is split: the name is checked before the store opens
                // and the rest afterwards, because the allowed priority range depends on the
                // current rule count.
                if (string.IsNullOrWhiteSpace(model.DisplayName))
                    return BadRequest("DisplayName is required");

                using (var dbHandler = new CAttachFltr_DBHandler())
                {
                    if (!dbHandler.Init(_dbPath))
                        return InternalServerError(new Exception("Failed to initialize database"));

                    int totalCount = dbHandler.GetNumberOfAttachmentFilteringRules();
                    // Priority must name an existing slot, from 1 to the current count: with 5
                    // rules, 0 and 6 are rejected. With no rules no value passes, so an empty
                    // store answers 400 here rather than 404.
                    if (model.Priority < 1 || model.Priority > totalCount)
                    {
                        return BadRequest($"Priority must be between 1 and {totalCount}");
                    }

                    if (model.AttcheckMode != AttachFilterAttchkmode.CHECK_ALL_ATTACHMENTS && (model.FileTypes == null || !model.FileTypes.Any()))
                        return BadRequest("File types are required for the selected filtering mode");

                    if (model.FileTypes != null)
                    {
                        foreach (var fileType in model.FileTypes)
                        {
                            if (!IsValidFilePattern(fileType))
                                return BadRequest($"Invalid file pattern: {fileType}");
                        }
                    }

                    if (model.CheckSize && model.MaxAttachSize <= 0)
                        return BadRequest("Maximum attachment size must be greater than 0");

                    // Get all rules to handle priority changes
                    var allRules = new List<AttachmentFiltering>();
                    AttachmentFiltering existingRule = null;
                    
                    // One pass both snapshots every rule for the priority shift below and finds
                    // the target by case-insensitive ID.
                    for (int i = 1; i <= totalCount; i++)
                    {
                        var rule = dbHandler.GetAttachmentFilteringRule(i, 1);
                        if (rule != null)
                        {
                            allRules.Add(rule);
                            if (rule.ID.Equals(id, StringComparison.OrdinalIgnoreCase))
                            {
                                existingRule = rule;
                            }
                        }
                    }

                    if (existingRule == null)
                        return NotFound();

                    // Priorities act as positions, so moving a rule shifts only the rules between
                    // its old and new slots.
                    int oldPriority = existingRule.Priority;
                    int newPriority = model.Priority;

                    // Prepare the rule entity
                    model.Id = id; // Ensure ID is set
                    // Setting model.Id before mapping makes the user rows built in MapToEntity
                    // carry the normalized ID as their RuleID.
                    var rule_entity = MapToEntity(model);
                    rule_entity.ID = id;
                    // OldDisplayName holds the name the rule is stored under before this request,
                    // and the save calls below receive it even when the request renames the rule.
                    rule_entity.OldDisplayName = existingRule.DisplayName;

                    // Handle priority reordering if changed
                    if (oldPriority != newPriority)
                    {
                        // The target is excluded so only its neighbours shift. Its own new
                        // Priority comes from the model through rule_entity.
                        var otherRules = allRules.Where(r => !r.ID.Equals(id, StringComparison.OrdinalIgnoreCase)).ToList();

                        // Moving later shifts rules in (old, new] up one slot. With rules at 1 to
                        // 5, moving priority 2 to 4 turns 3 and 4 into 2 and 3, leaving slot 4 for
                        // the moved rule.
                        if (newPriority > oldPriority)
                        {
                            // Moving later in the list (lower priority) - decrement priority
                            foreach (var r in otherRules.Where(r => r.Priority > oldPriority && r.Priority <= newPriority))
                            {
                                r.Priority--;
                                // Each shifted neighbour is saved as soon as it changes. A failed
                                // save stops the loop and returns 400, after the earlier shifts
                                // were already submitted.
                                if (!dbHandler.UpdateRule(r)) 
                                    return BadRequest($"Failed to update priority for rule {r.DisplayName}");
                            }
                        }
                        else
                        {
                            // Moving earlier in the list (higher priority) - increment priority
                            foreach (var r in otherRules.Where(r => r.Priority >= newPriority && r.Priority < oldPriority))
                            {
                                // Moving earlier shifts rules in [new, old) down one slot. Moving
                                // priority 4 to 2 turns 2 and 3 into 3 and 4, freeing slot 2.
                                r.Priority++;
                                if (!dbHandler.UpdateRule(r)) 
                                    return BadRequest($"Failed to update priority for rule {r.DisplayName}");
                            }
                        }
                    }

                    // Check if display name changed
                    bool nameChanged = !existingRule.DisplayName.Equals(model.DisplayName, StringComparison.OrdinalIgnoreCase);

                    // The name comparison is case-insensitive. A case-only rename therefore takes
                    // the single-save branch, with OldDisplayName still holding the stored
                    // spelling.
                    if (nameChanged)
                    {
                        // On a rename, UpdateRule runs first with the old name in OldDisplayName.
                        // OldDisplayName is then set to the new name, so the whole-rule save that
                        // follows refers to the rule by the name just given to UpdateRule.
                        if (!dbHandler.UpdateRule(rule_entity))
                            return BadRequest("Failed to update rule");

                        rule_entity.OldDisplayName = model.DisplayName;

                        if (!dbHandler.AddOrUpdateWholeRule(rule_entity))
                            return BadRequest("Failed to update rule file types");
                    }
                    else
                    {
                        // Without a rename, a single whole-rule save is made with OldDisplayName
                        // equal to the stored name.
                        if (!dbHandler.AddOrUpdateWholeRule(rule_entity))
                            return BadRequest("Failed to update rule");
                    }

                    // Returns the entity as saved, with users re-mapped through the reverse
                    // lookup.
                    return Ok(MapToModel(rule_entity));
                }
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// Deletes an attachment filtering rule
        /// </summary>
        [HttpPost]
        [Route("attachment-rules/delete/{id}")]
        public IHttpActionResult DeleteAttachmentRule(string id)
        {
            try
            {
                // All the work is in the helper; this wrapper only turns exceptions into a 500.
                return InternalDeleteAttachmentRule(id);
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// Toggles the enabled status of an attachment filtering rule
        /// </summary>
        [HttpPost]
        [Route("attachment-rules/{id}/toggle")]
        public IHttpActionResult ToggleAttachmentRule(string id)
        {
            try
            {
                // The helper is shared with bulk toggle, which relies on its success result being
                // an Ok carrying the rule model.
                return InternalToggleAttachmentRule(id);
            }
            catch (Exception ex)
            {
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// Bulk deletes multiple attachment filtering rules
        /// </summary>
        [HttpPost]
        [Route("attachment-rules/bulk-delete")]
        public IHttpActionResult BulkDeleteAttachmentRules([FromBody] BulkDeleteRequest request)
        {
            try
            {
                // A missing body, a null list and an empty list are all rejected. The
                // null-conditional keeps a null body from throwing.
                if (request?.RuleIds == null || !request.RuleIds.Any())
                    return BadRequest("Request body must contain a list of rule IDs");

                // When the request completes, each entry ends as exactly one success or one
                // failure, so Successful plus Failed equals TotalRequested, duplicates included.
                var result = new BulkOperationResult
                {
                    TotalRequested = request.RuleIds.Count,
                    Successful = 0,
                    Failed = 0,
                    Errors = new List<BulkOperationError>()
                };

                using (var dbHandler = new CAttachFltr_DBHandler())
                {
                    if (!dbHandler.Init(_dbPath))
                    {
                        return InternalServerError(new Exception("Failed to initialize database"));
                    }

                    int totalCount = dbHandler.GetNumberOfAttachmentFilteringRules();
                    // With an empty store, every requested ID is reported as failed and the
                    // response is still 200 with per-ID errors.
                    if (totalCount == 0)
                    {
                        result.Failed = request.RuleIds.Count;
                        foreach (var id in request.RuleIds)
                        {
                            result.Errors.Add(new BulkOperationError
                            {
                                RuleId = id,
                                RuleName = "Unknown",
                                Error = "No rules exist in the system"
                            });
                        }
                        return Ok(result);
                    }

                    // Rules are loaded once up front, and all ID matching below runs against this
                    // snapshot.
                    var allRules = new List<AttachmentFiltering>();
                    for (int i = 1; i <= totalCount; i++)
                    {
                        var rule = dbHandler.GetAttachmentFilteringRule(i, 1);
                        if (rule != null)
                        {
                            allRules.Add(rule);
                        }
                    }

                    // Build a list of rules to delete
                    var rulesToDelete = new List<AttachmentFiltering>();

                    foreach (var ruleId in request.RuleIds)
                    {
                        // A null entry in RuleIds throws here and ends the whole request in the
                        // outer catch as a 500.
                        string cleanedId = ruleId.Trim('{', '}');
                        string formattedId = $"{{{cleanedId}}}";

                        // A repeated ID finds the same rule again and queues it twice. The second
                        // delete attempt is then counted as its own success or failure.
                        var rule = allRules.FirstOrDefault(r =>
                            r.ID.Equals(formattedId, StringComparison.OrdinalIgnoreCase));

                        if (rule != null)
                        {
                            rulesToDelete.Add(rule);
                        }
                        else
                        {
                            // Unknown IDs are recorded with the caller's original text, not the
                            // braced form.
                            result.Failed++;
                            result.Errors.Add(new BulkOperationError
                            {
                                RuleId = ruleId,
                                RuleName = "Unknown",
                                Error = "Rule not found"
                            });
                        }
                    }

                    // Sort rules by Priority in descending order so that deleting a rule
                    // does not shift the positions of rules still to be deleted
                    rulesToDelete = rulesToDelete.OrderByDescending(r => r.Priority).ToList();

                    // Now delete rules in descending priority order
                    foreach (var rule in rulesToDelete)
                    {
                        try
                        {
                            // Each delete has its own try, so one failing rule does not stop the
                            // rest. An exception becomes a per-rule error carrying its message.
                            if (dbHandler.DeleteRule(rule))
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

                    // Final priority renumbering to ensure sequential ordering
                    if (result.Successful > 0)
                    {
                        // Renumbering re-reads the store instead of reusing the snapshot, so it
                        // sees what the deletes actually left. For example, remaining priorities
                        // 1, 3 and 5 become 1, 2 and 3.
                        var remainingRules = new List<AttachmentFiltering>();
                        int currentTotal = dbHandler.GetNumberOfAttachmentFilteringRules();
                        for (int i = 1; i <= currentTotal; i++)
                        {
                            var rule = dbHandler.GetAttachmentFilteringRule(i, 1);
                            if (rule != null)
                            {
                                remainingRules.Add(rule);
                            }
                        }

                        remainingRules = remainingRules.OrderBy(r => r.Priority).ToList();
                        
                        for (int i = 0; i < remainingRules.Count; i++)
                        {
                            int expectedPriority = i + 1;
                            // Only rules whose slot actually changes are written back.
                            if (remainingRules[i].Priority != expectedPriority)
                            {
                                remainingRules[i].Priority = expectedPriority;
                                dbHandler.UpdateRule(remainingRules[i]);
                            }
                        }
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
        /// Bulk toggles enabled status for multiple attachment filtering rules
        /// </summary>
        [HttpPost]
        [Route("attachment-rules/bulk-toggle")]
        public IHttpActionResult BulkToggleAttachmentRules([FromBody] BulkToggleRequest request)
        {
            try
            {
                if (request?.RuleIds == null || !request.RuleIds.Any())
                    return BadRequest("Request body must contain a list of rule IDs");

                var result = new BulkOperationResult
                {
                    TotalRequested = request.RuleIds.Count,
                    Successful = 0,
                    Failed = 0,
                    Errors = new List<BulkOperationError>()
                };

                // IDs are toggled one at a time through the single-rule helper, each call opening
                // its own handler. A repeated ID is toggled twice and ends in its original state.
                foreach (var ruleId in request.RuleIds)
                {
                    try
                    {
                        var toggleResult = InternalToggleAttachmentRule(ruleId);
                        // Success is judged by result type. Ok(MapToModel(...)) yields
                        // OkNegotiatedContentResult of the rule model, while NotFound, BadRequest
                        // and InternalServerError all count as failures. Changing the helper's
                        // success result type would make every toggle count as failed.
                        if (toggleResult is OkNegotiatedContentResult<AttachmentFilteringRuleDetailModel>)
                        {
                            result.Successful++;
                        }
                        else
                        {
                            // Failed toggles record 'Unknown' as the rule name because a failed
                            // result carries no rule data.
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
        /// Internal helper method for deleting attachment rules (used by the attachment-rules/delete/{id} endpoint)
        /// </summary>
        private IHttpActionResult InternalDeleteAttachmentRule(string id)
        {
            // Braces are normalized the same way as in the other ID endpoints.
            string cleanedId = id.Trim('{', '}');
            id = $"{{{cleanedId}}}";

            using (var dbHandler = new CAttachFltr_DBHandler())
            {
                if (!dbHandler.Init(_dbPath))
                    return InternalServerError(new Exception("Failed to initialize database"));

                int totalCount = dbHandler.GetNumberOfAttachmentFilteringRules();
                AttachmentFiltering rule = null;
                // Every rule is snapshotted along with the target, because the priorities after it
                // must be closed up once it is deleted.
                var allRules = new List<AttachmentFiltering>();
                
                for (int i = 1; i <= totalCount; i++)
                {
                    var r = dbHandler.GetAttachmentFilteringRule(i, 1);
                    if (r != null)
                    {
                        allRules.Add(r);
                        if (r.ID.Equals(id, StringComparison.OrdinalIgnoreCase))
                        {
                            rule = r;
                        }
                    }
                }

                if (rule == null)
                    return NotFound();

                // The gap position is captured before DeleteRule, so it does not depend on what
                // the delete does to the object.
                int deletedPriority = rule.Priority;

                if (!dbHandler.DeleteRule(rule))
                    return BadRequest("Failed to delete rule");

                // Update priorities of remaining rules
                foreach (var r in allRules.Where(r => r.Priority > deletedPriority && !r.ID.Equals(id, StringComparison.OrdinalIgnoreCase)))
                {
                    r.Priority--;
                    dbHandler.UpdateRule(r);
                }

                return Ok(new { Success = true });
            }
        }

        /// <summary>
        /// Internal helper method for toggling attachment rules (used by the attachment-rules/{id}/toggle and bulk-toggle endpoints)
        /// </summary>
        private IHttpActionResult InternalToggleAttachmentRule(string id)
        {
            string cleanedId = id.Trim('{', '}');
            id = $"{{{cleanedId}}}";

            using (var dbHandler = new CAttachFltr_DBHandler())
            {
                if (!dbHandler.Init(_dbPath))
                    return InternalServerError(new Exception("Failed to initialize database"));

                // Stops at the first matching ID, so unlike delete it does not load the rest of
                // the rules.
                int totalCount = dbHandler.GetNumberOfAttachmentFilteringRules();
                AttachmentFiltering rule = null;
                
                for (int i = 1; i <= totalCount; i++)
                {
                    var r = dbHandler.GetAttachmentFilteringRule(i, 1);
                    if (r != null && r.ID.Equals(id, StringComparison.OrdinalIgnoreCase))
                    {
                        rule = r;
                        break;
                    }
                }

                if (rule == null)
                    return NotFound();

                // Flips the stored flag. The request carries no desired state, so two toggles
                // restore the original.
                rule.Enabled = !rule.Enabled;

                // Keep the rule ID across the update
                string originalId = rule.ID;

                // The ID is saved before the whole-rule save and reassigned after it, so the
                // returned model carries the rule's original ID whatever the save does to the
                // object.
                if (!dbHandler.AddOrUpdateWholeRule(rule))
                    return BadRequest("Failed to update rule");

                rule.ID = originalId;

                // This Ok carries AttachmentFilteringRuleDetailModel, which is exactly the type
                // bulk toggle tests for success.
                return Ok(MapToModel(rule));
            }
        }

        #region Helper Methods

        /// <summary>
        /// Validates a file pattern (e.g., *.exe, virus.*, *.doc)
        /// </summary>
        private bool IsValidFilePattern(string pattern)
        {
            // Null, empty and whitespace-only patterns are invalid.
            if (string.IsNullOrWhiteSpace(pattern))
                return false;

            // Extension patterns need at least one character after '*.' and no further asterisk:
            // '*.exe' passes, while '*.' and '*.a*' fail.
            if (pattern.StartsWith("*."))
                return pattern.Length > 2 && !pattern.Substring(2).Contains("*");

            // Other patterns allow at most one asterisk anywhere: 'virus.*' passes, while 'a*b*'
            // and '**' fail.
            if (pattern.Contains("*"))
            {
                int asteriskCount = pattern.Count(c => c == '*');
                return asteriskCount == 1;
            }

            // Patterns without an asterisk, such as a plain file name, are accepted as they are;
            // no other characters are checked.
            return true;
        }

        /// <summary>
        /// Resolves a user identifier: converts an email address to a SID on domain installations
        /// </summary>
        private string ResolveUserIdentifier(string userIdentifier)
        {
            // Null or empty input is returned unchanged. MapToEntity already drops blank entries
            // before calling.
            if (string.IsNullOrEmpty(userIdentifier))
                return userIdentifier;

            try
            {
                // Check if this is a domain installation
                var installType = _remotingHelper.GetInstallTypeEnum();
                // Every install type other than NonDomain is treated as a domain install.
                bool isDomainInstall = installType != InstallType.NonDomain;

                if (!isDomainInstall)
                {
                    // Non-domain: User ID is the email address itself
                    return userIdentifier;
                }

                // Domain installation: Try to find SID by email address
                if (userIdentifier.Contains("@"))
                {
                    // Only identifiers containing '@' are looked up. Anything else, such as a
                    // value that is already a SID, passes through unchanged.
                    try
                    {
                        // FindUser is called with empty search text and 0. Each entry is read as a
                        // string array, with index 2 taken as the email and index 4 as the SID,
                        // and the SID of the first case-insensitive email match is returned.
                        var userList = _remotingHelper.FindUser("", 0);
                        if (userList != null && userList.Count > 0)
                        {
                            foreach (var userEntry in userList)
                            {
                                // An entry that is not a string array or has fewer than five
                                // elements throws here. The inner catch turns that into returning
                                // the input unchanged.
                                var user = (string[])userEntry;
                                string userEmail = user[2];
                                string userSid = user[4];

                                if (string.Equals(userEmail, userIdentifier, StringComparison.OrdinalIgnoreCase))
                                {
                                    return userSid;
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // Fall through and return the original identifier
                    }
                }

                // If we couldn't find the SID, return the original
                return userIdentifier;
            }
            catch (Exception)
            {
                // Any failure, including reading the install type, falls back to the original
                // identifier. IsValidUser then decides whether it is kept.
                return userIdentifier;
            }
        }

        private AttachmentFilteringRuleDetailModel MapToModel(AttachmentFiltering entity)
        {
            // Null maps to null, but every caller in this controller passes a rule that was found
            // or just built.
            if (entity == null) return null;

            // Both lists start empty, so a rule without attachments or users serializes as empty
            // arrays rather than null.
            var model = new AttachmentFilteringRuleDetailModel
            {
                Id = entity.ID,
                DisplayName = entity.DisplayName,
                Enabled = entity.Enabled,
                Priority = entity.Priority,
                CheckInbound = entity.CheckInbound,
                CheckOutbound = entity.CheckOutbound,
                ScanInternal = entity.ScanInternal,
                ScanFtpHttp = entity.ScanFtpHttp,
                MaxAttachSize = entity.MaxAttachmentSize,
                CheckSize = entity.CheckSize,
                CheckFileTypeSize = entity.CheckFileTypeSize,
                MaxFileTypeSize = entity.MaxFileTypeSize,
                AttcheckMode = entity.AttachmentCheckingMode,
                CheckAttachEx = entity.CheckAttachEx,
                CheckType = entity.CheckType,
                ActionType = entity.ActionType,
                Block = entity.Block,
                AutoSanitize = entity.AutoSanitize,
                NotifyUser = entity.NotifyUser,
                NotifyManager = entity.NotifyManager,
                Log = entity.Log,
                LogFile = entity.LogFile,
                MoveToFolder = entity.MoveToFolder,
                ExcludeUsers = entity.ExcludeUsers,
                FileTypes = new List<string>(),
                Users = new List<string>()
            };

            // Parse file types from AttachmentList
            if (entity.AttachmentList != null)
            {
                // Each stored attachment contributes its Item text as one file type pattern, in
                // stored order.
                foreach (var attachment in entity.AttachmentList)
                {
                    model.FileTypes.Add(attachment.Item);
                }
            }

            // Parse users and convert SIDs to email addresses
            if (entity.Users != null)
            {
                // The install type is read once per rule that has users. This call is not guarded,
                // so a remoting failure escapes MapToModel into the action's catch.
                var installType = _remotingHelper.GetInstallTypeEnum();
                bool isDomainInstall = installType != InstallType.NonDomain;

                foreach (var user in entity.Users)
                {
                    if (isDomainInstall)
                    {
                        // Convert SID to email
                        string resolvedEmail = ReverseResolveUserToEmail(user.UserID);
                        // On domain installs each stored ID is turned back into an email. When
                        // that yields nothing the raw stored ID is shown, so Users can mix emails
                        // and SIDs.
                        if (!string.IsNullOrWhiteSpace(resolvedEmail))
                        {
                            model.Users.Add(resolvedEmail);
                        }
                        else
                        {
                            // If we can't resolve, show the SID as-is
                            model.Users.Add(user.UserID);
                        }
                    }
                    else
                    {
                        // Non-domain: User ID is already the email
                        model.Users.Add(user.UserID);
                    }
                }
            }

            return model;
        }

        private AttachmentFiltering MapToEntity(AttachmentFilteringRuleDetailModel model)
        {
            // Null maps to null. The actions reject null bodies before mapping.
            if (model == null) return null;

            // A null model Id gets a new braced GUID; an empty string is kept as it is.
            var entity = new AttachmentFiltering
            {
                ID = model.Id ?? Guid.NewGuid().ToString("B"),
                DisplayName = model.DisplayName,
                Enabled = model.Enabled,
                Priority = model.Priority,
                CheckInbound = model.CheckInbound,
                CheckOutbound = model.CheckOutbound,
                ScanInternal = model.ScanInternal,
                ScanFtpHttp = model.ScanFtpHttp,
                MaxAttachmentSize = model.MaxAttachSize,
                CheckSize = model.CheckSize,
                CheckFileTypeSize = model.CheckFileTypeSize,
                MaxFileTypeSize = model.MaxFileTypeSize,
                AttachmentCheckingMode = model.AttcheckMode,
                CheckAttachEx = model.CheckAttachEx,
                CheckType = model.CheckType,
                ActionType = model.ActionType,
                Block = model.Block,
                AutoSanitize = model.AutoSanitize,
                NotifyUser = model.NotifyUser,
                NotifyManager = model.NotifyManager,
                Log = model.Log,
                LogFile = model.LogFile,
                MoveToFolder = model.MoveToFolder,
                ExcludeUsers = model.ExcludeUsers,
                AttachmentList = new List<AFAttachment>(),
                Users = new List<RuleUsers>()
            };

            // Add attachments with RuleDisplayName set to the rule's DisplayName
            if (model.FileTypes != null)
            {
                // Each attachment row takes the display name from the model, so after a rename the
                // rows are built with the new name.
                foreach (var fileType in model.FileTypes)
                {
                    entity.AttachmentList.Add(new AFAttachment
                    {
                        Item = fileType,
                        RuleDisplayName = model.DisplayName
                    });
                }
            }

            // Add users with resolved identifiers (email -> SID conversion)
            if (model.Users != null)
            {
                // Users that fail validation are skipped. A lookup error other than user-not-found
                // propagates out of IsValidUser and aborts the whole create or update.
                foreach (var userIdentifier in model.Users)
                {
                    // Blank user entries are dropped before any lookup.
                    if (!string.IsNullOrWhiteSpace(userIdentifier))
                    {
                        // On domain installs an email is turned into a SID. The original text is
                        // passed along too, so IsValidUser receives both.
                        string resolvedUserId = ResolveUserIdentifier(userIdentifier);

                        // Validate that we have a valid user identifier before adding
                        if (IsValidUser(resolvedUserId, userIdentifier))
                        {
                            // User rows point at entity.ID as it is at this moment, so a later
                            // change to entity.ID does not reach them.
                            entity.Users.Add(new RuleUsers
                            {
                                UserID = resolvedUserId,
                                RuleType = "attachauth", // Use correct rule type for attachment filtering
                                RuleID = entity.ID
                            });
                        }
                        // Silently skip invalid users to avoid breaking rule creation
                    }
                }
            }

            return entity;
        }

        /// <summary>
        /// Converts a user ID (SID or email) back to an email address for display in the API
        /// </summary>
        /// <param name="userID">The user ID (SID in domain, email in non-domain)</param>
        /// <returns>Email address or null if cannot be resolved</returns>
        private string ReverseResolveUserToEmail(string userID)
        {
            // Blank IDs resolve to null, which MapToModel treats as unresolved.
            if (string.IsNullOrWhiteSpace(userID))
                return null;

            try
            {
                // Check if this is a domain installation
                var installType = _remotingHelper.GetInstallTypeEnum();
                bool isDomainInstall = installType != InstallType.NonDomain;

                if (isDomainInstall)
                {
                    // Domain installation: userID is a SID, resolve it to email
                    try
                    {
                        // ResolveUser returns a display string for the SID. The email is first
                        // taken from a parenthesised group in it and, failing that, from a user
                        // search on the whole string.
                        string displayName = _remotingHelper.ResolveUser(userID);

                        if (!string.IsNullOrWhiteSpace(displayName))
                        {
                            // Extract an email address given in parentheses within the display name
                            string email = ExtractEmailFromDisplayName(displayName);

                            if (!string.IsNullOrWhiteSpace(email))
                            {
                                return email;
                            }

                            // If we couldn't extract email, try searching for the display name
                            email = FindEmailByDisplayName(displayName);

                            if (!string.IsNullOrWhiteSpace(email))
                            {
                                return email;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // Silent fail, return null - fallback to userID display
                    }
                }
                else
                {
                    // Non-domain installation: look up the email in the SMTP user list
                    using (var dbHandler = new CSmtpUser_DBHandler())
                    {
                        // On non-domain installs the SMTP user store is asked for the email. If
                        // Init fails, the method falls through to null.
                        if (dbHandler.Init(_dbPath))
                        {
                            string email = dbHandler.GetUserEmail(userID);
                            if (!string.IsNullOrWhiteSpace(email))
                            {
                                return email;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Silent fail, return null
            }

            // Null covers every failure path, since all exceptions above are swallowed.
            return null; // Could not resolve to email
        }

        /// <summary>
        /// Extracts an email address enclosed in parentheses from a ResolveUser display name
        /// </summary>
        /// <param name="displayName">The display name returned by ResolveUser</param>
        /// <returns>Email address if found, otherwise null</returns>
        private string ExtractEmailFromDisplayName(string displayName)
        {
            if (string.IsNullOrWhiteSpace(displayName))
                return null;

            try
            {
                // Scans parenthesised groups left to right and returns the first whose trimmed
                // content has '@' and '.' and no space. In a name with a '(Sales)' group followed
                // by a group holding an address, the first is skipped and the second is returned.
                int searchStart = 0;
                while (true)
                {
                    int openParen = displayName.IndexOf('(', searchStart);
                    if (openParen == -1)
                        break;

                    // The closing parenthesis is searched from the opening one and nesting is not
                    // tracked: '(a (b) c)' yields the candidate 'a (b', which the space rule then
                    // rejects.
                    int closeParen = displayName.IndexOf(')', openParen);
                    if (closeParen == -1)
                        break;

                    string candidate = displayName.Substring(openParen + 1, closeParen - openParen - 1).Trim();

                    if (candidate.Contains("@") && candidate.Contains(".") && !candidate.Contains(" "))
                    {
                        return candidate;
                    }

                    // Resumes after this group. An unmatched '(' ends the scan.
                    searchStart = closeParen + 1;
                }
            }
            catch (Exception)
            {
                // Silent fail - cannot extract email from this display name
            }

            return null;
        }

        /// <summary>
        /// Finds an email address by searching AD using the display name
        /// </summary>
        /// <param name="displayName">The display name to search for</param>
        /// <returns>Email address if found, otherwise null</returns>
        private string FindEmailByDisplayName(string displayName)
        {
            if (string.IsNullOrWhiteSpace(displayName))
                return null;

            try
            {
                // Searches with the whole display name and inspects only the first returned entry.
                var allUsers = _remotingHelper.FindUser(displayName, 0);

                if (allUsers != null && allUsers.Count > 0)
                {
                    // Look for any email addresses in the first returned entry
                    var userArray = (string[])allUsers[0];

                    // Returns the first element containing both '@' and '.', at any index, unlike
                    // ResolveUserIdentifier, which reads only index 2.
                    for (int i = 0; i < userArray.Length; i++)
                    {
                        string value = userArray[i];

                        if (!string.IsNullOrWhiteSpace(value) && value.Contains("@") && value.Contains("."))
                        {
                            return value;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Silent fail - could not find email by display name
            }

            return null;
        }

        /// <summary>
        /// Validates that a user identifier can actually be resolved to a real user.
        /// This prevents invalid rules from being created.
        /// </summary>
        private bool IsValidUser(string resolvedUserId, string originalUserId)
        {
            // Blank resolved IDs are never valid. originalUserId is not used by any of the checks
            // below.
            if (string.IsNullOrWhiteSpace(resolvedUserId))
                return false;

            try
            {
                // Check if this is a domain installation
                var installType = _remotingHelper.GetInstallTypeEnum();
                bool isDomainInstall = installType != InstallType.NonDomain;

                if (isDomainInstall)
                {
                    // Domain installation: resolvedUserId should be a SID
                    try
                    {
                        // Try to resolve the SID - if this fails, the user doesn't exist
                        string displayName = _remotingHelper.ResolveUser(resolvedUserId);

                        // If ResolveUser returns a non-empty string, the user exists
                        if (!string.IsNullOrWhiteSpace(displayName))
                        {
                            // A non-blank display name from ResolveUser is taken as proof the user
                            // exists. On domain installs, an email that could not be turned into a
                            // SID is checked as given.
                            return true;
                        }

                        // Empty display name means user not found
                        return false;
                    }
                    catch (UserNotFoundException)
                    {
                        // ResolveUser throws this when the user doesn't exist; other lookup errors reach the caller
                        return false;
                    }
                }
                else
                {
                    // Non-domain installation: Check if the email/username exists in SmtpUserList
                    using (var dbHandler = new CSmtpUser_DBHandler())
                    {
                        // Non-domain check: the resolved ID must map to a non-blank user ID in the
                        // SMTP user store. If Init fails, every user is rejected.
                        if (dbHandler.Init(_dbPath))
                        {
                            string resolvedCheck = dbHandler.GetUserID(resolvedUserId);
                            return !string.IsNullOrWhiteSpace(resolvedCheck);
                        }
                        return false;
                    }
                }
            }
            catch (Exception)
            {
                // Other exceptions, including failures reading the install type, propagate through
                // MapToEntity to the calling action, which answers 500.
                throw;
            }
        }

        #endregion
    }
}
