using System;

namespace Seldelio.DctEthernetComms.Common
{
    /// <summary>
    /// Small conversions used by the transfers.
    /// </summary>
    public static class UtilityServices
    {
        /// <summary>
        /// Whole seconds since 1 January 1970 UTC.
        /// </summary>
        public static long ConvertToUnixTimestamp(DateTime date)
        {
            return (long)(date.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        }
    }
}
