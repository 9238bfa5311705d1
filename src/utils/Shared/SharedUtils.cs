/*
 * Holds the movement type ids and small converters for raw row values. IsEntryMovement and
 * IsExitMovement sort the five ids into those that open and those that close a stretch of work.
 * GetDateTime and GetDouble turn raw values into typed ones.
 */
using System;

namespace time.track.utils.Shared
{
    public static class SharedUtils
    {
        // Movement types
        public const string EntryMovement = "eeb35178-2937-4355-ad38-810ca520d30e";
        public const string ExitMovement = "15fdeb65-f005-4af2-bce3-b65007b2044a";
        public const string OtherExitMovement = "537680e4-965b-4464-a75d-9571fca36bb5";
        public const string StartBreakMovement = "0570cc01-35b1-4060-a64b-dc047fcb5276";
        public const string EndBreakMovement = "3bcaa292-b6e5-4d96-953a-7dda7e2d33c0";

        public static DateTime GetDateTime(object value, bool ignoreSeconds)
        {
            DateTime date = Convert.ToDateTime(value);
            if (ignoreSeconds)
            {
                // Rebuilds the value with seconds set to zero, which also drops milliseconds but
                // keeps Kind: 09:00:42.5 becomes 09:00:00.
                date = new DateTime(date.Year, date.Month, date.Day, date.Hour, date.Minute, 0, date.Kind);
            }

            return date;
        }

        public static double GetDouble(object value, double defaultValue)
        {
            // null and DBNull give an empty string, which is no number
            double result;
            // Parsing uses the current culture, so which decimal separator is accepted depends on
            // it; text that fails to parse gives defaultValue.
            if (double.TryParse(Convert.ToString(value), out result))
            {
                return result;
            }

            return defaultValue;
        }

        public static bool IsEntryMovement(string movimentType)
        {
            // A break end opens a stretch of work, just as an entry does.
            return movimentType == EntryMovement || movimentType == EndBreakMovement;
        }

        public static bool IsExitMovement(string movimentType)
        {
            // A break start closes a stretch just as both exit types do.
            return movimentType == ExitMovement || movimentType == OtherExitMovement || movimentType == StartBreakMovement;
        }
    }
}
