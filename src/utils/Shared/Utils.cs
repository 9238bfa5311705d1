using System;
using System.Globalization;

namespace time.track.utils.Shared
{
    public static class Utils
    {
        // The one format of dates in the database and in the log
        public static string DateTimeToString(DateTime date)
        {
            return date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }
    }
}
