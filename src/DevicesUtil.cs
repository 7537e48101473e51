using System;
using System.Collections;
using System.IO.Ports;
using System.Net.NetworkInformation;

namespace CommonInterfaces
{
	/// <summary>
	/// A device found on this machine; ToString gives its name, so device lists can be matched
	/// against catalog hardware ids.
	/// </summary>
	public class HardwareDevice
	{
		private string name;

		public HardwareDevice(string name)
		{
			this.name = name;
		}

		public string Name
		{
			get { return name; }
		}

		public override string ToString()
		{
			return name;
		}
	}

	public class NetworkAdapter : HardwareDevice
	{
		public NetworkAdapter(string name) : base(name)
		{
		}
	}

	/// <summary>
	/// Detects the machine's network adapters and modems.
	/// </summary>
	public class DevicesUtil
	{
		public static void DetectNetworkAdapters(ArrayList adapters)
		{
			foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
				adapters.Add(new NetworkAdapter(networkInterface.Description));
		}

		public static void DetectModems(ArrayList modems)
		{
			foreach (string portName in SerialPort.GetPortNames())
				modems.Add(new HardwareDevice(portName));
		}

		/// <summary>
		/// The first physical address of the machine as colon-separated hex pairs, e.g.
		/// "00:11:22:33:44:55"; "" when no adapter has one.
		/// </summary>
		public static string GetMachineId()
		{
			foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
			{
				byte[] address = networkInterface.GetPhysicalAddress().GetAddressBytes();
				if (address.Length > 0)
					return BitConverter.ToString(address).Replace("-", ":");
			}
			return "";
		}
	}
}
