/*
 * Tasks that add or remove a virtual directory on a web site, sharing a base class that resolves
 * the siteid switch to a numeric site ID and a site name. Binding the siteid switch runs the site
 * search at once through the property setter, so NumericSiteId and SiteName are already filled by
 * the time Execute runs. Each task owns its own IISVirDir helper and turns the errors the helper
 * reports into IisVdirException.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using mesadmin.Core;
using IISVirtualDirectory;

namespace mesadmin.Tasks
{

    
    /// <summary>
    /// Abstract and without a TaskAttribute, so it is never registered; each concrete task inherits
    /// the vdir and siteid switches it declares.
    /// </summary>
    public abstract class IisVirtualDirectoryTask : ITask
    {

        /// <summary>
        /// Created with each task instance; all site enumeration and directory calls go through it.
        /// </summary>
        protected IISVirDir IisVirtualDirectory = new IISVirDir();


        string _siteId;
        string _siteName;
        string _virtualDirectory;
        int    _numericSiteId;

        public abstract void Execute();

        [TaskParameter("vdir")]
        public string VirtualDirectory
        {
            get { return _virtualDirectory; }
            set { _virtualDirectory = value; }
        }


        [Description("Site ID (numeric, string)")]
        [TaskParameter("siteid")]
        public string SiteId
        {
            get
            {
                return _siteId;
            }
            set
            {
                // A leading # is stripped, so #3 is stored as 3. Argument binding rejects empty
                // values first, so the value it sets here is never null or empty.
                if (value.StartsWith("#"))
                {
                    _siteId = value.Remove(0, 1);
                }
                else
                {
                    _siteId = value;
                }

                // Because verification runs inside the setter, a bad site stops argument binding
                // with an exception before Execute is ever called.
                if (!VerifySiteId())
                {
                    throw new Exception("Could not verify Site ID");
                }
            }

        }

        public string SiteName
        {
            get
            {
                return _siteName;
            }
            set { _siteName = value; }
        }

        /// <summary>
        /// Stays 0 until VerifySiteId finds a match.
        /// </summary>
        public int NumericSiteId
        {
            get { return _numericSiteId; }
            set { _numericSiteId = value; }
        }


        /// <summary>
        /// Returns true on the first site that fits and records the match in NumericSiteId and
        /// SiteName; returns false if none fits.
        /// </summary>
        protected bool VerifySiteId()
        {
            bool bSearchBySiteId = true;

            bool bFound = false;
            
            int numericSiteId;

            // A value that parses as an integer is always treated as an ID, so a site whose name
            // is 42 can only be matched as site ID 42.
            if (!int.TryParse(_siteId, out numericSiteId))
            {
                Trace.TraceWarning("Cannot identify site id [{0}], comparing with site names", SiteId);    
                bSearchBySiteId = false;
            }


            
            // Enum through the sites
            int siteCount = IisVirtualDirectory.EnumWebSites();
            
            int i;
            int actualSiteId;
            string actualSiteName;

            for (i = 0; i < siteCount; i++)
            {
                Trace.TraceInformation("Getting site [{0}]", i);

                // i is the enumeration index from 0 to siteCount - 1, not the site ID; the ID and
                // name come back through the out parameters.
                IisVirtualDirectory.GetNextEnumeratedWebsite(i, out actualSiteId, out actualSiteName);


                Trace.TraceInformation("Site Info for [{0}]: {1} ; '{2}'", i, actualSiteId, actualSiteName);
                

                if (bSearchBySiteId)
                {
                    if (actualSiteId == numericSiteId)
                    {
                        bFound = true;
                    }
                }
                else
                {
                    // Name mode compares the display name fetched for each ID with the stored
                    // value using case-sensitive string.Equals; an empty display name leaves
                    // bFound false.
                    string displayName = IisVirtualDirectory.GetWebsiteName(actualSiteId);

                    Trace.TraceInformation("Site Name [{0}]: {1}", i, displayName);

                    if (!string.IsNullOrEmpty(displayName))
                    {
                        bFound = displayName.Equals(SiteId);
                    }
                }

                if (bFound)
                {
                    Trace.TraceInformation("Site ID verified: #{0}, ID: {1}, Name: {2}", i, actualSiteId, actualSiteName);                    
                    
                    NumericSiteId = actualSiteId;
                    SiteName = actualSiteName;
                    break;
                }

            }

            if (!bFound)
            {
                Trace.TraceError("Cannot identify site id (-siteid): {0})", _siteId);
                return false;
            }

            return true;
        }

    }

    [Task("addIISvdir")]
    [Description("Adds a virtual directory to IIS")]
    public class AddVirtualDirectory : IisVirtualDirectoryTask
    {
        string _path;
        string _appPoolName;

        public AddVirtualDirectory()
        {

        }

        [TaskParameter("path")]
        public string Path
        {
            get { return _path; }
            set { _path = value; }
        }

        [TaskParameter("apppool", Optional = true)]
        public string AppPoolName
        {
            get { return _appPoolName; }
            set { _appPoolName = value; }
        }

        public override void Execute()
        {
            
            // Without an apppool switch, the helper's ApplicationPoolName is left as it was.
            if (!string.IsNullOrEmpty(_appPoolName))
            {
                IisVirtualDirectory.ApplicationPoolName = AppPoolName;
            }

            // An existing directory stops the task before any change is made.
            if (IisVirtualDirectory.VirtualDirExists(NumericSiteId, VirtualDirectory))
            {
                throw IisVdirException.VirtualDirectoryAlreadyExists(this);
            }


            string exception;


            IisVirtualDirectory.CreateVirtualDirectory(
                                                            NumericSiteId,
                                                            VirtualDirectory,
                                                             _path,
                                                             out exception);

            // The helper reports failure through the out string rather than by throwing, and any
            // non-empty text becomes an IisVdirException.
            if (!string.IsNullOrEmpty(exception))
            {
                throw IisVdirException.FailedToCreateVirtualDirectory(this, exception);
            }
            
        }
    }

    [Task("delIISvdir")]
    [Description("Deletes a virtual directory to IIS")]
    public class RemoveVirtualDirectory : IisVirtualDirectoryTask
    {


        string _appPoolName;

        public RemoveVirtualDirectory()
        {

        }

        [TaskParameter("apppool", Optional = true)]
        public string AppPoolName
        {
            get { return _appPoolName; }
            set { _appPoolName = value; }
        }


        public override void Execute()
        {
            // A missing directory is an error, not a no-op, and nothing further is attempted,
            // including the pool deletion.
            if (!IisVirtualDirectory.VirtualDirExists(NumericSiteId, VirtualDirectory))
            {
                Trace.TraceError("Virtual Directory [{0}] does not exist", VirtualDirectory);

                throw IisVdirException.VirtualDirectoryDoesNotExists(this);
            }



            Trace.TraceInformation("Deleting Virtual Directory [{0}] from SiteId [{1}]", VirtualDirectory, SiteId);
            
            string exception;

            IisVirtualDirectory.DeleteVirtualDirectory(
                                NumericSiteId,
                                VirtualDirectory,
                                 out exception);

            if (!string.IsNullOrEmpty(exception))
            {
                throw IisVdirException.FailedToRemoveVirtualDirectory(this, exception);
            }

            Trace.TraceInformation("Deleting Virtual Directory [{0}] from SiteId [{1}] ... ok", VirtualDirectory, SiteId);

            // Pool deletion is optional and happens only after the directory is gone.
            if (string.IsNullOrEmpty(_appPoolName))
            {
                Trace.TraceInformation("Application Pool not specified, skipping AppPool deletion", VirtualDirectory, SiteId);
                return;
            }

            Trace.TraceInformation("Deleting AppPool [{0}] ...", AppPoolName);

            try
            {
                IisVirtualDirectory.DeleteApplicationPool(AppPoolName);
                Trace.TraceInformation("Deleting AppPool [{0}] ... ok", AppPoolName);
            }
            catch (Exception ex)
            {
                Trace.TraceInformation("Deleting AppPool [{0}] ... failed ({1})", AppPoolName, ex.Message);
                // If the pool cannot be deleted, the directory removal above is not undone; the
                // task still fails with the pool error.
                throw IisVdirException.FailedToRemoveAppPool(this, ex);
            }
        }
    }


    
}
