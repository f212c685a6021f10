using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace MEC.Configuration
{
	/// <summary>
	/// Host and port checks of the multi-node setup.
	/// </summary>
	public partial class RemotingHelper
	{
		private const int ConnectTimeoutMs = 5000;

		public bool IsMachinesTheSame(string hostNameOrAddressA, string hostNameOrAddressB)
		{
			if (string.IsNullOrWhiteSpace(hostNameOrAddressA) || string.IsNullOrWhiteSpace(hostNameOrAddressB))
				return false;
			if (string.Equals(hostNameOrAddressA.Trim(), hostNameOrAddressB.Trim(), StringComparison.OrdinalIgnoreCase))
				return true;
			if (IsLocalMachine(hostNameOrAddressA) && IsLocalMachine(hostNameOrAddressB))
				return true;
			try
			{
				IPAddress[] a = Dns.GetHostAddresses(hostNameOrAddressA.Trim());
				IPAddress[] b = Dns.GetHostAddresses(hostNameOrAddressB.Trim());
				return a.Any(ip => b.Contains(ip));
			}
			catch (Exception ex)
			{
				Log.Info("IsMachinesTheSame: {0} / {1}: {2}", hostNameOrAddressA, hostNameOrAddressB, ex.Message);
			}
			return false;
		}

		public bool IsLocalMachine(string hostNameOrAddress)
		{
			if (string.IsNullOrWhiteSpace(hostNameOrAddress))
				return false;
			string host = hostNameOrAddress.Trim();
			if (host.Equals("localhost", StringComparison.OrdinalIgnoreCase)
				|| host.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase)
				|| host.Equals(Dns.GetHostName(), StringComparison.OrdinalIgnoreCase))
				return true;
			try
			{
				IPAddress[] local = NetworkInterface.GetAllNetworkInterfaces()
					.SelectMany(n => n.GetIPProperties().UnicastAddresses)
					.Select(u => u.Address).ToArray();
				foreach (IPAddress ip in Dns.GetHostAddresses(host))
				{
					if (IPAddress.IsLoopback(ip) || local.Contains(ip))
						return true;
				}
			}
			catch (Exception ex)
			{
				Log.Info("IsLocalMachine: {0}: {1}", host, ex.Message);
			}
			return false;
		}

		/// <summary>True when nothing listens on the given TCP port of this machine (a listener can take it).</summary>
		public bool IsTCPPortAvailable(int port)
		{
			TcpListener listener = null;
			try
			{
				listener = new TcpListener(IPAddress.Any, port);
				listener.Start();
				return true;
			}
			catch (Exception ex)
			{
				Log.Info("IsTCPPortAvailable: port {0}: {1}", port, ex.Message);
				return false;
			}
			finally
			{
				if (listener != null)
					listener.Stop();
			}
		}

		/// <summary>
		/// Tests a slave ME from the master: its web address answers with the given administrator
		/// credentials, its configuration port takes connections and, when the quarantine and
		/// reporting services are transferred to it, so does its quarantine port.
		/// </summary>
		public bool TestSlaveSettings(string url, string username, string password, string configPort, string quarPort, bool isTransferToHost)
		{
			try
			{
				Uri uri = new Uri(url);
				if (!IsWebReachable(uri, username, password))
					return false;
				if (!IsPortOpen(uri.Host, configPort))
					return false;
				if (isTransferToHost && !IsPortOpen(uri.Host, quarPort))
					return false;
				return true;
			}
			catch (Exception ex)
			{
				Log.Error("TestSlaveSettings: {0}", ex);
				return false;
			}
		}

		/// <summary>
		/// Tests the quarantine and reporting host the network uses: its quarantine/reporting port and
		/// its configuration port take connections. Without such a host there is nothing to reach.
		/// </summary>
		public bool TestMasterSettings(bool networkHasQuarHost, string quarHost, string port, string username, string password, string configurationPort)
		{
			if (!networkHasQuarHost)
				return true;
			if (string.IsNullOrWhiteSpace(quarHost))
				return false;
			return IsPortOpen(quarHost, port) && IsPortOpen(quarHost, configurationPort);
		}

		private static bool IsPortOpen(string host, string port)
		{
			int p;
			if (string.IsNullOrWhiteSpace(host) || !int.TryParse(port, out p) || p <= 0 || p > 65535)
				return false;
			try
			{
				using (TcpClient client = new TcpClient())
				{
					IAsyncResult ar = client.BeginConnect(host, p, null, null);
					if (!ar.AsyncWaitHandle.WaitOne(ConnectTimeoutMs))
						return false;
					client.EndConnect(ar);
					return client.Connected;
				}
			}
			catch (Exception ex)
			{
				Log.Info("Port {0}:{1} not reachable: {2}", host, port, ex.Message);
				return false;
			}
		}

		private static bool IsWebReachable(Uri uri, string username, string password)
		{
			try
			{
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
				request.Timeout = ConnectTimeoutMs * 2;
				if (!string.IsNullOrEmpty(username))
					request.Credentials = new NetworkCredential(username, password);
				using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
					return (int)response.StatusCode < 400;
			}
			catch (WebException wex)
			{
				Log.Info("{0} not reachable: {1}", uri, wex.Message);
				return false;
			}
		}
	}
}
