namespace mirazo.Device
{
    internal enum DeviceState
    {
        NotStarted,
        Running,
        Unavailable
    }
}
