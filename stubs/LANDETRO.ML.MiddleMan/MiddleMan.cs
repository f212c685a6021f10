// Stand-in for the native MiddleMan queue library (MiddleManRx, MiddleManRxRecovery, MiddleManTx):
// transactional item queues between the scanning side (producers, Tx) and the services that act on
// items (Rx). What it really does here: a queue is a folder under the MiddleMan folder named by the
// queue name base (settings from the bag: MidManDir, qname_base, qname_recovery); each item is one
// XML file of its properties. Tx writes an item file into the queue folder. Rx takes the oldest item
// out of the queue into its in-flight folder (the receive transaction); commit deletes it, abort
// writes the item's properties back and moves it to the failed folder (<base>.failed) or, with 0,
// back where it came from. Items that an earlier run left in flight are moved to the recovery folder
// (<base>.<qname_recovery>) when Rx starts, and MiddleManRxRecovery hands them out again.
// Not done: spreading over several queues (NumQueues), the queue logs and the registry root.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Xml;

namespace LANDETRO.ML.MiddleMan
{
	public interface IMiddleManRxMessage
	{
		void ReceiveTransBegin();
		void ReceiveTransCommit();
		void ReceiveTransAbort(int toFailedQueue);
	}

	public interface IMiddleManRx
	{
		void Init(IPropertyBag pBag);
		/// <summary>Waits for the next item; null once StopWaitOnQueue was called.</summary>
		IMiddleManRxMessage StartWaitOnQueue();
		void StopWaitOnQueue();
		void Uninit();
	}

	public interface IMiddleManRxRecovery
	{
		void Init(IPropertyBag pBag);
		void Reset();
		/// <summary>The next item left in flight by an earlier run; null when there is none.</summary>
		IMiddleManRxMessage GetNext();
		void Uninit();
	}

	public interface IMiddleManTx
	{
		void Init(IPropertyBag pBag);
		void SubmitItem(IPropertyBag pItem, object pReserved);
	}

	/// <summary>The folders of one queue, from the settings in the bag.</summary>
	internal class QueueFolders
	{
		internal readonly string Queue, InFlight, Recovery, Failed;

		internal QueueFolders(IPropertyBag bag)
		{
			Dictionary<string, object> settings = PropertyHolder.ReadAll(bag);
			object dir, name, recovery;
			if (!settings.TryGetValue(MEC.ItemSchema.LANDETRO_PROPID_MiddleManFolder, out dir) || !settings.TryGetValue(MEC.ItemSchema.LANDETRO_PROPID_QueueNameBase, out name))
				throw new ArgumentException("The MiddleMan folder and the queue name are required", "bag");
			if (!settings.TryGetValue(MEC.ItemSchema.LANDETRO_PROPID_QueueNameRecovery, out recovery))
				recovery = "recovery";
			string basePath = Path.Combine(dir.ToString(), name.ToString());
			Queue = basePath;
			InFlight = basePath + ".inflight";
			Recovery = basePath + "." + recovery;
			Failed = basePath + ".failed";
			foreach (string folder in new[] { Queue, InFlight, Recovery, Failed })
				Directory.CreateDirectory(folder);
		}

		/// <summary>Item files in arrival order (names start with the submit time).</summary>
		internal static string[] Items(string folder)
		{
			string[] files = Directory.GetFiles(folder, "*.item");
			Array.Sort(files, StringComparer.Ordinal);
			return files;
		}
	}

	/// <summary>A received item: its properties, and the file that holds it while it is in flight.</summary>
	public class MiddleManRxMessage : PropertyHolder, IMiddleManRxMessage, SelraNix.ML.MiddleMan.IMiddleManRxMessage
	{
		string path;
		readonly string home, failed;

		internal MiddleManRxMessage(string path, string home, string failed)
		{
			this.path = path;
			this.home = home;
			this.failed = failed;
			ItemFile.Load(path, this);
		}

		public void ReceiveTransBegin()
		{
		}

		public void ReceiveTransCommit()
		{
			File.Delete(path);
		}

		public void ReceiveTransAbort(int toFailedQueue)
		{
			ItemFile.Save(this, path);
			string to = Path.Combine(toFailedQueue != 0 ? failed : home, Path.GetFileName(path));
			if (to != path)
				File.Move(path, to);
			path = to;
		}
	}

	public class MiddleManRxClass : IMiddleManRx
	{
		QueueFolders folders;
		readonly ManualResetEvent stop = new ManualResetEvent(false);

		public void Init(IPropertyBag pBag)
		{
			folders = new QueueFolders(pBag);
			// what a run before this one left in flight goes to recovery
			foreach (string file in QueueFolders.Items(folders.InFlight))
				File.Move(file, Path.Combine(folders.Recovery, Path.GetFileName(file)));
			stop.Reset();
		}

		public IMiddleManRxMessage StartWaitOnQueue()
		{
			while (!stop.WaitOne(0))
			{
				foreach (string file in QueueFolders.Items(folders.Queue))
				{
					string taken = Path.Combine(folders.InFlight, Path.GetFileName(file));
					try
					{
						File.Move(file, taken);
					}
					catch (IOException)
					{
						continue; // another receiver took it
					}
					return new MiddleManRxMessage(taken, folders.Queue, folders.Failed);
				}
				stop.WaitOne(200);
			}
			return null;
		}

