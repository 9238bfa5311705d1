/*
 * Holds the global flags and numbers that govern absence lookup and the splitting and rounding of
 * overtime; callers set them on the Parameters held by Logic.
 */
namespace time.track.logic.Dtos
{
    public class ParametersDto
    {
        /// <summary>
        /// The tests expect waiting absences to count in HasEmployeeAbsences when this is true.
        /// </summary>
        public bool AbsenceInNotApprove { get; set; }
        public bool AutomaticApproveSystemFaults { get; set; }
        public bool RoundParamExtraHours { get; set; }
        public bool RoundExtraHoursUp { get; set; }
        // Rounding step in minutes
        public double MinTimeForExtraHours { get; set; }
        public bool TimeBeforeOrAfterScheduleAsDayOff { get; set; }
        public bool ExtraHoursOnHolidaysGoesNormal { get; set; }
        public bool ExtraHoursOnSaturdayGoesNormal { get; set; }
        public bool ExtraHoursOnSundayGoesNormal { get; set; }
        public bool ExtraHoursDiscountTolerancePeriod { get; set; }
        public bool IgnoreSecondsOfMovements { get; set; }
        // Day of the month on which the monthly until/after limit period starts
        public int FirstDayOfProcessingExtraHoursUntilAndAfterLimit { get; set; } = 1;
    }
}
