using System;
using System.Net.NetworkInformation;
using System.Text;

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

	/// <summary>
	/// One parameter of a brewer: its identifier and its value as the brewer stores it.
	/// </summary>
	internal class Parameter
	{
		public int identifier;
		public int size;
		public byte[] value;
	}

	/// <summary>
	/// Gains of the brewer's flow control.
	/// </summary>
	public class FlowControlSetting
	{
		public double Kp { get; set; }
		public double Ki { get; set; }
		public double Kd { get; set; }
	}

	/// <summary>
	/// A brewer on the network. Every value below is one parameter on the brewer, read or written
	/// at each access. Integers are big-endian, fractions are sent in thousandths, strings are
	/// UTF-8 and two strings in one parameter are separated by a zero byte.
	/// </summary>
	public class ToneDevice
	{
		// Identifiers of the parameters; 12, 20, 21 and 22 are used by Touch03 and TouchE.
		private const int nameIdentifier = 1;
		private const int serialNumberIdentifier = 2;
		private const int softwareVersionIdentifier = 3;
		private const int bootloaderVersionIdentifier = 4;
		private const int volumeCounterIdentifier = 5;
		private const int drinkCounterIdentifier = 6;
		private const int eFastCalibrationIdentifier = 7;
		private const int flowControlIdentifier = 8;
		private const int flowCorrectionIdentifier = 9;
		private const int temperatureCorrectionIdentifier = 10;
		private const int locationIdentifier = 11;
		private const int setIdentifier = 13;
		private const int descalingIdentifier = 14;

		private protected readonly ComInterface comInterface;
		private readonly string mIpAddress;
		private readonly DeviceType mDeviceType;

		public ToneDevice(string ip, DeviceType type)
		{
			mIpAddress = ip;
			mDeviceType = type;
			comInterface = new ComInterface(ip);
		}

		public DeviceType DeviceType => mDeviceType;

		public string IpAddress => mIpAddress;

		public string Name
		{
			get => ReceiveStrings(nameIdentifier, 1)[0];
			set => SendStrings(nameIdentifier, value);
		}

		public string SerialNumber
		{
			get => ReceiveStrings(serialNumberIdentifier, 1)[0];
			set => SendStrings(serialNumberIdentifier, value);
		}

		public string SoftwareVersion => ReceiveStrings(softwareVersionIdentifier, 1)[0];

		public string BootloaderVersion => ReceiveStrings(bootloaderVersionIdentifier, 1)[0];

		public int VolumeCounter => ReceiveValues(volumeCounterIdentifier, 1)[0];

		public int DrinkCounter => ReceiveValues(drinkCounterIdentifier, 1)[0];

		public double EFastCalibrationValue => ReceiveValues(eFastCalibrationIdentifier, 1)[0] / 1000.0;

		public FlowControlSetting FlowControlSetting
		{
			get
			{
				int[] values = ReceiveValues(flowControlIdentifier, 3);
				return new FlowControlSetting { Kp = values[0] / 1000.0, Ki = values[1] / 1000.0, Kd = values[2] / 1000.0 };
			}
		}

		/// <summary>
		/// Rounded to thousandths when sent, so 1.013 reads back as 1.013.
		/// </summary>
		public double FlowCorrection
		{
			get => ReceiveValues(flowCorrectionIdentifier, 1)[0] / 1000.0;
			set => SendValues(flowCorrectionIdentifier, (int)Math.Round(value * 1000));
		}

		public int TemperatureCorrection
		{
			get => ReceiveValues(temperatureCorrectionIdentifier, 1)[0];
			set => SendValues(temperatureCorrectionIdentifier, value);
		}

		public Location Location
		{
			get
			{
				string[] values = ReceiveStrings(locationIdentifier, 2);
				return new Location { site = values[0], place = values[1] };
			}
			set => SendStrings(locationIdentifier, value.site, value.place);
		}

		public Set Set
		{
			get
			{
				string[] values = ReceiveStrings(setIdentifier, 2);
				return new Set { name = values[0], timeStamp = values[1] };
			}
			set => SendStrings(setIdentifier, value.name, value.timeStamp);
		}

		public Descaling Descaling
		{
			get
			{
				int[] values = ReceiveValues(descalingIdentifier, 3);
				return new Descaling { maxVolume = values[0], currentVolume = values[1], count = values[2] };
			}
		}

		/// <summary>
		/// Sends a firmware image. Returns 0 when the brewer took it, non-zero otherwise.
		/// </summary>
		public int UpgradeFirmware(byte[] image)
		{
			return comInterface.upgradeFirmware(image);
		}

		/// <summary>
		/// Reads one parameter. Its size is 0 when the brewer has no such parameter or does not
		/// answer.
		/// </summary>
		private protected Parameter GetParameter(int identifier)
		{
			return comInterface.readParameter(identifier);
		}

		/// <summary>
		/// Writes one parameter; throws when the brewer does not take it.
		/// </summary>
		private protected void SetParameter(Parameter parameter)
		{
			comInterface.writeParameter(parameter);
		}

		/// <summary>
		/// Reads count 4-byte signed values. A reply of another size gives zeros.
		/// </summary>
		private protected int[] ReceiveValues(int identifier, int count)
		{
			int[] values = new int[count];
			Parameter parameter = GetParameter(identifier);
			if (parameter.size != count * 4)
			{
				return values;
			}

			for (int i = 0; i < count; i++)
			{
				values[i] = (parameter.value[4 * i] << 24) | (parameter.value[4 * i + 1] << 16) | (parameter.value[4 * i + 2] << 8) | parameter.value[4 * i + 3];
			}
			return values;
		}

		private protected void SendValues(int identifier, params int[] values)
		{
			Parameter parameter = new Parameter();
			parameter.identifier = identifier;
			parameter.size = values.Length * 4;
			parameter.value = new byte[parameter.size];
			for (int i = 0; i < values.Length; i++)
			{
				parameter.value[4 * i] = (byte)(values[i] >> 24);
				parameter.value[4 * i + 1] = (byte)(values[i] >> 16);
				parameter.value[4 * i + 2] = (byte)(values[i] >> 8);
				parameter.value[4 * i + 3] = (byte)(values[i] >> 0);
			}
			SetParameter(parameter);
		}

		/// <summary>
		/// Reads count strings; those the brewer does not have are empty.
		/// </summary>
		private string[] ReceiveStrings(int identifier, int count)
		{
			string[] values = new string[count];
			Parameter parameter = GetParameter(identifier);
			string[] parts = Encoding.UTF8.GetString(parameter.value, 0, parameter.size).Split('\0');
			for (int i = 0; i < count; i++)
			{
				values[i] = i < parts.Length ? parts[i] : "";
			}
			return values;
		}

		private void SendStrings(int identifier, params string[] values)
		{
			Parameter parameter = new Parameter();
			parameter.identifier = identifier;
			parameter.value = Encoding.UTF8.GetBytes(string.Join("\0", values));
			parameter.size = parameter.value.Length;
			SetParameter(parameter);
		}
	}
}
