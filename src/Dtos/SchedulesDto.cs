/*
 * Holds one day's scheduled entry and exit, tolerance bounds and breaks.
 */
using System;
using System.Collections.Generic;

namespace time.track.logic.Dtos
{
    public class SchedulesDto
    {
        public DateTime EntryHour { get; set; }
        public DateTime ExitHour { get; set; }
        // Tolerance before the entry and after the exit
        public DateTime StartEntryHour { get; set; }
        public DateTime StopExitHour { get; set; }
        /// <summary>
        /// Initialised so callers can add breaks without creating the list.
        /// </summary>
        public List<BreakDto> BreaksList { get; set; } = new List<BreakDto>();
    }
}
