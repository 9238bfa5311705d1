/*
 * Pins down how one day's overtime is split among types and how absences are looked up. Each test
 * sets a few parameters, a schedule, movements and an active type list, then compares the stored
 * rows. Which ids appear in the Types table decides the candidate types. The same 2 or 3 hours
 * therefore land on different ids as each rule switches on or off.
 */
using System;
using System.Data;
using time.track.utils.Shared;
using Xunit;

namespace time.track.logic.tests
{
    /// <summary>
    /// The rules that AddExtraHours and HasEmployeeAbsences rest on.
    /// </summary>
    public class RuleTests : CoreTestBase
    {
        private const string Entry = SharedUtils.EntryMovement;
        private const string Exit = SharedUtils.ExitMovement;

        private static readonly DateTime Tuesday = Wednesday.AddDays(-1);

        /// <summary>
        /// Steps are 15 min. With RoundExtraHoursUp, 68 min is 8 past 60, more than half a step, so
        /// 75 min = 1.25; 67 min stays at 60 = 1.00; 113 min goes to 120 = 2.00. Without it, 104
        /// min drops to 90 = 1.50. For 1:07:42 the 42 seconds are expected not to lift 67 min to
        /// the next step.
        /// </summary>
        [Theory]
        [InlineData(true, "1:08", 1.25)]
        [InlineData(true, "1:07", 1.00)]
        [InlineData(true, "1:53", 2.00)]
        [InlineData(false, "1:44", 1.50)]
        [InlineData(true, "1:07:42", 1.00)]
        public void Rounding_GoesToStepsOfMinTimeForExtraHours(bool roundUp, string extraHours, double expected)
        {
            Logic.Parameters.ParametersDto.RoundParamExtraHours = true;
            Logic.Parameters.ParametersDto.RoundExtraHoursUp = roundUp;
            Logic.Parameters.ParametersDto.MinTimeForExtraHours = 15;
            SetSchedule(9, 18);

            AddExtraHours(Wednesday, extraHours, Moviments(Wednesday, 9, Entry, 20, Exit), Types(0, Day));

            AssertRecorded(Wednesday, Row(Day, Wednesday, expected));
        }

        [Fact]
        public void Types_WithFactorZeroAreNeverRecorded()
        {
            SetSchedule(9, 18);
            DataTable types = Types(0, Day, Remainder);
            // Setting Day's factor to 0 makes the expected 2 h skip it and land on Remainder.
            types.Rows[0]["factor"] = 0m;

            AddExtraHours(Wednesday, "2:00", Moviments(Wednesday, 9, Entry, 20, Exit), types);

            AssertRecorded(Wednesday, Row(Remainder, Wednesday, 2));
        }

        [Theory]
        [InlineData(true, "country-" + Day)]
        [InlineData(false, null)]
        public void Types_ByCountryDecidesTheCountryType(bool byCountry, string expected)
        {
            SetSchedule(9, 18);

            // With byCountry false the column is expected to be NULL; it reads back as DBNull,
            // which "as string" turns into null.
            AddExtraHours(Wednesday, "2:00", Moviments(Wednesday, 9, Entry, 20, Exit), Types(0, Day), byCountry: byCountry);

            DataTable table = Logic.DbMethods.GetEmployeeDatePeriodExtraHours(IdEmployee, Wednesday, Wednesday);
            Assert.Equal(expected, table.Rows[0]["idTypeExtraHoursByCountry"] as string);
        }

        [Fact]
        public void DayOff_WithoutScheduleTakesAll()
        {
            // No SetSchedule call, so EmployeeHasSchedule is false and all 2 h are expected on
            // DayOff even though Day is active.
            AddExtraHours(Wednesday, "2:00", Moviments(Wednesday, 9, Entry, 20, Exit), Types(0, DayOff, Day));

            AssertRecorded(Wednesday, Row(DayOff, Wednesday, 2));
        }

