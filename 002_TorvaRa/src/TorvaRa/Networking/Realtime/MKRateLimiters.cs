/*
 * Rate limiters for outgoing messages. UnlimitedRate always allows sending. RateLimiter is a token
 * bucket that starts full and refills one token per interval of unscaled time, capped at its
 * starting count.
 */
using UnityEngine;

namespace TorvaRa.Networking.Realtime {
    public class UnlimitedRate : IRateLimiter {
        public UnlimitedRate () {}
        public bool HasTokens () {
            return true;
        }

        public void ConsumeTokens (int count) {}
    }

    public class RateLimiter : IRateLimiter {
        int maxTokens;
        int tokenCount;
        float secondsPerToken;
        float lastTokenTime;
        public RateLimiter(int tokenCount, float secondsPerToken) {
            this.tokenCount = tokenCount;
            this.secondsPerToken = secondsPerToken;
            this.maxTokens = tokenCount;
            lastTokenTime = Time.unscaledTime;
        }

        public bool HasTokens () {
            // A non-positive interval falls back to one second. Example: with an interval of 0.5
            // and 1.3 s elapsed, 2 tokens are added and lastTokenTime advances by 1.0, so the
            // leftover 0.3 s counts toward the next token.
            float interval = secondsPerToken > 0f ? secondsPerToken : 1f;
            int tokens = (int)((Time.unscaledTime - lastTokenTime) / interval);
            if (tokens > 0) {
                tokenCount = Mathf.Min (tokenCount + tokens, maxTokens);
                lastTokenTime += tokens * interval;
            }
            return tokenCount > 0;
        }

        public void ConsumeTokens (int count) {
            tokenCount -= count;
        }
    }
}
