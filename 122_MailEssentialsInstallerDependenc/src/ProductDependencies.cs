/*
 * Loads a dependency file and, for each dependency, gates its detector with CanEvaluate before
 * running Evaluate. Detect uses the results to sort dependencies into installed and missing lists,
 * while either Install overload installs dependencies instead. Load must run before Detect or
 * either Install, since they all read _dependencyFile. RebootRequired is only ever set to true, so
 * it accumulates over every install run on this instance.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MailEssentials.Installer.Dependencies.Cfg;
using MailEssentials.Installer.Dependencies.Cfg.Model;
using MailEssentials.Installer.Dependencies.Contracts;
using MailEssentials.Logger;
using MailEssentials.Utilities.Composition;

namespace MailEssentials.Installer.Dependencies
{
    public class ProductDependencies : IProductDependencies
    {
        private static readonly ILoggerEx Log = LogManager.GetLogger("Dependencies");

        /// <summary>
        /// Only Detect fills these lists, and it never clears them, so calling Detect twice lists
        /// each dependency twice. Dependencies whose conditions block evaluation appear in neither
        /// list.
        /// </summary>
        private readonly List<ProductDependency> _installedDependencies = new List<ProductDependency>();
        private readonly List<ProductDependency> _missingDependencies = new List<ProductDependency>();

        private ProductDependencyFile _dependencyFile;

        public bool RebootRequired { get; private set; }

        /// <summary>
        /// The query wraps the live list, so items Detect adds later show up through a query
        /// obtained earlier.
        /// </summary>
        public IQueryable<ProductDependency> MissingDependencies
        {
            get { return _missingDependencies.AsQueryable(); }
        }

        public IQueryable<ProductDependency> InstalledDependencies
        {
            get { return _installedDependencies.AsQueryable(); }
        }


        public void Load(Stream stream)
        {
            _dependencyFile = new ProductDependencyFileReader().Load(stream);
        }

        public void Detect(IContainer container)
        {
            foreach (ProductDependency productDependency in _dependencyFile.Dependencies)
            {
                Log.Info("Evaluating requirement [{0}]", productDependency.Id);
                // CanEvaluate caches its answer on the detector, so a later Install on the same
                // loaded file reuses the first result.
                if (productDependency.Detection.CanEvaluate(container))
                {
                    if (productDependency.Detection.Evaluate(container))
                    {
                        _installedDependencies.Add(productDependency);
                        Log.Info("Evaluating requirement [{0}] ... present", productDependency.Id);
                    }
                    else
                    {
                        _missingDependencies.Add(productDependency);
                        Log.Info(
                            "Evaluating requirement [{0}] ... notpresent [Installable: {1}]",
                            productDependency.Id,
                            productDependency.IsInstallable
                        );
                    }
                }
                else
                {
                    Log.Info("Evaluating requirement [{0}] ... skipped", productDependency.Id);
                }
            }
        }

        /// <summary>
        /// Installs exactly the listed ids in list order, without checking whether they are already
        /// present, installable, or allowed by their conditions.
        /// </summary>
        public bool Install(IContainer container, List<string> installList)
        {
            // ToDictionary throws ArgumentException when two dependencies share an Id.
            var map = _dependencyFile.Dependencies.ToDictionary(x => x.Id);

            foreach (string i in installList)
            {
                if (!map.ContainsKey(i))
                {
                    // An unknown id stops the run at once; commands for earlier ids have already
                    // run and stay applied.
                    return false;
                }

                ProductDependency productDependency = map[i];
                // The first failing command returns false and skips the rest of the list.
                if (!productDependency.InstallCommand.Run(productDependency))
                {
                    return false;
                }

                if (productDependency.InstallCommand.RebootRequired)
                {
                    RebootRequired = true;
                }
            }

            return true;
        }

        /// <summary>
        /// Installs each dependency whose conditions allow evaluation, whose detector reports it
        /// missing, and which is installable. A missing dependency that is not installable is
        /// passed over and does not change the result.
        /// </summary>
        public bool Install(IContainer container)
        {
            foreach (ProductDependency productDependency in _dependencyFile.Dependencies)
            {
                Log.Info("Evaluating requirement [{0}]", productDependency.Id);
                if (productDependency.Detection.CanEvaluate(container))
                {
                    if (productDependency.Detection.Evaluate(container) == false)
                    {
                        if (productDependency.IsInstallable)
                        {
                            Log.Info("Starting installation of [{0}]", productDependency.Id);
                            if (!productDependency.InstallCommand.Run(productDependency))
                            {
                                // Stops at the first failed command; RebootRequired may already be
                                // true from commands that ran earlier.
                                return false;
                            }

                            if (productDependency.InstallCommand.RebootRequired)
                            {
                                RebootRequired = true;
                            }
                        }
                    }
                }
                else
                {
                    Log.Info("Evaluating requirement [{0}] ... skipped", productDependency.Id);
                }
            }

            // Also true when nothing needed installing.
            return true;
        }

        public void Load(string path)
        {
            _dependencyFile = new ProductDependencyFileReader().Load(path);
        }
    }
}
