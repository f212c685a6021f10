/*
 * Contract for a set of product dependencies. It is loaded from a stream or a file path, detected
 * and installed with a container, and it exposes missing and installed dependencies as IQueryable
 * sequences.
 */
using System.IO;
using System.Linq;
using MailEssentials.Installer.Dependencies.Cfg.Model;
using MailEssentials.Utilities.Composition;


namespace MailEssentials.Installer.Dependencies.Contracts
{
    public interface IProductDependencies
    {
        void Load(Stream stream);
        void Detect(IContainer container);
        bool Install(MailEssentials.Utilities.Composition.IContainer container);
        void Load(string path);
        IQueryable<ProductDependency> MissingDependencies { get; }
        IQueryable<ProductDependency> InstalledDependencies { get; }
    }
}