        /// <summary>
        /// Movements run from Tuesday 23:00 to Wednesday 02:00 and from 09:00 to 18:00. Without a
        /// Tuesday schedule, Tuesday's hour 23:00–24:00 is expected as DayOff on Tuesday and the 2
        /// h after midnight as Day. A schedules row on Tuesday keeps all 3 h on Wednesday.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void DayOff_TimeBeforeTheScheduleGoesToTheDayBeforeWithoutSchedule(bool dayBeforeHasSchedule)
        {
            Logic.Parameters.ParametersDto.TimeBeforeOrAfterScheduleAsDayOff = true;
            SetSchedule(9, 18);
            if (dayBeforeHasSchedule)
            {
                Execute("INSERT INTO schedules (idEmployee, date, isOpen, isHourTicket) VALUES (@p0, @p1, 1, 0)",
                    IdEmployee, Utils.DateTimeToString(Tuesday));
            }

            AddExtraHours(Wednesday, "3:00", Moviments(Wednesday, -1, Entry, 2, Exit, 9, Entry, 18, Exit), Types(0, DayOff, Day));

            if (dayBeforeHasSchedule)
            {
                AssertRecorded(Wednesday, Row(Day, Wednesday, 3));
            }
            else
            {
                AssertRecorded(Wednesday, Row(DayOff, Tuesday, 1), Row(Day, Wednesday, 2));
            }
        }

        [Theory]
        [InlineData(false, Holiday)]
        [InlineData(true, Day)]
        public void Holiday_TakesAllUnlessItGoesNormalWithSchedule(bool goesNormal, string expected)
        {
            // isHoliday is true, so the 2 h go to Holiday unless the flag sends them to the normal
            // Day type.
            Logic.Parameters.ParametersDto.ExtraHoursOnHolidaysGoesNormal = goesNormal;
            SetSchedule(9, 18);

            AddExtraHours(Wednesday, "2:00", Moviments(Wednesday, 9, Entry, 20, Exit), Types(0, Holiday, Day), isHoliday: true);

            AssertRecorded(Wednesday, Row(expected, Wednesday, 2));
        }

        /// <summary>
        /// A null employee is bound as DBNull, giving a holiday for everyone. For a holiday that
        /// applies to this employee, the hour 23:00–24:00 on Tuesday is expected as Holiday and the
        /// rest as Day. A holiday for employee "2" is not found, so all 3 h are expected as Day.
        /// </summary>
        [Theory]
        [InlineData(null, true)]
        [InlineData(IdEmployee, true)]
        [InlineData("2", false)]
        public void Holiday_TheDayBeforeReceivesTheTimeBeforeTheSchedule(string holidayEmployee, bool received)
        {
            Logic.Parameters.ParametersDto.TimeBeforeOrAfterScheduleAsDayOff = true;
            SetSchedule(9, 18);
            Execute("INSERT INTO holidays (date, idEmployee) VALUES (@p0, @p1)",
                Utils.DateTimeToString(Tuesday), (object)holidayEmployee ?? DBNull.Value);

            AddExtraHours(Wednesday, "3:00", Moviments(Wednesday, -1, Entry, 2, Exit, 9, Entry, 18, Exit), Types(0, Holiday, Day));

            if (received)
            {
                AssertRecorded(Wednesday, Row(Holiday, Tuesday, 1), Row(Day, Wednesday, 2));
            }
            else
            {
                AssertRecorded(Wednesday, Row(Day, Wednesday, 3));
            }
        }

        [Theory]
        [InlineData(4, false, Sunday)]
        [InlineData(4, true, Day)]
        [InlineData(3, false, Saturday)]
        [InlineData(3, true, Day)]
        public void Weekend_TakesAllUnlessItGoesNormalWithSchedule(int daysAfter, bool goesNormal, string expected)
        {
            // Both flags are set together; Wednesday plus 3 days is a Saturday and plus 4 a
            // Sunday, so each case tests one weekend day.
            Logic.Parameters.ParametersDto.ExtraHoursOnSundayGoesNormal = goesNormal;
            Logic.Parameters.ParametersDto.ExtraHoursOnSaturdayGoesNormal = goesNormal;
            SetSchedule(9, 18);
            DateTime date = Wednesday.AddDays(daysAfter);

            AddExtraHours(date, "2:00", Moviments(date, 9, Entry, 20, Exit), Types(0, Sunday, Saturday, Day));

            AssertRecorded(date, Row(expected, date, 2));
        }

