/*
 * Checks two Core entry points against the SQLite file: absence lookup under the approval flag,
 * and recording overtime when a single type is active.
 */
using System;
using time.track.utils.Shared;
using Xunit;

namespace time.track.logic.tests
{
    public class CoreTests : CoreTestBase
    {
        /// <summary>
        /// Only the flag changes between the two pairs of asserts: the approved absence two days
        /// earlier is found both times, and the waiting one on Wednesday is found once the flag is
        /// true.
        /// </summary>
        [Fact]
        public void HasEmployeeAbsences_FindsWaitingAbsenceOnlyWhenAbsenceInNotApprove()
        {
            DateTime approvedDay = Wednesday.AddDays(-2);
            AddAbsence(IdEmployee, approvedDay, 0);
            AddAbsence(IdEmployee, Wednesday, 1);

            Assert.False(Core.HasEmployeeAbsences(IdEmployee, Wednesday, Wednesday, Wednesday, false));
            Assert.True(Core.HasEmployeeAbsences(IdEmployee, approvedDay, approvedDay, approvedDay, false));

            Logic.Parameters.ParametersDto.AbsenceInNotApprove = true;
            Assert.True(Core.HasEmployeeAbsences(IdEmployee, Wednesday, Wednesday, Wednesday, false));
            Assert.True(Core.HasEmployeeAbsences(IdEmployee, approvedDay, approvedDay, approvedDay, false));
        }

        [Fact]
        public void AddExtraHours_RecordsTheDayType()
        {
            SetSchedule(9, 18);

            // Worked 09:00–20:00 against 09:00–18:00; the 2 h given are all expected on Day, the
            // single active type.
            AddExtraHours(Wednesday, "2:00", Moviments(Wednesday, 9, SharedUtils.EntryMovement, 20, SharedUtils.ExitMovement),
                Types(0, Day));

            AssertRecorded(Wednesday, Row(Day, Wednesday, 2));
        }
    }
}
