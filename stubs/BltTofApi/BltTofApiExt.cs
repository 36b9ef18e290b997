// Replaces the maker's ToF API, which can't be had here. It asks a device for its type and serial
// number over TCP or UDP, in the plain text protocol of the camera stand-in (stubs/ToFDevice):
// the request is INFO, the reply "<device type as a number> <serial number>".
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;

namespace Blt_Tof_Api_Ext
{
    /// <summary>
    /// Opens a ToF device, keeps watch on the connection and restores it when it is lost, and
    /// tells about it through infoEvent.
    /// </summary>
    public class BltTofApiExt
    {
        public enum ConnectionMode
        {
            Undefined,
            Udp,
            Tcp
        }

        public struct Config
        {
            public IPAddress udpDataIpAddr;
            public ushort udpDataPort;
            public IPAddress udpControlOutIpAddr;
            public ushort udpControlOutPort;
            public IPAddress udpControlInIpAddr;
            public ushort udpControlInPort;
            public IPAddress tcpDeviceIpAddr;
            public ushort tcpDataPort;
            public ushort tcpControlPort;
            public string uartPortName;
            public uint uartBaudRate;
            public byte uartDataBits;
            public StopBits uartStopBits;
            public Parity uartParity;
            public byte uartTransmitterAddress;
            public byte uartReceiverAddress;
            public QueueMode frameQueueMode;
            public ushort frameQueueLength;
            public uint serialNumber;
            public string calibFileName;
            public FrameMode frameMode;
            public byte verbosity;
        }

        public struct DeviceInfo
        {
            public DeviceType deviceType;
            public uint serialNumber;
        }

        /// <summary>
        /// The device types of the three plugins: Ethernet, P100 and UVC.
        /// </summary>
        static readonly DeviceType[][] plugins_ =
        {
            new[] { DeviceType.BtaEthLibDevice, DeviceType.Argos3dP310, DeviceType.Argos3dP320, DeviceType.Argos3dP510,
                    DeviceType.SentisTofM100, DeviceType.TimUp19kS3Eth },
            new[] { DeviceType.BtaP100LibDevice, DeviceType.Argos3dP100, DeviceType.TimUp19kS3Spartan6 },
            new[] { DeviceType.BtaUvcLibDevice, DeviceType.TimUpOPT8140 }
        };

        public event Action<EventId, string> infoEvent;
        public event Action connectionModeChangedEvent;

        public ConnectionMode connectionMode { get; set; }
        public DeviceType deviceType { get; set; }
        public int controlNofAttemptsPerTask { get; set; }

        public bool isConnected
        {
            get { return isConnected_; }
        }

        volatile bool isConnected_;
        Config config_;
        bool tcp_;
        DeviceInfo deviceInfo_;
        Thread monitorThread_;
        ManualResetEvent stop_ = new ManualResetEvent(false);
        TcpClient tcpClient_;
        StreamReader tcpReader_;
        UdpClient udpClient_;

        /// <summary>
        /// Asks the device of the current connection mode for its info. On Ok the connection is
        /// kept, and a thread of its own asks again about every 500 ms until close().
        /// </summary>
        public Status open(Config config)
        {
            config_ = config;
            tcp_ = connectionMode == ConnectionMode.Tcp;
            IPAddress address = tcp_ ? config.tcpDeviceIpAddr : config.udpControlOutIpAddr;
            ushort port = tcp_ ? config.tcpControlPort : config.udpControlOutPort;

            if (connectionMode == ConnectionMode.Undefined || address == null || port == 0)
            {
                raise(EventId.Error, 1, "Open refused: connection mode " + connectionMode + " without a device address and port");
                return Status.InvalidParameter;
            }

            if (!tcp_)
            {
                // Empty fields leave the choice of the local address and port to the system.
                try
                {
                    udpClient_ = new UdpClient(new IPEndPoint(config.udpControlInIpAddr ?? IPAddress.Any, config.udpControlInPort));
                    udpClient_.Client.ReceiveTimeout = 1000;
                }
                catch (SocketException ex)
                {
                    raise(EventId.Error, 1, "Open refused: UDP control in address: " + ex.Message);
                    return Status.InvalidParameter;
                }
            }

            stop_.Reset();
            DeviceInfo deviceInfo;

            if (!request(out deviceInfo))
            {
                closeSockets();
                raise(EventId.Error, 1, "Open failed: no answer from " + address + ":" + port);
                return Status.DeviceUnreachable;
            }

            if (config.serialNumber != 0 && deviceInfo.serialNumber != config.serialNumber)
            {
                closeSockets();
                raise(EventId.Error, 1, "Open failed: the device has serial number " + deviceInfo.serialNumber +
                                        ", not " + config.serialNumber);
                return Status.DeviceUnreachable;
            }

            deviceInfo_ = deviceInfo;

            if (deviceInfo.deviceType != deviceType)
            {
                deviceType = deviceInfo.deviceType;
                connectionModeChangedEvent?.Invoke();
            }

            isConnected_ = true;
            raise(EventId.Connected, 1, "Connected to " + deviceInfo.deviceType + " SerialNr: " + deviceInfo.serialNumber);
            monitorThread_ = new Thread(monitorRunFunction) { IsBackground = true };
            monitorThread_.Start();
            return Status.Ok;
        }

