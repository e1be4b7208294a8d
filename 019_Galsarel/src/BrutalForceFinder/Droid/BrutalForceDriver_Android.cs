/*
 * Discovers candidate devices on the phone's local network. It builds a list of neighbour IPv4
 * addresses from the first usable network interface. Each address can then be probed by ping or by
 * a TCP connect on port 40000, and an IP can be matched to a MAC through the kernel ARP table. It
 * also browses mDNS HTTP services for hosts that advertise a MAC. The mDNS results sit in a static
 * dictionary that FindMDNSAsync refreshes at most once every ten seconds, using a timestamp kept
 * on Connection, and that GetMDNS returns unchanged.
 */
using System;
using System.Text;
using System.Net;
using System.Net.NetworkInformation;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Threading;
using System.Net.Http;
using System.Security.Cryptography;
using Java.IO;
using Android.Text;
using Zeroconf;
using System.Collections.Generic;
using System.Collections.Concurrent;
using BrutalForceDriver;
using Galsarel.App.Common.Thermostat;



[assembly: Xamarin.Forms.Dependency(typeof(BrutalForceFinder.Droid.BrutalForceDriver_Android))]

namespace BrutalForceFinder.Droid
{
	public class BrutalForceDriver_Android : cBrutalForceDriver
	{
		/// <summary>
		/// Null until FindMDNSAsync first passes its ten-second check, and shared by all instances,
		/// since it is static.
		/// </summary>
		private static Dictionary<string, string> FoundServices;
		public override ConcurrentQueue<string> CalculateRange()
		{
			ConcurrentQueue<string> IpsToConnect = new ConcurrentQueue<string>();
			try
			{
				// Up to five attempts are made. A null interface or an unparsable mask throws into
				// the empty catch and counts as a failed attempt. The delay runs only between
				// attempts, so there are at most four 1.5 s waits (6 s) before an empty queue is
				// returned.
				int attempt = 0;
				do
				{
					string localIp = string.Empty;
					string localMask = string.Empty;
					try
					{
						UnicastIPAddressInformation unicastInformation = GetUnicastAddressesInfo();
						localIp = unicastInformation.Address.ToString();
						localMask = unicastInformation.IPv4Mask.ToString();
						IpsToConnect = GetRangeAddresses(localIp, localMask);
					}
					catch (Exception)
					{
					}
					finally
					{
						attempt++;
						if (!IpsToConnect.Any() && attempt < 5)
						{
							Task.Delay(1500).Wait();
						}
					}
				}
				while (IpsToConnect.Count == 0 && attempt < 5);
				return IpsToConnect;
			}			catch { return IpsToConnect; }
		}		public override bool CleanUpLib()
		{
			try
			{
				return true;
			}
			catch { return false; }
		}

		public override string MakeMD5(string input)
		{
			try
			{
				// Hashes the ASCII bytes of input and returns 32 uppercase hex characters, two per
				// byte from X2. Any exception returns null.
				MD5 md5 = System.Security.Cryptography.MD5.Create();
				byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
				byte[] hash = md5.ComputeHash(inputBytes);

				StringBuilder sb = new System.Text.StringBuilder();
				for (int i = 0; i < hash.Length; i++)
				{
					sb.Append(hash[i].ToString("X2"));
				}
				return sb.ToString();
			}
			catch (Exception) { return null; }
		}
		#region PrivatePrivateMethods
		#region GetLocalIPRange	

