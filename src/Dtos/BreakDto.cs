/*
 * Holds one scheduled break as entry time, exit time and duration.
 */
using System;

namespace time.track.logic.Dtos
{
    public class BreakDto
    {
        public DateTime EntryHour { get; set; }
        public DateTime ExitHour { get; set; }
        public TimeSpan TsDuration { get; set; }
    }
}
