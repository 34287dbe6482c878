namespace TorvaRa.Networking
{
    /// <summary>
    /// None, Off and Disabled all mean no logging; the modules compare with "> Off".
    /// </summary>
    public enum LoggingMode
    {
        None = 0,
        Off = 0,
        Disabled = 0,
        ErrorsOnly = 1,
        Verbose = 2
    }
}
