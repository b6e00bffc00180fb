using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace ToneInterface
{
	/// <summary>
	/// Finds the brewers on the network. A brewer announces itself about every second with a UDP
	/// datagram to port 41001 whose first byte is its DeviceType. Each brewer address gets one
	/// device object when it is first heard; it is dropped after some seconds of silence.
	/// </summary>
	public class DeviceManager
	{
		public const int AnnouncePort = 41001;
		private static readonly TimeSpan dropAfter = TimeSpan.FromSeconds(5);

		// Only one socket of a process receives a datagram sent to the port, so one listener
		// serves every started manager.
		private static readonly List<DeviceManager> startedManagers = new List<DeviceManager>();
		private static UdpClient listener;

		private readonly Dictionary<string, (ToneDevice device, DateTime lastHeard)> mDevices = new Dictionary<string, (ToneDevice, DateTime)>();
		private readonly object mLock = new object();

		/// <summary>
		/// The brewers heard in the last seconds, as a copy that may be read on any thread.
		/// </summary>
		public List<ToneDevice> ToneDevices
		{
			get
			{
				lock (mLock)
				{
					foreach (string ip in mDevices.Keys.ToList())
					{
						if (DateTime.Now - mDevices[ip].lastHeard > dropAfter)
						{
							mDevices.Remove(ip);
						}
					}
					return mDevices.Values.Select(entry => entry.device).ToList();
				}
			}
		}

		public void Start()
		{
			lock (startedManagers)
			{
				if (startedManagers.Count == 0)
				{
					listener = new UdpClient(AnnouncePort);
					new Thread(Listen) { IsBackground = true }.Start(listener);
				}
				if (!startedManagers.Contains(this))
				{
					startedManagers.Add(this);
				}
			}
		}

		public void Stop()
		{
			lock (startedManagers)
			{
				if (startedManagers.Remove(this) && startedManagers.Count == 0)
				{
					listener.Close();
					listener = null;
				}
			}
			lock (mLock)
			{
				mDevices.Clear();
			}
		}

		private static void Listen(object state)
		{
			UdpClient client = (UdpClient)state;
			IPEndPoint sender = null;
			while (true)
			{
				byte[] datagram;
				try
				{
					datagram = client.Receive(ref sender);
				}
				catch (Exception)
				{
					if (client != listener)
					{
						return;
					}
					continue;
				}
				if (datagram.Length == 0)
				{
					continue;
				}

				DeviceManager[] managers;
				lock (startedManagers)
				{
					managers = startedManagers.ToArray();
				}
				foreach (DeviceManager manager in managers)
				{
					manager.Heard(sender.Address.ToString(), (DeviceType)datagram[0]);
				}
			}
		}

		private void Heard(string ip, DeviceType type)
		{
			lock (mLock)
			{
				if (mDevices.TryGetValue(ip, out var entry))
				{
					mDevices[ip] = (entry.device, DateTime.Now);
					return;
				}
			}

			// The constructors read the brewer, so this runs outside the lock.
			ToneDevice device;
			try
			{
				switch (type)
				{
					case DeviceType.Touch03:
						device = new Touch03.Touch03(ip);
						break;
					case DeviceType.TouchE:
						device = new TouchE.TouchE(ip);
						break;
					default:
						return;
				}
			}
			catch (Exception)
			{
				// Tried again at the next announcement.
				return;
			}

			lock (mLock)
			{
				mDevices[ip] = (device, DateTime.Now);
			}
		}
	}
}
