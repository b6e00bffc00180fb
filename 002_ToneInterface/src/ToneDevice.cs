using System;
using System.Net.NetworkInformation;

namespace ToneInterface
{
	/// <summary>
	///  Type of the device
	/// </summary>
	public enum DeviceType
	{
		/// <summary>
		/// Explicit values are set on each member, so reordering the members does not change the
		/// number that each one maps to.
		/// </summary>
		Touch03 = 0,
		TouchE = 1,
		TouchM = 2
	}

	/// <summary>
	/// Measurement data point
	/// </summary>
	public struct DataPoint
	{
		public int time;
		public int flow;
		public int temperature;
		public string phase;
	}

	// For the descaling info
	public struct Descaling
	{
		public int maxVolume;
		public int currentVolume;
		public int count;
	}

	/// <summary>
	/// Location of the device
	/// </summary>
	public struct Location
	{
		public string site;
		public string place;
	}

	/// <summary>
	/// These are used for the sets.
	/// </summary>
	public struct Set
	{
		public string name;
		public string timeStamp;
	}
}
