namespace TorvaRa.Networking.UserData
{
    /// <summary>
    /// Server is the game's name for taking the remote copy.
    /// </summary>
    public enum ConflictResolutionType
    {
        Local,
        Remote,
        Server = Remote
    }
}
