/*
 * A callback that reports only whether an operation succeeded.
 */
namespace TorvaRa.Networking
{
    public delegate void SuccessFailDelegate(bool success);
}
