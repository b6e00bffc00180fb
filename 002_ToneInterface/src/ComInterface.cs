using System;
using System.Buffers.Binary;
using System.IO;
using System.Net.Sockets;

namespace ToneInterface
{
	/// <summary>
	/// TCP connection to a brewer on port 41000, one request and its reply per connection.
	/// A request is a command byte, a number (recipe slot or parameter identifier) and the
	/// payload length as big-endian 32-bit values, then the payload. The reply is a status byte
	/// (0 = done, 1 = no such recipe or parameter, or refused), the data length and the data.
	/// </summary>
	internal class ComInterface
	{
		public const int Port = 41000;
		private const int timeoutMilliseconds = 5000;

		private const byte readRecipeCommand = 1;
		private const byte writeRecipeCommand = 2;
		private const byte readParameterCommand = 3;
		private const byte writeParameterCommand = 4;
		private const byte upgradeFirmwareCommand = 5;

		private readonly string ip;

		public ComInterface(string ip)
		{
			this.ip = ip;
		}

		/// <summary>
		/// The recipe bytes of a slot, or null when the slot is empty or the brewer does not answer.
		/// </summary>
		public byte[] readRecipe(int number)
		{
			try
			{
				return Request(readRecipeCommand, number, new byte[0]);
			}
			catch (Exception)
			{
				return null;
			}
		}

		public void writeRecipe(int number, byte[] data)
		{
			if (Request(writeRecipeCommand, number, data) == null)
			{
				throw new IOException("The brewer at " + ip + " refused recipe " + number + ".");
			}
		}

		public Parameter readParameter(int identifier)
		{
			byte[] value;
			try
			{
				value = Request(readParameterCommand, identifier, new byte[0]);
			}
			catch (Exception)
			{
				value = null;
			}

			Parameter parameter = new Parameter();
			parameter.identifier = identifier;
			parameter.value = value ?? new byte[0];
			parameter.size = parameter.value.Length;
			return parameter;
		}

		public void writeParameter(Parameter parameter)
		{
			if (Request(writeParameterCommand, parameter.identifier, parameter.value) == null)
			{
				throw new IOException("The brewer at " + ip + " refused parameter " + parameter.identifier + ".");
			}
		}

		/// <summary>
		/// 0 when the brewer took the image, 1 when it refused it, -1 when it did not answer.
		/// </summary>
		public int upgradeFirmware(byte[] image)
		{
			try
			{
				return Request(upgradeFirmwareCommand, 0, image) == null ? 1 : 0;
			}
			catch (Exception)
			{
				return -1;
			}
		}

		/// <summary>
		/// Sends one request and gives the reply's data, or null when the status is not 0.
		/// </summary>
		private byte[] Request(byte command, int number, byte[] payload)
		{
			using (TcpClient client = new TcpClient())
			{
				if (!client.ConnectAsync(ip, Port).Wait(timeoutMilliseconds))
				{
					throw new IOException("No answer from the brewer at " + ip + ".");
				}
				client.ReceiveTimeout = timeoutMilliseconds;
				client.SendTimeout = timeoutMilliseconds;
				NetworkStream stream = client.GetStream();

				byte[] header = new byte[9];
				header[0] = command;
				BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(1), number);
				BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(5), payload.Length);
				stream.Write(header);
				stream.Write(payload);

				byte[] reply = new byte[5];
				stream.ReadExactly(reply);
				byte[] data = new byte[BinaryPrimitives.ReadInt32BigEndian(reply.AsSpan(1))];
				stream.ReadExactly(data);
				return reply[0] == 0 ? data : null;
			}
		}
	}
}
