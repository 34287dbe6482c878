/*
 * A rate limit: one call asks whether tokens remain, another spends some.
 */
namespace TorvaRa.Networking.Realtime
{
    public interface IRateLimiter
    {
        bool HasTokens();
        void ConsumeTokens(int count);
    }
}
