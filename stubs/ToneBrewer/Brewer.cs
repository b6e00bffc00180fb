// STAND-IN: one brewer (a Touch03 or TouchE device), for running and testing ToneInterface where
// no brewer is at hand. It is not the device's firmware. It listens for the library's TCP
// requests on its own loopback address, keeps recipes and parameters in memory, takes firmware
// images, and announces itself by UDP to the device manager's address (127.0.0.1 unless told
// otherwise).
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace ToneBrewer
{
    public class Brewer
    {
        public const int ComPort = 41000;
        public const int AnnouncePort = 41001;
        private const int nRecipes = 4;
        private static readonly TimeSpan restartTime = TimeSpan.FromSeconds(2);

        private readonly IPAddress address;
        private readonly byte deviceType;
        private readonly IPEndPoint manager;
        private readonly byte[][] recipes = new byte[nRecipes][];
        private readonly Dictionary<int, byte[]> parameters = new Dictionary<int, byte[]>();
        private readonly object storeLock = new object();
        private DateTime silentUntil;
        private TcpListener listener;
        private UdpClient announcer;
        private Timer announceTimer;

        /// <param name="address">Its own address, e.g. 127.0.0.2.</param>
        /// <param name="type">Touch03 or TouchE.</param>
        /// <param name="managerAddress">Where its announcements go.</param>
        public Brewer(string address, string type, string name, string serialNumber, string managerAddress = "127.0.0.1")
        {
            int typeNumber = Array.IndexOf(new[] { "Touch03", "TouchE" }, type);
            if (typeNumber < 0)
            {
                throw new ArgumentException("The type is Touch03 or TouchE, not " + type + ".");
            }
            deviceType = (byte)typeNumber;
            this.address = IPAddress.Parse(address);
            manager = new IPEndPoint(IPAddress.Parse(managerAddress), AnnouncePort);

            // Of the parameters, a new brewer has its name, serial number and versions (1 to 4)
            // and, further below, its flow correction (9).
            parameters[1] = Encoding.UTF8.GetBytes(name);
            parameters[2] = Encoding.UTF8.GetBytes(serialNumber);
            parameters[3] = Encoding.UTF8.GetBytes("1.0.0");
            parameters[4] = Encoding.UTF8.GetBytes("1.0.0");

            // It comes with a coffee recipe on each of its four buttons and a flow correction of
            // 1.000 (parameter 9, in thousandths).
            string[] strengths = { "mild", "medium", "bold", "xbold" };
            for (int n = 0; n < nRecipes; n++)
            {
                recipes[n] = RecipeBytes(n, "coffee " + strengths[n], 250 + 50 * n);
            }
            parameters[9] = new byte[4];
            BinaryPrimitives.WriteInt32BigEndian(parameters[9], 1000);
        }

        /// <summary>
        /// A recipe in the bytes a brewer keeps: number, name, time stamp, vessel type, beverage
        /// type, volume in g, the count of data points, then per data point its time (0.1 s), flow
        /// (0.1 g/s), temperature (K) and phase. Numbers are big-endian 32-bit values; a string is
        /// its UTF-8 length as such a value, then its bytes.
        /// </summary>
        private static byte[] RecipeBytes(int number, string name, int volume)
        {
            List<byte> data = new List<byte>();
            void Value(int value)
            {
                byte[] bytes = new byte[4];
                BinaryPrimitives.WriteInt32BigEndian(bytes, value);
                data.AddRange(bytes);
            }
            void Text(string value)
            {
                Value(Encoding.UTF8.GetByteCount(value));
                data.AddRange(Encoding.UTF8.GetBytes(value));
            }

            Value(number);
            Text(name);
            Text(DateTime.Now.ToString("yyMMddHHmmss"));
            Text("flat");
            Text("coffee");
            Value(volume);
            Value(2);
            Value(0); Value(80); Value(364); Text("bloom");
            Value(300); Value(50); Value(362); Text("extraction");
            return data.ToArray();
        }

        public void Start()
        {
            listener = new TcpListener(address, ComPort);
            listener.Start();
            announcer = new UdpClient(new IPEndPoint(address, 0));
            announceTimer = new Timer(_ => Announce(), null, 0, 1000);
            Task.Run(AcceptConnections);
        }

        public void Stop()
        {
            announceTimer.Dispose();
            announcer.Close();
            listener.Stop();
        }

        /// <summary>
        /// Puts a parameter on the brewer, as its own firmware would.
        /// </summary>
        public void SetParameter(int identifier, byte[] value)
        {
            lock (storeLock)
            {
                parameters[identifier] = value;
            }
        }

        private void Announce()
        {
            if (DateTime.Now < silentUntil)
            {
                return;
            }
            try
            {
                announcer.Send(new[] { deviceType }, 1, manager);
            }
            catch (Exception)
            {
                // Nobody listens yet, or the brewer is stopping.
            }
        }

        private async Task AcceptConnections()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Serve(client));
            }
        }

        /// <summary>
        /// Answers one request: a command byte, a number and a payload length (big-endian 32-bit),
        /// the payload. The reply is a status byte (0 done, 1 not there or refused), a length and
        /// the data.
        /// </summary>
        private void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    if (DateTime.Now < silentUntil)
                    {
                        return;
                    }
                    NetworkStream stream = client.GetStream();
                    byte[] header = new byte[9];
                    stream.ReadExactly(header);
                    int number = BinaryPrimitives.ReadInt32BigEndian(header.AsSpan(1));
                    byte[] payload = new byte[BinaryPrimitives.ReadInt32BigEndian(header.AsSpan(5))];
                    stream.ReadExactly(payload);

                    byte[] data = Handle(header[0], number, payload);
                    byte[] reply = new byte[5 + (data?.Length ?? 0)];
                    reply[0] = (byte)(data == null ? 1 : 0);
                    BinaryPrimitives.WriteInt32BigEndian(reply.AsSpan(1), data?.Length ?? 0);
                    data?.CopyTo(reply, 5);
                    stream.Write(reply);

                    if (header[0] == 5)
                    {
                        // After taking a firmware image the brewer restarts: silent for a moment.
                        silentUntil = DateTime.Now + restartTime;
                    }
                }
                catch (Exception)
                {
                    // The library closed the connection or sent a short request.
                }
            }
        }

        /// <summary>
        /// Gives the reply's data, or null for a status of 1.
        /// </summary>
        private byte[] Handle(byte command, int number, byte[] payload)
        {
            bool validSlot = number >= 0 && number < nRecipes;
            lock (storeLock)
            {
                switch (command)
                {
                    case 1:
                        return validSlot ? recipes[number] : null;
                    case 2:
                        if (!validSlot)
                        {
                            return null;
                        }
                        recipes[number] = payload;
                        return new byte[0];
                    case 3:
                        return parameters.TryGetValue(number, out byte[] value) ? value : null;
                    case 4:
                        parameters[number] = payload;
                        return new byte[0];
                    case 5:
                        // A firmware image is taken as it comes; the restart follows the reply.
                        return new byte[0];
                    default:
                        return null;
                }
            }
        }
    }
}
