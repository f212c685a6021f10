// Stand-in for the PickupSM COM server (LandetroPSM.exe, CLSID C0CECEB5-4132-411A-861E-3E2BB044F154).
// What it really does here: SubmitPickupStream(Ex) reads the message from the stream and writes it as an
// .eml file into the SMTP pickup folder (or the replay folder when the bag asks for it), with the
// envelope (sender, recipients) as X-Sender/X-Receiver lines in front, the form an SMTP pickup folder takes.
// The folders come from the app settings PickupDirectoryPath and ReplayDirectoryPath; the Exchange
// platform (GetProp ".../platform/modexch") from the app setting ModExch.
// Not done: add-ticket and use-alk (the real server asks the ticket/licence services for them).
using System;
using System.Configuration;
using System.IO;
using System.Runtime.InteropServices.ComTypes;
using System.Text;

namespace PickupSMLib
{
	public interface IPickupSubmitter
	{
		void Init(IPropertyBag pBag);
		void Uninit(IPropertyBag pBag);
		void SubmitPickupStream(IPropertyBag pBag, object pSrcStream);
		void SubmitPickupStreamEx(IPropertyBag pBag, object pSrcStream);
		void RefreshContext(IPropertyBag pBag);
		void GetProp(string pszPropName, ref object pVar);
	}

	/// <summary>The coclass interface of the type library.</summary>
	public interface PickupSubmitter : IPickupSubmitter
	{
	}

	public class PickupSubmitterClass : IPickupSubmitter, PickupSubmitter
	{
		const string PROP = "http://schemas.landetro.com/selranix/psm/";

		string pickupDir;
		string replayDir;
		int modExch;

		public void Init(IPropertyBag pBag)
		{
			RefreshContext(pBag);
		}

		public void Uninit(IPropertyBag pBag)
		{
			pickupDir = null;
		}

		public void RefreshContext(IPropertyBag pBag)
		{
			string pickup = ConfigurationManager.AppSettings["PickupDirectoryPath"];
			if (string.IsNullOrEmpty(pickup))
				throw new InvalidOperationException("PickupSM: the app setting PickupDirectoryPath (SMTP pickup folder) is not set");
			pickupDir = Path.GetFullPath(pickup);
			string replay = ConfigurationManager.AppSettings["ReplayDirectoryPath"];
			replayDir = string.IsNullOrEmpty(replay) ? pickupDir : Path.GetFullPath(replay);
			modExch = Convert.ToInt32(ConfigurationManager.AppSettings["ModExch"] ?? "0");
		}

		public void GetProp(string pszPropName, ref object pVar)
		{
			if (string.Equals(pszPropName, PROP + "platform/modexch", StringComparison.OrdinalIgnoreCase))
				pVar = modExch;
			else
				throw new ArgumentException("PickupSM: unknown property " + pszPropName, "pszPropName");
		}

		public void SubmitPickupStream(IPropertyBag pBag, object pSrcStream)
		{
			SubmitPickupStreamEx(pBag, pSrcStream);
		}

		public void SubmitPickupStreamEx(IPropertyBag pBag, object pSrcStream)
		{
			if (pickupDir == null)
				throw new InvalidOperationException("PickupSM: not initialized");

			string receivers = Convert.ToString(Get(pBag, PROP + "recipients/receivers", ""));
			string sender = Convert.ToString(Get(pBag, PROP + "recipients/sender", ""));
			bool replay = Convert.ToInt32(Get(pBag, PROP + "operations/replaypickupdir", 0)) != 0;
			bool dotStuffing = Convert.ToInt32(Get(pBag, PROP + "operations/add-dotstuffing", 0)) != 0;

			string[] rcpts = receivers.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
			if (rcpts.Length == 0)
				throw new ArgumentException("PickupSM: the message has no recipients");

			byte[] message = ReadAll(pSrcStream);
			if (dotStuffing)
				message = StuffDots(message);

			string dir = replay ? replayDir : pickupDir;
			Directory.CreateDirectory(dir);
			string name = Guid.NewGuid().ToString("N");
			string tmp = Path.Combine(dir, name + ".tmp");
			using (FileStream fs = new FileStream(tmp, FileMode.CreateNew, FileAccess.Write))
			{
				StringBuilder envelope = new StringBuilder();
				envelope.Append("X-Sender: ").Append(sender.Trim()).Append("\r\n");
				foreach (string r in rcpts)
					envelope.Append("X-Receiver: ").Append(r.Trim()).Append("\r\n");
				byte[] head = Encoding.ASCII.GetBytes(envelope.ToString());
				fs.Write(head, 0, head.Length);
				fs.Write(message, 0, message.Length);
			}
			// the pickup service takes only complete files
			File.Move(tmp, Path.Combine(dir, name + ".eml"));
		}

		static object Get(IPropertyBag bag, string name, object dflt)
		{
			PropertyHolder holder = bag as PropertyHolder;
			if (holder != null)
				return holder.Get(name, dflt);
			try
			{
				object v;
				bag.Read(name, out v, null);
				return v;
			}
			catch (ArgumentException)
			{
				return dflt;
			}
		}

		static byte[] ReadAll(object src)
		{
			MemoryStream ms = new MemoryStream();
			IStream istm = src as IStream;
			if (istm == null)
				throw new ArgumentException("PickupSM: the source is not a stream", "pSrcStream");
			byte[] buf = new byte[0x10000];
			IntPtr pRead = System.Runtime.InteropServices.Marshal.AllocHGlobal(sizeof(int));
			try
			{
				while (true)
				{
					istm.Read(buf, buf.Length, pRead);
					int read = System.Runtime.InteropServices.Marshal.ReadInt32(pRead);
					if (read <= 0)
						break;
					ms.Write(buf, 0, read);
				}
			}
			finally
			{
				System.Runtime.InteropServices.Marshal.FreeHGlobal(pRead);
			}
			return ms.ToArray();
		}

		/// <summary>SMTP dot stuffing: a line that starts with '.' gets a second one.</summary>
		static byte[] StuffDots(byte[] data)
		{
			MemoryStream ms = new MemoryStream(data.Length + 16);
			bool lineStart = true;
			foreach (byte b in data)
			{
				if (lineStart && b == (byte)'.')
					ms.WriteByte((byte)'.');
				ms.WriteByte(b);
				lineStart = b == (byte)'\n';
			}
			return ms.ToArray();
		}
	}
}