        /// <summary>
        /// Ends the watch and the connection. isConnected is false when it returns, also when
        /// nothing was open.
        /// </summary>
        public Status close()
        {
            if (monitorThread_ != null)
            {
                stop_.Set();
                monitorThread_.Join();
                monitorThread_ = null;
                closeSockets();
                isConnected_ = false;
                raise(EventId.Disconnected, 1, "Disconnected");
            }

            return Status.Ok;
        }

        public Status getDeviceInfo(out DeviceInfo deviceInfo)
        {
            deviceInfo = deviceInfo_;
            return isConnected_ ? Status.Ok : Status.NotConnected;
        }

        public List<DeviceType> getSupportedDeviceTypes()
        {
            return plugins_.SelectMany(deviceTypes => deviceTypes).ToList();
        }

        /// <summary>
        /// The version, release date and ushort device types of the plugin that serves
        /// deviceType. Throws where no plugin serves it.
        /// </summary>
        public void getVersion(DeviceType deviceType, out uint versionMajor, out uint versionMinor, out uint build,
                               out string release, out List<ushort> supportedDeviceTypes)
        {
            DeviceType[] plugin = plugins_.FirstOrDefault(deviceTypes => deviceTypes.Contains(deviceType));

            if (plugin == null)
            {
                throw new ArgumentException("No plugin serves the device type " + deviceType);
            }

            Assembly assembly = typeof(BltTofApiExt).Assembly;
            Version version = assembly.GetName().Version;
            versionMajor = (uint) version.Major;
            versionMinor = (uint) version.Minor;
            build = (uint) version.Build;
            release = File.GetLastWriteTime(assembly.Location).ToString("yyyy-MM-dd");
            supportedDeviceTypes = plugin.Where(type => (int) type <= ushort.MaxValue).Select(type => (ushort) type).ToList();
        }

        /// <summary>
        /// Asks again about every 500 ms. A request that fails all its attempts loses the
        /// connection, and the next one that is answered restores it.
        /// </summary>
        void monitorRunFunction()
        {
            while (!stop_.WaitOne(500))
            {
                DeviceInfo deviceInfo;
                bool answered = request(out deviceInfo);

                if (stop_.WaitOne(0) || answered == isConnected_)
                {
                    continue;
                }

                isConnected_ = answered;

                if (answered)
                {
                    deviceInfo_ = deviceInfo;
                    raise(EventId.Connected, 1, "Connected to " + deviceInfo.deviceType + " SerialNr: " + deviceInfo.serialNumber);
                }
                else
                {
                    raise(EventId.ConnectionLost, 1, "Connection lost");
                }
            }
        }

        /// <summary>
        /// Up to controlNofAttemptsPerTask attempts of about a second each, and at least one. A
        /// failed attempt drops the TCP connection, so the next one connects anew.
        /// </summary>
        bool request(out DeviceInfo deviceInfo)
        {
            deviceInfo = new DeviceInfo();
            int attempts = Math.Max(1, controlNofAttemptsPerTask);

            for (int attempt = 1; attempt <= attempts && !stop_.WaitOne(0); ++attempt)
            {
                try
                {
                    string[] reply = (tcp_ ? requestTcp() : requestUdp()).Split(' ');
                    deviceInfo.deviceType = (DeviceType) Int32.Parse(reply[0]);
                    deviceInfo.serialNumber = UInt32.Parse(reply[1]);
                    return true;
                }
                catch (Exception ex)
                {
                    closeTcp();
                    raise(EventId.Information, 5, "Attempt " + attempt + " of " + attempts + " failed: " + ex.GetBaseException().Message);
                }
            }

            return false;
        }

        string requestTcp()
        {
            if (tcpClient_ == null)
            {
                tcpClient_ = new TcpClient();

                if (!tcpClient_.ConnectAsync(config_.tcpDeviceIpAddr, config_.tcpControlPort).Wait(1000))
                {
                    throw new TimeoutException("No connection within a second");
                }

                tcpClient_.ReceiveTimeout = 1000;
                tcpReader_ = new StreamReader(tcpClient_.GetStream(), Encoding.ASCII);
            }

            byte[] request = Encoding.ASCII.GetBytes("INFO\n");
            tcpClient_.GetStream().Write(request, 0, request.Length);
            string reply = tcpReader_.ReadLine();

            if (reply == null)
            {
                throw new IOException("The device closed the connection");
            }

            return reply;
        }

        string requestUdp()
        {
            byte[] request = Encoding.ASCII.GetBytes("INFO");
            udpClient_.Send(request, request.Length, new IPEndPoint(config_.udpControlOutIpAddr, config_.udpControlOutPort));
            IPEndPoint sender = null;
            return Encoding.ASCII.GetString(udpClient_.Receive(ref sender));
        }

        void closeTcp()
        {
            if (tcpClient_ != null)
            {
                tcpClient_.Close();
                tcpClient_ = null;
            }
        }

        void closeSockets()
        {
            closeTcp();

            if (udpClient_ != null)
            {
                udpClient_.Close();
                udpClient_ = null;
            }
        }

        /// <summary>
        /// Raises infoEvent where config.verbosity is at least the given level.
        /// </summary>
        void raise(EventId eventId, int verbosity, string msg)
        {
            if (config_.verbosity >= verbosity)
            {
                infoEvent?.Invoke(eventId, msg);
            }
        }
    }
}