		public void StopWaitOnQueue()
		{
			stop.Set();
		}

		public void Uninit()
		{
			stop.Set();
		}
	}

	public class MiddleManRxRecoveryClass : IMiddleManRxRecovery
	{
		QueueFolders folders;
		readonly Queue<string> pending = new Queue<string>();

		public void Init(IPropertyBag pBag)
		{
			folders = new QueueFolders(pBag);
		}

		public void Reset()
		{
			lock (pending)
			{
				pending.Clear();
				foreach (string file in QueueFolders.Items(folders.Recovery))
					pending.Enqueue(file);
			}
		}

		public IMiddleManRxMessage GetNext()
		{
			lock (pending)
			{
				while (pending.Count > 0)
				{
					string file = pending.Dequeue();
					if (File.Exists(file))
						return new MiddleManRxMessage(file, folders.Recovery, folders.Failed);
				}
				return null;
			}
		}

		public void Uninit()
		{
			lock (pending)
				pending.Clear();
		}
	}

	public class MiddleManTxClass : IMiddleManTx
	{
		QueueFolders folders;

		public void Init(IPropertyBag pBag)
		{
			folders = new QueueFolders(pBag);
		}

		/// <summary>Puts the item (all properties of the bag) at the end of the queue.</summary>
		public void SubmitItem(IPropertyBag pItem, object pReserved)
		{
			if (folders == null)
				throw new InvalidOperationException("MiddleManTx is not initialized");
			string name = DateTime.UtcNow.Ticks.ToString("D19") + "-" + Guid.NewGuid().ToString("N") + ".item";
			string temp = Path.Combine(folders.Queue, name + ".tmp");
			ItemFile.Save(pItem, temp);
			File.Move(temp, Path.Combine(folders.Queue, name));
		}
	}

	/// <summary>
	/// The item file: &lt;item&gt;&lt;p n="name" t="type"&gt;value&lt;/p&gt;...&lt;/item&gt;, where the type is a
	/// TypeCode name, "Bytes" (base64) or "Array:TypeCode" with one &lt;v&gt; per element.
	/// </summary>
	internal static class ItemFile
	{
		internal static void Save(object bag, string path)
		{
			XmlWriterSettings ws = new XmlWriterSettings { Indent = true, CheckCharacters = false };
			using (XmlWriter w = XmlWriter.Create(path, ws))
			{
				w.WriteStartElement("item");
				foreach (KeyValuePair<string, object> p in PropertyHolder.ReadAll(bag))
				{
					w.WriteStartElement("p");
					w.WriteAttributeString("n", p.Key);
					object v = p.Value;
					if (v is byte[])
					{
						w.WriteAttributeString("t", "Bytes");
						w.WriteString(Convert.ToBase64String((byte[])v));
					}
					else if (v is Array)
					{
						w.WriteAttributeString("t", "Array:" + Type.GetTypeCode(v.GetType().GetElementType()));
						foreach (object e in (Array)v)
							w.WriteElementString("v", Text(e));
					}
					else
					{
						w.WriteAttributeString("t", Convert.GetTypeCode(v).ToString());
						w.WriteString(Text(v));
					}
					w.WriteEndElement();
				}
				w.WriteEndElement();
			}
		}

		internal static void Load(string path, PropertyHolder into)
		{
			XmlDocument doc = new XmlDocument();
			using (XmlReader r = XmlReader.Create(path, new XmlReaderSettings { CheckCharacters = false }))
				doc.Load(r);
			foreach (XmlElement p in doc.DocumentElement.SelectNodes("p"))
			{
				string t = p.GetAttribute("t");
				object v;
				if (t == "Bytes")
					v = Convert.FromBase64String(p.InnerText);
				else if (t.StartsWith("Array:"))
				{
					TypeCode code = (TypeCode)Enum.Parse(typeof(TypeCode), t.Substring(6));
					XmlNodeList items = p.SelectNodes("v");
					Array a = Array.CreateInstance(code == TypeCode.Object ? typeof(object) : Type.GetType("System." + code), items.Count);
					for (int i = 0; i < items.Count; i++)
						a.SetValue(Value(code, items[i].InnerText), i);
					v = a;
				}
				else
					v = Value((TypeCode)Enum.Parse(typeof(TypeCode), t), p.InnerText);
				into.Write(p.GetAttribute("n"), ref v);
			}
		}

		static string Text(object v)
		{
			if (v is DateTime)
				return XmlConvert.ToString((DateTime)v, XmlDateTimeSerializationMode.RoundtripKind);
			return Convert.ToString(v, CultureInfo.InvariantCulture);
		}

		static object Value(TypeCode code, string text)
		{
			switch (code)
			{
				case TypeCode.Empty:
				case TypeCode.DBNull:
					return null;
				case TypeCode.DateTime:
					return XmlConvert.ToDateTime(text, XmlDateTimeSerializationMode.RoundtripKind);
				case TypeCode.Object:
					return text;
				default:
					return Convert.ChangeType(text, code, CultureInfo.InvariantCulture);
			}
		}
	}
}
