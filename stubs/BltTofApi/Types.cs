// Replaces the maker's ToF API, which can't be had here: the types that the suite and its tool
// DLLs share.
namespace Blt_Tof_Api_Ext
{
    /// <summary>
    /// The device types, with the numbers that the devices report. The Bta...LibDevice values
    /// stand for a whole plugin and don't fit a ushort.
    /// </summary>
    public enum DeviceType
    {
        Unknown            = 0,
        BtaEthLibDevice    = 2228224,
        BtaP100LibDevice   = 2228225,
        BtaUvcLibDevice    = 2228226,
        Argos3dP100        = 41924,
        Argos3dP310        = 39846,
        Argos3dP320        = 45856,
        Argos3dP510        = 20530,
        SentisTofM100      = 43457,
        TimUp19kS3Spartan6 = 5035,
        TimUp19kS3Eth      = 31068,
        TimUpOPT8140       = 23083
    }

    public enum Status
    {
        Ok = 0,
        InvalidParameter,
        DeviceUnreachable,
        NotConnected
    }

    public enum EventId
    {
        Information,
        Error,
        Connected,
        ConnectionLost,
        Disconnected
    }

    /// <summary>
    /// What the frame queue does when it is full. The window casts a combo index to it, so the
    /// values run 0, 1, 2.
    /// </summary>
    public enum QueueMode
    {
        DropOldest = 0,
        DropNewest = 1,
        DoNotQueue = 2
    }

    /// <summary>
    /// What a frame holds. The window casts a combo index to it, so the values run 0, 1, 2.
    /// </summary>
    public enum FrameMode
    {
        DistanceAmplitude   = 0,
        PointCloud          = 1,
        PointCloudAmplitude = 2
    }

    public enum ProgramMode
    {
        SimpleMode,
        DemoMode,
        ExpertMode
    }

    /// <summary>
    /// What a tool window is opened with. A windowState other than 0 opens it at windowPosX,
    /// windowPosY.
    /// </summary>
    public struct WindowConfig
    {
        public BltTofApiExt bltTofApiExt;
        public ProgramMode programMode;
        public int windowState;
        public int windowPosX;
        public int windowPosY;
        public float openGlPosX;
        public float openGlPosY;
        public float openGlPosZ;
        public float openGlAngleX;
        public float openGlAngleY;
    }

    /// <summary>
    /// Tool forms that follow the suite's program mode.
    /// </summary>
    public interface WindowInterface
    {
        void setProgramMode(ProgramMode programMode);
    }
}
