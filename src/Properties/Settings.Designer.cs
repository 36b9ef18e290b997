using System.Configuration;

namespace Blt_Tof_Suite.Properties
{
    /// <summary>
    /// The window's user settings, each with its default value. The addresses point at this
    /// machine, where the device stand-in answers on the control ports.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance_ = (Settings) Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance_; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string ApplicationVersion
        {
            get { return (string) this["ApplicationVersion"]; }
            set { this["ApplicationVersion"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("Tcp")]
        public string connectionMode
        {
            get { return (string) this["connectionMode"]; }
            set { this["connectionMode"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string deviceType
        {
            get { return (string) this["deviceType"]; }
            set { this["deviceType"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("127.0.0.1")]
        public string deviceIpAddr
        {
            get { return (string) this["deviceIpAddr"]; }
            set { this["deviceIpAddr"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("10001")]
        public string tcpControlPort
        {
            get { return (string) this["tcpControlPort"]; }
            set { this["tcpControlPort"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("10000")]
        public string tcpDataPort
        {
            get { return (string) this["tcpDataPort"]; }
            set { this["tcpDataPort"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("127.0.0.1")]
        public string udpControlOutIpAddr
        {
            get { return (string) this["udpControlOutIpAddr"]; }
            set { this["udpControlOutIpAddr"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("10003")]
        public string udpControlOutPort
        {
            get { return (string) this["udpControlOutPort"]; }
            set { this["udpControlOutPort"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string udpControlInIpAddr
        {
            get { return (string) this["udpControlInIpAddr"]; }
            set { this["udpControlInIpAddr"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("10004")]
        public string udpControlInPort
        {
            get { return (string) this["udpControlInPort"]; }
            set { this["udpControlInPort"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string udpDataIpAddr
        {
            get { return (string) this["udpDataIpAddr"]; }
            set { this["udpDataIpAddr"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("10002")]
        public string udpDataPort
        {
            get { return (string) this["udpDataPort"]; }
            set { this["udpDataPort"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("3")]
        public string controlNofTriesPerTask
        {
            get { return (string) this["controlNofTriesPerTask"]; }
            set { this["controlNofTriesPerTask"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("115200")]
        public string uartBaudRate
        {
            get { return (string) this["uartBaudRate"]; }
            set { this["uartBaudRate"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("8")]
        public string uartDataBits
        {
            get { return (string) this["uartDataBits"]; }
            set { this["uartDataBits"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("1")]
        public string uartTransmitterAddress
        {
            get { return (string) this["uartTransmitterAddress"]; }
            set { this["uartTransmitterAddress"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("2")]
        public string uartReceiverAddress
        {
            get { return (string) this["uartReceiverAddress"]; }
            set { this["uartReceiverAddress"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("5")]
        public string frameQueueLength
        {
            get { return (string) this["frameQueueLength"]; }
            set { this["frameQueueLength"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string serialNumber
        {
            get { return (string) this["serialNumber"]; }
            set { this["serialNumber"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string calibFileName
        {
            get { return (string) this["calibFileName"]; }
            set { this["calibFileName"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("5")]
        public string verbosity
        {
            get { return (string) this["verbosity"]; }
            set { this["verbosity"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int programMode
        {
            get { return (int) this["programMode"]; }
            set { this["programMode"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("-1")]
        public int uartPortName
        {
            get { return (int) this["uartPortName"]; }
            set { this["uartPortName"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int uartStopBits
        {
            get { return (int) this["uartStopBits"]; }
            set { this["uartStopBits"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int uartParity
        {
            get { return (int) this["uartParity"]; }
            set { this["uartParity"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int frameQueueMode
        {
            get { return (int) this["frameQueueMode"]; }
            set { this["frameQueueMode"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int frameMode
        {
            get { return (int) this["frameMode"]; }
            set { this["frameMode"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool firstStart
        {
            get { return (bool) this["firstStart"]; }
            set { this["firstStart"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool connected
        {
            get { return (bool) this["connected"]; }
            set { this["connected"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("450, 600")]
        public System.Drawing.Size mainSize
        {
            get { return (System.Drawing.Size) this["mainSize"]; }
            set { this["mainSize"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("100, 100")]
        public System.Drawing.Point mainPos
        {
            get { return (System.Drawing.Point) this["mainPos"]; }
            set { this["mainPos"] = value; }
        }
    }
}