		/// <summary>
		/// Gets the IPv4 network interface
		/// </summary>
		/// <returns></returns>
		public static UnicastIPAddressInformation GetUnicastAddressesInfo()
		{
			foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
			{

				if (networkInterface.NetworkInterfaceType != NetworkInterfaceType.Loopback)
				{
					// The first IPv4 address that is not in 169.254.x.x is returned. If there is
					// none, null is returned, and CalculateRange treats that as a failed attempt
					// when dereferencing it throws.
					if (networkInterface.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 || networkInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet || networkInterface.OperationalStatus == OperationalStatus.Up)
					{
						foreach (UnicastIPAddressInformation ip in networkInterface.GetIPProperties().UnicastAddresses)
						{
							if (ip.Address.AddressFamily == AddressFamily.InterNetwork)//IPv4 InterNetwork
							{
								if (!ip.Address.ToString().StartsWith("169.254."))//exclude link-local address range
								{
									return ip;
								}
							}
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Calculates ranges based on the resulting local IP and subnet mask
		/// </summary>
		/// <param name="ipaddress"></param>
		/// <param name="netMask"></param>
		/// <returns></returns>
		private static ConcurrentQueue<string> GetRangeAddresses(string ipaddress, string netMask)
		{
			ConcurrentQueue<string> Ips = new ConcurrentQueue<string>();
			if (IPAddress.TryParse(ipaddress, out var parsedIPaddress) && IPAddress.TryParse(netMask, out var parsedNetMask))
			{
				TakeIo.NetworkAddress.IPNetworkAddress ipnetwork = new TakeIo.NetworkAddress.IPNetworkAddress(parsedIPaddress, parsedNetMask);
				var range = ipnetwork.ToAddressRange();

				//get ip segments (on a net wider than /24, the last quad of the phone's own /24):
				int minIPv4Quad = int.Parse(range.MinAddress.ToString().Split('.')[3]);//last quad i.e.1.2.3.(100 - 20)
				string[] arr = ipaddress.Split('.');
				string ip = arr[0] + "." + arr[1] + "." + arr[2] + ".";

				int maxIPv4Quad = int.Parse(range.MaxAddress.ToString().Split('.')[3]);
				for (int i = minIPv4Quad; i < maxIPv4Quad + 1; i++)
				{
					string potentialIp = ip + i.ToString();
					if (!ipaddress.Equals(potentialIp))
						Ips.Enqueue(potentialIp);
				}
			}
			return Ips;
		}
		#endregion

		/// <summary>
		/// if for some reason GetPhysicalAddress fails.
		/// </summary>
		/// <param name="address"></param>
		/// <returns></returns>
		public override string GetPhAddress(string address)
		{
			BufferedReader bufferedReader = null;
			try
			{
				bufferedReader = new BufferedReader(new FileReader("/proc/net/arp"));
				string line;
				while ((line = bufferedReader.ReadLine()) != null)
				{
					// Rows of /proc/net/arp are space-padded columns: IP address, HW type, flags,
					// HW address and so on, so index 3 is the MAC. The header row never equals an
					// IP, so it never matches. The method returns "np" when the IP is absent or
					// the file cannot be read.
					string[] splitted = TextUtils.Split(line, " +");
					if (splitted != null && splitted.Length >= 4)
					{
						string ip = splitted[0];
						string mac = splitted[3];
						if (ip.Equals(address))
							return mac;
					}
				}
			}
			catch (FileNotFoundException e) { e.PrintStackTrace(); }
			catch (IOException e) { e.PrintStackTrace(); }
			finally
			{
				try
				{
					bufferedReader?.Close();
				}
				catch (IOException e)
				{
					e.PrintStackTrace();
				}
			}
			return "np";
		}

		public override bool TryConnect(string address, int timeout = 2000)
		{
			bool flag = false;
			TcpClient client = new TcpClient();
			try
			{
				// Success means a TCP connection to port 40000 finished within timeout ms. A late
				// or refused connect leaves Connected false, and the client is disposed either
				// way.
				IAsyncResult result = client.BeginConnect(address, 40000, null, null);
				result.AsyncWaitHandle.WaitOne(timeout, false);
				if (client.Connected)
				{
					flag = true;
				}
			}
			catch (Exception)
			{
			}
			finally
			{
				client.Dispose();
			}
			return flag;
		}

		public override int GetNumberOfCores()
		{
			// Falls back to 4 if the Java runtime call throws.
			try { return Java.Lang.Runtime.GetRuntime().AvailableProcessors(); }
			catch (Exception) { return 4; }
		}

		#region PingMethods

		public override bool Ping(string address, int pingTimeout = 800)
		{
			bool pingable = false;
			if (address == null || address.Equals(string.Empty))
			{
				return false;
			}
			System.Net.NetworkInformation.Ping pinger = new System.Net.NetworkInformation.Ping();
			try
			{
				ManualResetEvent _waitSrv = new ManualResetEvent(false);
				// The blocking Send runs on a pool thread, and the caller waits at most twice
				// pingTimeout, which is 1600 ms at the default. If the wait runs out first, false
				// is returned even if a reply comes later.
				Task.Run(() =>
				{
					try
					{
						PingReply reply = pinger.Send(address, pingTimeout);
						pingable = reply.Status == IPStatus.Success;
					}
					catch (Exception)
					{
					}
					_waitSrv.Set();
				});
				_waitSrv.WaitOne(pingTimeout * 2);
			}
			catch (PingException)
			{

			}
			return pingable;
		}
		#endregion 


		public override Dictionary<string, string> GetMDNS()
		{
			// Returns the cached map from normalised MAC to IP without refreshing it. It is null
			// before any refresh has run.
			return FoundServices;
		}
		public override async Task<Dictionary<string, string>> FindMDNSAsync()
		{
			//refresh the mdns list if the last 
			TimeSpan interval = DateTime.Now - Connection._MdnsFindTstamp;
			// The timestamp is updated even when resolution fails, so a failed browse also blocks
			// a retry for ten seconds. Inside that window the previous dictionary is returned.
			if (interval.TotalSeconds > 10)
			{
				try
				{

					FoundServices = new Dictionary<string, string>();

					string serviceName = "_http._tcp.local.";

					// The dictionary is replaced before browsing, so if the browse throws, callers
					// get an empty map rather than the old results.
					var responses = await ZeroconfResolver.ResolveAsync(serviceName, System.TimeSpan.FromMilliseconds(0), 2, 3000);

					IReadOnlyList<IZeroconfHost> hosts = responses;
					string ip = "";
					string mac_str = "";
					foreach (var host in hosts)
					{
						try
						{
							foreach (KeyValuePair<string, IService> serviceMeta in host.Services) //sometimes one will get chromecast etc.
							{
								foreach (IReadOnlyDictionary<string, string> d in serviceMeta.Value.Properties)
								{
									foreach (KeyValuePair<string, string> kv in d)
									{
										// Matches any TXT key that contains MAC, case-sensitively,
										// such as "MAC" or "DevMAC". A host that throws is skipped
										// by the inner catch, and hosts already added stay in the
										// map.
										if (kv.Key.Contains("MAC"))
										{
											ip = host.IPAddress;
											// MACs are normalised to upper case with '-' separators,
											// the form the device manager looks them up in; the
											// first IP seen for a MAC is kept.
											mac_str = kv.Value.ToUpper().Replace(':', '-');

											if (!FoundServices.ContainsKey(mac_str))
												FoundServices.Add(mac_str, ip);
										}
									}
								}
							}
						}
						catch (Exception) { }
					}
				}
				catch (Exception)
				{
				}
				Connection._MdnsFindTstamp = DateTime.Now;
			}
			return FoundServices;
		}


		#endregion

	}
}
