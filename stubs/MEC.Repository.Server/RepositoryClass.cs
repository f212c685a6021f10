// Stand-in for the native repository COM server (coclass RepositoryClass of the MEC.Repository interop), to which
// the auto-update publisher (025) hands a component's new version. What it really does here: Publish(ID, bag)
// copies the files of the bag's srcfolder into the repository folder of the component, <repository>/<ID>/, which
// it replaces as a whole (the new files are laid beside it first), and keeps the bag's erpcounter, when given, in
// <repository>/<ID>.erpcounter. The repository folder is the app setting RepositoryPath, else Repository/ in the
// application's folder. Not done: the sinks that engines register (IRepositoryRegister) and the erplevel answer.
using System;
using System.Configuration;
using System.IO;

namespace MEC.Repository
{
	public class RepositoryClass : IRepository
	{
		const string NAMESPACE = "http://schemas.landetro.com/selranix/repository/";

		public void Publish(string ID, IPropertyBag Data)
		{
			if (string.IsNullOrEmpty(ID))
				throw new ArgumentException("No repository id", "ID");
			object src = null;
			Data.RemoteRead(NAMESPACE + "srcfolder", ref src, null, 0, null);
			if (!Directory.Exists((string)src))
				throw new DirectoryNotFoundException("The folder to publish is missing: " + src);

			string root = ConfigurationManager.AppSettings["RepositoryPath"];
			if (string.IsNullOrEmpty(root))
				root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Repository");
			string target = Path.Combine(root, ID), fresh = target + ".new";
			if (Directory.Exists(fresh))
				Directory.Delete(fresh, true);
			Directory.CreateDirectory(fresh);
			foreach (string file in Directory.GetFiles((string)src))
				File.Copy(file, Path.Combine(fresh, Path.GetFileName(file)));
			if (Directory.Exists(target))
				Directory.Delete(target, true);
			Directory.Move(fresh, target);

			object erp = null;
			try
			{
				Data.RemoteRead(NAMESPACE + "erpcounter", ref erp, null, 0, null);
			}
			catch (System.Runtime.InteropServices.COMException)
			{
				return; // no erp counter given
			}
			File.WriteAllText(target + ".erpcounter", Convert.ToString(erp));
		}
	}
}