        [Fact]
        public void Monthly_UntilLimitRecordsWhatFitsInThePeriod()
        {
            // The period starts on day 5, so the 5 h on day 4 fall outside it and the 9 h on day 6
            // count. With a limit of 10, 10 − 9 = 1 h is expected on UntilLimit and the other 2 h
            // on Day.
            Logic.Parameters.ParametersDto.FirstDayOfProcessingExtraHoursUntilAndAfterLimit = 5;
            Logic.DbMethods.AddExtraHours(new DateTime(2026, 12, 4), "5", Day, IdEmployee, "NULL", new DateTime(2026, 12, 4));
            Logic.DbMethods.AddExtraHours(new DateTime(2026, 12, 6), "9", Day, IdEmployee, "NULL", new DateTime(2026, 12, 6));
            SetSchedule(9, 18);

            AddExtraHours(Wednesday, "3:00", Moviments(Wednesday, 9, Entry, 21, Exit), Types(10, UntilLimit, Day));

            AssertRecorded(Wednesday, Row(UntilLimit, Wednesday, 1), Row(Day, Wednesday, 2));
        }

        [Theory]
        [InlineData("10", AfterLimit)]
        [InlineData("9", Day)]
        public void Monthly_AfterLimitTakesAllOnceReached(string earlierHours, string expected)
        {
            // With the default period start of 1, the earlier row counts. Reaching 10 before this
            // day sends all 3 h to AfterLimit. With 9 the limit was not yet reached, so all 3 h
            // are expected on Day, even though 9 + 3 passes it.
            Logic.DbMethods.AddExtraHours(new DateTime(2026, 12, 1), earlierHours, Day, IdEmployee, "NULL", new DateTime(2026, 12, 1));
            SetSchedule(9, 18);

            AddExtraHours(Wednesday, "3:00", Moviments(Wednesday, 9, Entry, 21, Exit), Types(10, AfterLimit, Day));

            AssertRecorded(Wednesday, Row(expected, Wednesday, 3));
        }

        [Fact]
        public void Night_WithScheduleRecordsTheLateExitPastTheNightStart()
        {
            // Exit at 23:00 is past the 20:00 schedule end; the hour 22:00–23:00 is expected as
            // Night and one hour as Day.
            SetSchedule(9, 20);

            AddExtraHours(Wednesday, "3:00", Moviments(Wednesday, 9, Entry, 23, Exit), Types(0, Night, Day));

            AssertRecorded(Wednesday, Row(Night, Wednesday, 1), Row(Day, Wednesday, 1));
        }

        [Fact]
        public void Night_WithoutScheduleTakesTheLastMovementAfterTheNightStart()
        {
            // No schedule is set; 22:00–23:30 gives 1.5 h of Night, and the 0.5 h left of the 2 h
            // goes to Remainder.
            AddExtraHours(Wednesday, "2:00", Moviments(Wednesday, 14, Entry, 23.5, Exit), Types(0, Night, Remainder));

            AssertRecorded(Wednesday, Row(Night, Wednesday, 1.5), Row(Remainder, Wednesday, 0.5));
        }

        [Fact]
        public void Night_WithoutScheduleGivesBackNoMoreThanItCounted()
        {
            // Worked from 23:00 to 08:00 the next day with 1 h of overtime; no Night row is
            // expected and the hour goes to Remainder.
            AddExtraHours(Wednesday, "1:00", Moviments(Wednesday, 23, Entry, 32, Exit), Types(0, Night, Remainder));

            AssertRecorded(Wednesday, Row(Remainder, Wednesday, 1));
        }

