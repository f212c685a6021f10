/*
 * Writes a text report of the machine's network setup to the action's file: host and domain name
 * and NetBIOS node type, then one block per network interface. Each block lists the adapter's
 * identity and state, its DNS, DHCP, unicast, anycast, multicast and gateway addresses, and its
 * IPv4 and IPv6 settings. Cancellation is checked before the file is opened and again before each
 * adapter. The outcome goes to action.Status, and a resource message is added on failure.
 */
using System;
using System.IO;
using System.Net.NetworkInformation;
using System.Threading;
using TroubleShooter.Core.Properties;

namespace TroubleShooter.Core.Actions
{
    /// <summary>
    /// Gets the local machine network diagnostic information
    /// </summary>
    public class Network : IAction
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="Network"/> class.
        /// </summary>
        public Network()
        { }

        /// <summary>
        /// Executes the specified model.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <param name="action">The action.</param>
        /// <param name="ct">The ct.</param>
        public void Execute(ProductModel model, Models.Action action, CancellationToken ct)
        {
            Log.Info("Network Action Action starting <<<");
            // Declared outside the try so the finally block can reach it; it stays null if opening
            // the file throws.
            StreamWriter outFile = null;

            try
            {
                // Because this check comes before the file is opened, a cancel here leaves no new
                // report file.
                ct.ThrowIfCancellationRequested();

                // The StreamWriter constructor creates the file or overwrites an existing one, so
                // a rerun replaces the earlier report.
                using (outFile = new StreamWriter(Path.Combine(model.TargetFolder, action.File)))
                {
                    outFile.WriteLine();
                    outFile.WriteLine("==============================================================================");
                    outFile.WriteLine(Resources.Title_Network);
                    outFile.WriteLine("==============================================================================");
                    outFile.WriteLine();

                    // Host, domain and node type are machine-wide, so they are read once. The
                    // adapter array is a snapshot taken before the loop.
                    IPGlobalProperties adapterProperties = IPGlobalProperties.GetIPGlobalProperties();
                    NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();

                    outFile.WriteLine("Interface information for {0}.{1}", adapterProperties.HostName, adapterProperties.DomainName);
                    outFile.WriteLine("NetBIOS node type: {0}", adapterProperties.NodeType);
                    outFile.WriteLine();

                    foreach (NetworkInterface adapter in adapters)
                    {
                        // On cancellation the using block disposes the writer, and the file keeps
                        // the adapters written so far.
                        ct.ThrowIfCancellationRequested();

                        // The machine name is written again at the top of every adapter block.
                        outFile.WriteLine(StringExt.InfoLine("Machine Name", Environment.MachineName));
                        outFile.WriteLine(StringExt.InfoLine("Name", adapter.Name));
                        outFile.WriteLine(StringExt.InfoLine("Description", adapter.Description));
                        outFile.WriteLine(StringExt.InfoLine("Network Interface Type", adapter.NetworkInterfaceType));
                        outFile.WriteLine(StringExt.InfoLine("Physical Address", adapter.GetPhysicalAddress()));
                        outFile.WriteLine(StringExt.InfoLine("Adapter ID", adapter.Id));
                        outFile.WriteLine(StringExt.InfoLine("Receive only", adapter.IsReceiveOnly));
                        outFile.WriteLine(StringExt.InfoLine("Status", adapter.OperationalStatus));
                        // Speed is the raw NetworkInterface.Speed value, in bits per second.
                        outFile.WriteLine(StringExt.InfoLine("Speed", adapter.Speed));
                        outFile.WriteLine();

                        // All address lists below come from this one properties object. An empty
                        // list writes only its blank separator line.
                        IPInterfaceProperties properties = adapter.GetIPProperties();
                        outFile.WriteLine("PROPERTIES");

                        foreach (var dnsServerAddress in properties.DnsAddresses)
                        {
                            outFile.WriteLine(StringExt.InfoLine("\tDNS Server", dnsServerAddress));
                        }
                        outFile.WriteLine();
                        outFile.WriteLine(StringExt.InfoLine("\tDNS Suffix", properties.DnsSuffix));
                        outFile.WriteLine(StringExt.InfoLine("\tDNS Enabled", properties.IsDnsEnabled));
                        outFile.WriteLine(StringExt.InfoLine("\tDynamic DNS Enabled", properties.IsDynamicDnsEnabled));
                        outFile.WriteLine();

                        foreach (var dhcpServerAddress in properties.DhcpServerAddresses)
                        {
                            outFile.WriteLine(StringExt.InfoLine("\tDHPC Server", dhcpServerAddress));
                        }
                        outFile.WriteLine();

                        foreach (var address in properties.UnicastAddresses)
                        {
                            outFile.WriteLine(StringExt.InfoLine("\tUniCast Address", address.Address));
                        }
                        outFile.WriteLine();

                        foreach (var address in properties.AnycastAddresses)
                        {
                            outFile.WriteLine(StringExt.InfoLine("\tAnyCast Address", address.Address));
                        }
                        outFile.WriteLine();

                        outFile.WriteLine(StringExt.InfoLine("\tSupports multi-cast", adapter.SupportsMulticast));
                        // Multicast addresses are listed only when the adapter supports multicast;
                        // otherwise only the flag line showing False appears.
                        if (adapter.SupportsMulticast)
                        {
                            foreach (var address in properties.MulticastAddresses)
                            {
                                outFile.WriteLine(StringExt.InfoLine("\tMulticast Address", address.Address));
                            }
                        }
                        outFile.WriteLine();

                        foreach (var address in properties.GatewayAddresses)
                        {
                            outFile.WriteLine(StringExt.InfoLine("\tGateway Address", address.Address));
                        }
                        outFile.WriteLine();

                        // The IPv4 heading is written before the null check. An adapter that
                        // claims IPv4 but returns no properties therefore shows the heading
                        // followed by the no-properties line.
                        if (adapter.Supports(NetworkInterfaceComponent.IPv4))
                        {
                            IPv4InterfaceProperties ipv4Data = properties.GetIPv4Properties();
                            outFile.WriteLine("\tIPV4 Properties");
                            if (ipv4Data != null)
                            {
                                outFile.WriteLine(StringExt.InfoLine("\tInterface Index", ipv4Data.Index));
                                outFile.WriteLine(StringExt.InfoLine("\tAutomatic Private Addressing Active", ipv4Data.IsAutomaticPrivateAddressingActive));
                                outFile.WriteLine(StringExt.InfoLine("\tAutomatic Private Addressing Enabled", ipv4Data.IsAutomaticPrivateAddressingEnabled));
                                outFile.WriteLine(StringExt.InfoLine("\tDHCP Enabled", ipv4Data.IsDhcpEnabled));
                                outFile.WriteLine(StringExt.InfoLine("\tForwarding Enabled", ipv4Data.IsForwardingEnabled));
                                outFile.WriteLine(StringExt.InfoLine("\tMTU Size", ipv4Data.Mtu));
                                outFile.WriteLine(StringExt.InfoLine("\tUses Wins", ipv4Data.UsesWins));
                            }
                            else
                            {
                                outFile.WriteLine("\tDevice has no IPv4 properties");
                            }
                        }
                        else
                        {
                            outFile.WriteLine("\tIPV4 is not implemented");
                        }

                        // Unlike IPv4, the IPv6 heading is written only when properties are
                        // present.
                        if (adapter.Supports(NetworkInterfaceComponent.IPv6))
                        {
                            IPv6InterfaceProperties ipv6Data = properties.GetIPv6Properties();
                            if (ipv6Data != null)
                            {
                                outFile.WriteLine("\tIPV6 Properties");
                                outFile.WriteLine(StringExt.InfoLine("\tInterface Index", ipv6Data.Index));
                                outFile.WriteLine(StringExt.InfoLine("\tMTU Size", ipv6Data.Mtu));
                            }
                            else
                            {
                                outFile.WriteLine("\tDevice has no IPv6 properties");
                            }
                        }
                        else
                        {
                            outFile.WriteLine("\tIPV6 is not implemented");
                        }

                        outFile.WriteLine();
                        outFile.WriteLine("==============================================================================");
                        outFile.WriteLine();
                    }

                    // Flush empties the writer's buffer before the using block disposes it.
                    outFile.Flush();
                }

                Log.Info("Network Action Action marked as Done >>>");
                action.Status = TASK_STATUS.Done;
            }
            catch (OperationCanceledException cancelled)
            {
                // Cancellation sets only the status; no message is added.
                action.Status = TASK_STATUS.Cancelled;
            }
            catch (Exception e)
            {
                // Failure formats the Msg_Network resource with the action's display name, so the
                // action carries a readable reason besides the Failed status.
                action.Message = string.Format(Resources.Msg_Network, Resources.Name_Network);
                action.Status = TASK_STATUS.Failed;
                Log.Error(string.Format("Error: Network Action failed with error: {0}", e));
            }
            finally
            {
                // outFile stays null when the constructor threw, and Dispose is skipped then;
                // otherwise the using block has already disposed the writer.
                if (outFile != null)
                {
                    outFile.Dispose();
                }
            }
        }
    }
}
