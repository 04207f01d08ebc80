/*
 * Holds one token set with an absolute UTC expiry, taken from the caller or computed from
 * expires_in at construction; ShouldRefresh compares the time left with the original lifetime.
 */
using System;

namespace ElteLix.SecurePullPrint.Service.OpenId
{
    public class Token
    {
        public Token(string access_token, string token_type, long expires_in, string refresh_token, DateTime? expire_datetime = null)
        {
            AccessToken = access_token;
            TokenType = token_type;
            ExpiresIn = expires_in;
            RefreshToken = refresh_token;

            // A non-UTC expiry would be compared against DateTime.UtcNow in ShouldRefresh and give
            // the wrong remaining time, so it is rejected up front.
            if (expire_datetime != null && expire_datetime.Value.Kind != DateTimeKind.Utc)
            {
                throw new ArgumentException("'expire_datetime' must be in UTC.");
            }

            ExpireDateTime = expire_datetime
                ?? DateTime.UtcNow.AddSeconds(expires_in);
        }

        public string AccessToken { get; private set; }
        public string Scope { get; internal set; }
        public string TokenType { get; private set; }
        public long ExpiresIn { get; private set; }
        public string RefreshToken { get; internal set; }
        public string IdToken { get; private set; }
        public DateTime ExpireDateTime { get; private set; }

        public bool ShouldRefresh()
        {
            const int refreshWithinPercent = 10;

            // Example: ExpiresIn 3600 with 300 s left gives 300*100/3600 ≈ 8.3 < 10, so refresh.
            // With ExpiresIn 0 the divisor becomes 1 and expiry is already now, so such tokens
            // always report true.
            var lifeTimeLeftWithinPercent = (ExpireDateTime - DateTime.UtcNow).TotalSeconds * 100d / Math.Max(ExpiresIn, 1);
            return lifeTimeLeftWithinPercent < refreshWithinPercent;
        }
    }
}
