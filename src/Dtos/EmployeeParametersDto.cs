using System;

namespace time.track.logic.Dtos
{
    public class EmployeeParametersDto
    {
        // Only the time of day of the night window is used
        public DateTime ExtraHourNightShift { get; set; }
        public DateTime ExtraHourNightShiftEnd { get; set; }
    }
}
