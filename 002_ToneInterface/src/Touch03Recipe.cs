using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Text;

namespace ToneInterface
{
	/// <summary>
	/// A brew recipe as a brewer keeps it in one of its slots. In bytes: number, name, time stamp,
	/// vessel type, beverage type, volume, the count of data points, then per data point its time,
	/// flow, temperature and phase. Numbers are big-endian 32-bit values; a string is its UTF-8
	/// length as such a value, then its bytes.
	/// </summary>
	public class Touch03Recipe
	{
		public int Number { get; set; }
		public string Name { get; set; }
		public string TimeStamp { get; set; }
		public string VesselType { get; set; }
		public string BeverageType { get; set; }
		public int Volume { get; set; }
		public DataPoint[] DataPoints { get; set; }

		/// <summary>
		/// An empty recipe with room for length data points.
		/// </summary>
		public Touch03Recipe(int length)
		{
			DataPoints = new DataPoint[length];
		}

		/// <summary>
		/// The recipe in the bytes that a brewer gives.
		/// </summary>
		public Touch03Recipe(byte[] data)
		{
			int idx = 0;
			Number = ReadValue(data, ref idx);
			Name = ReadString(data, ref idx);
			TimeStamp = ReadString(data, ref idx);
			VesselType = ReadString(data, ref idx);
			BeverageType = ReadString(data, ref idx);
			Volume = ReadValue(data, ref idx);
			DataPoints = new DataPoint[ReadValue(data, ref idx)];
			for (int i = 0; i < DataPoints.Length; i++)
			{
				DataPoints[i].time = ReadValue(data, ref idx);
				DataPoints[i].flow = ReadValue(data, ref idx);
				DataPoints[i].temperature = ReadValue(data, ref idx);
				DataPoints[i].phase = ReadString(data, ref idx);
			}
		}

		/// <summary>
		/// The bytes that are sent to the brewer.
		/// </summary>
		internal byte[] GetBytes()
		{
			List<byte> data = new List<byte>();
			WriteValue(data, Number);
			WriteString(data, Name);
			WriteString(data, TimeStamp);
			WriteString(data, VesselType);
			WriteString(data, BeverageType);
			WriteValue(data, Volume);
			WriteValue(data, DataPoints.Length);
			foreach (DataPoint dataPoint in DataPoints)
			{
				WriteValue(data, dataPoint.time);
				WriteValue(data, dataPoint.flow);
				WriteValue(data, dataPoint.temperature);
				WriteString(data, dataPoint.phase);
			}
			return data.ToArray();
		}

		private static int ReadValue(byte[] data, ref int idx)
		{
			int value = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(idx, 4));
			idx += 4;
			return value;
		}

		private static string ReadString(byte[] data, ref int idx)
		{
			int length = ReadValue(data, ref idx);
			string value = Encoding.UTF8.GetString(data, idx, length);
			idx += length;
			return value;
		}

		private static void WriteValue(List<byte> data, int value)
		{
			byte[] bytes = new byte[4];
			BinaryPrimitives.WriteInt32BigEndian(bytes, value);
			data.AddRange(bytes);
		}

		private static void WriteString(List<byte> data, string value)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(value ?? "");
			WriteValue(data, bytes.Length);
			data.AddRange(bytes);
		}
	}

	/// <summary>
	/// A recipe of a Touch Essentiel brewer; it has the same layout.
	/// </summary>
	public class TouchERecipe : Touch03Recipe
	{
		public TouchERecipe(byte[] data) : base(data)
		{
		}
	}
}
