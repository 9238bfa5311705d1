/*
 * Pairs a day's schedule with whether the employee has one.
 */
using time.track.logic.Dtos;

namespace time.track.logic
{
    public class Schedules
    {
        public bool EmployeeHasSchedule { get; set; }
        public SchedulesDto SchedulesDto { get; set; } = new SchedulesDto();
    }
}