        [Fact]
        public void Night_BreakShorterThanScheduledCountsTheTimeWorkedInItsWindow()
        {
            // The scheduled break is 22:30–23:00 (30 min) but the one taken is 22:45–23:00, 15 min
            // shorter. Those 15 min lie in the night window and are expected as 0.25 h of Night.
            SetSchedule(15, 24);
            Schedule.SchedulesDto.BreaksList.Add(new Dtos.BreakDto
            {
                EntryHour = Wednesday.AddHours(22.5), ExitHour = Wednesday.AddHours(23), TsDuration = TimeSpan.FromMinutes(30)
            });

            AddExtraHours(Wednesday, "0:15", Moviments(Wednesday, 15, Entry, 22.75, SharedUtils.StartBreakMovement,
                23, SharedUtils.EndBreakMovement, 24, Exit), Types(0, Night, Remainder));

            AssertRecorded(Wednesday, Row(Night, Wednesday, 0.25));
        }

        [Fact]
        public void Night_KeepsThePartOfAMinuteOfThePool()
        {
            // The schedule ends at 22:10 and the exit is at 23:30: 80 min past the night start,
            // 1.333… h, which is expected to be stored as 1.33.
            SetSchedule(14, 22 + 10 / 60.0);

            AddExtraHours(Wednesday, "1:20", Moviments(Wednesday, 14, Entry, 23.5, Exit), Types(0, Night, Remainder));

            AssertRecorded(Wednesday, Row(Night, Wednesday, 1.33));
        }

        [Fact]
        public void OverHours_TakeWhatExceedsTwoAndOneHours()
        {
            // Worked 12.5 h against 9, giving 3.5 h of overtime. Over2 is expected to take what
            // passes 2 h (1.5), Over1 the hour from 1 to 2, and Day the first hour.
            SetSchedule(9, 18);

            AddExtraHours(Wednesday, "3:30", Moviments(Wednesday, 9, Entry, 21.5, Exit), Types(0, Over2, Over1, Day));

            AssertRecorded(Wednesday, Row(Over2, Wednesday, 1.5), Row(Over1, Wednesday, 1), Row(Day, Wednesday, 1));
        }

        /// <summary>
        /// When both remainder ids are active, Remainder takes the 2 h. OtherRemainder takes them
        /// when it is the sole id. With no ids the table is empty and nothing may be stored.
        /// </summary>
        [Theory]
        [InlineData(Remainder, Remainder, OtherRemainder)]
        [InlineData(OtherRemainder, OtherRemainder)]
        [InlineData(null)]
        public void Remainder_TakesWhatIsLeftBeforeTheOtherRemainder(string expected, params string[] types)
        {
            SetSchedule(9, 18);

            AddExtraHours(Wednesday, "2:00", Moviments(Wednesday, 9, Entry, 20, Exit), Types(0, types));

            if (expected == null)
            {
                AssertRecorded(Wednesday);
            }
            else
            {
                AssertRecorded(Wednesday, Row(expected, Wednesday, 2));
            }
        }

        /// <summary>
        /// The period runs from day 1 to day 5 and the date is Wednesday. An absence on Wednesday
        /// is found under isento but falls outside the period otherwise. One on day 3 overlaps the
        /// period but not Wednesday's day. An absence of employee "2" is never found for this
        /// employee.
        /// </summary>
        [Theory]
        [InlineData(IdEmployee, 9, true, true)]
        [InlineData(IdEmployee, 9, false, false)]
        [InlineData(IdEmployee, 3, false, true)]
        [InlineData(IdEmployee, 3, true, false)]
        [InlineData("2", 3, false, false)]
        public void Absences_IsentoLooksAtTheDayOthersAtThePeriod(string absenceEmployee, int absenceDay, bool isento, bool expected)
        {
            AddAbsence(absenceEmployee, new DateTime(2026, 12, absenceDay), 0);

            Assert.Equal(expected, Core.HasEmployeeAbsences(IdEmployee, new DateTime(2026, 12, 1), new DateTime(2026, 12, 5), Wednesday, isento));
        }
    }
}
