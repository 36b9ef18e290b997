// Stands in for a ToF camera, which can't be had here: it answers the control request INFO of
// the API replacement (stubs/BltTofApi) with "<device type as a number> <serial number>", over
// TCP (one line each way) and UDP (one datagram each way), on 127.0.0.1.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Blt_Tof_Api_Ext;

namespace ToFDevice
{
    class Program
    {
        static string reply_;

        /// <summary>
        /// ToFDevice &lt;DeviceType name&gt; &lt;serial number&gt; &lt;TCP control port&gt; &lt;UDP control port&gt;,
        /// until it is ended.
        /// </summary>
        static int Main(string[] args)
        {
            if (args.Length != 4)
            {
                Console.WriteLine("Usage: ToFDevice <DeviceType name> <serial number> <TCP control port> <UDP control port>");
                return 1;
            }

            DeviceType deviceType = (DeviceType) Enum.Parse(typeof(DeviceType), args[0]);
            reply_ = (int) deviceType + " " + UInt32.Parse(args[1]);
            TcpListener listener = new TcpListener(IPAddress.Loopback, UInt16.Parse(args[2]));
            listener.Start();
            UdpClient udpClient = new UdpClient(new IPEndPoint(IPAddress.Loopback, UInt16.Parse(args[3])));
            Console.WriteLine("ToFDevice " + deviceType + " SerialNr: " + args[1] + " answers INFO on 127.0.0.1, TCP port " +
                              args[2] + ", UDP port " + args[3]);
            new Thread(() => acceptRunFunction(listener)) { IsBackground = true }.Start();

            while (true)
            {
                IPEndPoint sender = null;
                byte[] request = udpClient.Receive(ref sender);

                if (Encoding.ASCII.GetString(request) == "INFO")
                {
                    byte[] reply = Encoding.ASCII.GetBytes(reply_);
                    udpClient.Send(reply, reply.Length, sender);
                }
            }
        }

        static void acceptRunFunction(TcpListener listener)
        {
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => serveRunFunction(client)) { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// Answers each INFO line of one connection until the other side closes it.
        /// </summary>
        static void serveRunFunction(TcpClient client)
        {
            try
            {
                using (client)
                {
                    StreamReader reader = new StreamReader(client.GetStream(), Encoding.ASCII);
                    StreamWriter writer = new StreamWriter(client.GetStream(), Encoding.ASCII) { NewLine = "\n", AutoFlush = true };
                    string request;

                    while ((request = reader.ReadLine()) != null)
                    {
                        if (request == "INFO")
                        {
                            writer.WriteLine(reply_);
                        }
                    }
                }
            }
            catch (IOException)
            {
            }
        }
    }
}
