/*
 * Names two kinds of server: the default one and IAP verification.
 */
namespace TorvaRa.Networking
{
    public enum ServerType
    {
        Default,
        IAPVerification
    }
}
