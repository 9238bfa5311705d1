/*
 * Splits one day's extra time for an employee into typed records, writing each through
 * _logic.DbMethods.AddExtraHours. The amount first loses its seconds, may be snapped to a
 * configured minute step, and is rounded to two decimals. It is then held in a running pool,
 * parExtraHours, that each later block draws from in a fixed order: spill into an unscheduled day
 * before or after, spill next to a holiday, holiday or weekend, two monthly-limit checks, the
 * night window, the over-two and over-one hour tiers, daytime, and a final catch-all. Only types
 * with a positive factor take part. Many blocks return once they take the whole pool, so block
 * order decides which type gets the time.
 */
using System;
using System.Collections.Generic;
using System.Data;
using time.track.logic.Dtos;
using time.track.utils.Shared;

namespace time.track.logic
{
    public partial class Core
    {
        #region Methods

        /// <summary>
        /// Add the extraHours in the respective tables 
        /// </summary>
        /// <param name="todayMoviments"></param>
        /// <param name="employeeParameters"></param>
        /// <param name="schedule"></param>
        /// <param name="allExtraHoursType"></param>
        public void AddExtraHours(string idEmployee, DateTime date, TimeSpan extraHours, bool haveSchedule, DataTable todayMoviments,
            EmployeeParameters employeeParameters, Schedules schedule, DateTime startDay, DateTime endDay, bool removeBreakHour,
            bool byCountry, DataTable allExtraHoursType, bool isHoliday)
        {
            // Subtracting the Seconds component keeps whole minutes. For example, 1:07:42 becomes
            // 1:07:00, so TotalHours later reads about 1.1167 rather than 1.1283, and the minute
            // rounding below sees exactly 7 minutes.
            extraHours = extraHours.Subtract(TimeSpan.FromSeconds(extraHours.Seconds)); //ignore seconds

            // Running pool of extra time in decimal hours. Every record written below subtracts
            // from it, and a block that books the whole pool and returns leaves nothing for the
            // blocks that follow it.
            double parExtraHours;
            // When this parameter is set, only the minutes part is snapped to a multiple of
            // MinTimeForExtraHours. The hours stay as they are, except when rounding up reaches 60
            // minutes and carries one hour forward.
            if (_logic.Parameters.ParametersDto.RoundParamExtraHours)
            {
                // Step size in minutes. A value of zero makes the division on the next line throw
                // DivideByZeroException. A step that does not divide 60 leaves the top of the hour
                // unchecked: with 25 there are two slices, (0,25) and (25,50), so minutes 50 to 59
                // pass through unrounded.
                int minToRound = Convert.ToInt32(_logic.Parameters.ParametersDto.MinTimeForExtraHours);
                // Number of step-wide slices in one hour. A step of 15 gives four slices starting
                // at 0, 15, 30 and 45. A step above 60 gives zero, the loop never runs, and the
                // minutes are kept as they are.
                int minCounter = 60 / minToRound;
                // Each pass tests one slice and at most one slice can match. A changed value
                // always lands exactly on a slice edge, and no later open-interval test accepts an
                // edge, so a value is never rounded twice in the same call.
                for (int i = 0; i < minCounter; i++)
                {
                    // The first slice is handled on its own because its lower edge is zero.
                    // Rounding down here clears the minutes completely, and rounding up moves them
                    // to exactly one step.
                    if (i == 0)
                    {
                        // Minutes strictly between zero and the step. An exact zero needs no
                        // rounding and is skipped.
                        if (extraHours.Minutes > 0 && extraHours.Minutes < minToRound)
                        {
                            // With RoundExtraHoursUp the nearer edge wins and a tie at half a step
                            // goes up. Without it the minutes are cut down to the slice start
                            // whatever their size.
                            if (_logic.Parameters.ParametersDto.RoundExtraHoursUp)
                            {
                                // Half of the configured step is the threshold that decides
                                // between the lower and upper edge of the first slice.
                                double halfStep = _logic.Parameters.ParametersDto.MinTimeForExtraHours / 2;
                                // Take a step of 15 and 1:08. Eight minutes is past half the step,
                                // so the value goes to 1:15. At 1:05 it would drop to 1:00
                                // instead.
                                if (extraHours.Minutes >= halfStep)
                                {
                                    // Adds the distance to the step edge. From 0:08 with a step of
                                    // 15 that adds 7 minutes, so the result is 0:15.
                                    extraHours = extraHours.Add(TimeSpan.FromMinutes(minToRound - extraHours.Minutes));
                                }
                                else
                                {
                                    // Below half a step the minutes are removed. A bare 0:05 with
                                    // a step of 15 becomes zero, and the method then returns at
                                    // the pool check further down without writing anything.
                                    extraHours = extraHours.Subtract(TimeSpan.FromMinutes(extraHours.Minutes));
                                }
                            }
                            else
                            {
                                // Round-down mode drops the minutes of the first slice. For
                                // example, 2:09 with a step of 15 becomes 2:00.
                                extraHours = extraHours.Subtract(TimeSpan.FromMinutes(extraHours.Minutes));
                            }
                        }
                    }
                    else
                    {
                        // The interval is open at both ends, so a value already sitting on an
                        // edge, such as 30 minutes with a step of 15, is left untouched.
                        if (extraHours.Minutes > minToRound * i && extraHours.Minutes < minToRound * (i + 1))
                        {
                            // Same nearest-edge choice as in the first slice, applied relative to
                            // this slice's start.
                            if (_logic.Parameters.ParametersDto.RoundExtraHoursUp)
                            {
                                // Half a step again, but here it is compared with the minutes past
                                // the slice start, not with the raw minutes.
                                double halfStep = _logic.Parameters.ParametersDto.MinTimeForExtraHours / 2;
                                // Minutes past this slice's start. With a step of 15 and 2:38, i
                                // is 2, the slice starts at 30, and calcMin is 8.
                                int calcMin = extraHours.Minutes - (minToRound * i);
                                // Eight is past half of 15, so the example rounds up. A calcMin of
                                // 4 would round down instead.
                                if (calcMin >= halfStep)
                                {
                                    // Rounds up to the next edge. Continuing the example, 15 - 8 =
                                    // 7 minutes are added and 2:38 becomes 2:45. From 2:53, adding
                                    // 7 reaches 3:00, and the hour carries.
                                    extraHours = extraHours.Add(TimeSpan.FromMinutes(minToRound - calcMin));
                                }
                                else
                                {
                                    // Adds a negative amount that pulls the minutes back to the
                                    // slice start. For 2:34 with a step of 15, this adds 30 - 34 =
                                    // -4 and gives 2:30.
                                    extraHours = extraHours.Add(TimeSpan.FromMinutes((minToRound * i) - extraHours.Minutes));
                                }
                            }
                            else
                            {
                                // Round-down mode for the later slices, using the same arithmetic.
                                // For 1:44 with a step of 15, i is 2 and the result is 1:30.
                                extraHours = extraHours.Add(TimeSpan.FromMinutes((minToRound * i) - extraHours.Minutes));
                            }
                        }
                    }
                }
                // Converts the rounded span to decimal hours. For example, 2:45 gives 2.75.
                parExtraHours = extraHours.TotalHours;
            }
            else
            {
                // Without rounding the exact minutes are kept. For example, 1:10 gives 1.1666…,
                // which becomes 1.17 after the two-decimal rounding that follows.
                parExtraHours = extraHours.TotalHours;
            }

            // The pool starts from this two-decimal figure. For example, 20 minutes enter as 0.33
            // hours, and all later caps compare against that rounded value.
            parExtraHours = Math.Round(parExtraHours, 2);
            // Zero after rounding, or a negative input, ends the call before any type table is
            // read or any record is written.
            if (parExtraHours <= 0)
            {
                return;
            }

            //get the tipsExtraHours
            Dictionary<string, string> allTypes = new Dictionary<string, string>();
            // A null or empty type table leaves the dictionary empty. Then no block below finds
            // its type, and only the final log line runs, reporting the undistributed hours.
            if (allExtraHoursType != null && allExtraHoursType.Rows.Count > 0)
            {
                // Walks every row of the type table; only rows with a positive factor end up in
                // the dictionary.
                for (int i = 0; i < allExtraHoursType.Rows.Count; i++)
                {
                    // The key is the row's type id as text. The value stored for it becomes the
                    // by-country argument of every record call for that type.
                    string id = allExtraHoursType.Rows[i]["idTypeExtraHours"].ToString();
                    // Rows whose factor is zero or negative are left out, which switches off their
                    // whole block below even though the type exists. A DBNull factor makes
                    // Convert.ToDecimal throw.
                    if (Convert.ToDecimal(allExtraHoursType.Rows[i]["factor"]) > 0)
                    {
                        // Dictionary.Add throws ArgumentException if the table lists the same id
                        // twice with a positive factor. When byCountry is false, each value is the
                        // four-letter text NULL, not a null reference.
                        allTypes.Add(id, byCountry ? allExtraHoursType.Rows[i]["idTypeExtraHoursByCountry"].ToString() : "NULL");
                    }
                }
            }

            // This block needs the type, a schedule, the TimeBeforeOrAfterScheduleAsDayOff
            // parameter, and at least one movement. Time worked before the shift on an earlier
            // calendar day, or after it into the next day, is booked on that neighbouring day, but
            // only if that day has no schedule of its own. What is booked leaves the pool, and the
            // remainder continues to the blocks below.
            if (allTypes.ContainsKey("20bc091b-dfce-43d9-b09d-d45a989ff213") && haveSchedule &&
                _logic.Parameters.ParametersDto.TimeBeforeOrAfterScheduleAsDayOff && todayMoviments.Rows.Count > 0)
            {
                // Places the scheduled entry on date's calendar day, then moves it one day if it
                // falls outside the startDay to endDay span. With startDay at 22:00 on date and an
                // entry at 06:00, the entry moves to 06:00 of the next day.
                DateTime scheduleEntry = new DateTime(date.Year, date.Month, date.Day, schedule.SchedulesDto.EntryHour.Hour, schedule.SchedulesDto.EntryHour.Minute, schedule.SchedulesDto.EntryHour.Second);
                // The forward move is tested first and the backward move second, so each bound
                // gets at most one shift in each direction.
                if (scheduleEntry < startDay) { scheduleEntry = scheduleEntry.AddDays(1); }
                if (scheduleEntry > endDay) { scheduleEntry = scheduleEntry.AddDays(-1); }
                // The scheduled exit is placed the same way. For a night schedule ending at 06:00
                // with startDay at 22:00 on date, it lands at 06:00 of the next day, after the
                // entry.
                DateTime scheduleExit = new DateTime(date.Year, date.Month, date.Day, schedule.SchedulesDto.ExitHour.Hour, schedule.SchedulesDto.ExitHour.Minute, schedule.SchedulesDto.ExitHour.Second);
                if (scheduleExit < startDay) { scheduleExit = scheduleExit.AddDays(1); }
                if (scheduleExit > endDay) { scheduleExit = scheduleExit.AddDays(-1); }
                // Earliest accepted start: the entry moved back by the hour, minute and second
                // parts of StartEntryHour, which is read as a length of time. An entry at 08:00
                // with StartEntryHour at 00:30 gives 07:30.
                DateTime startSchedule = scheduleEntry.AddHours(-schedule.SchedulesDto.StartEntryHour.Hour).AddMinutes(-schedule.SchedulesDto.StartEntryHour.Minute).AddSeconds(-schedule.SchedulesDto.StartEntryHour.Second);
                // Latest accepted end: the exit moved forward by the time parts of StopExitHour.
                // An exit at 17:00 with 01:00 gives 18:00.
                DateTime stopSchedule = scheduleExit.AddHours(schedule.SchedulesDto.StopExitHour.Hour).AddMinutes(schedule.SchedulesDto.StopExitHour.Minute).AddSeconds(schedule.SchedulesDto.StopExitHour.Second);
                // Row 0 and the last row are taken as the earliest and latest movements, so the
                // table is expected in time order.
                DateTime firstMovimentDate = Convert.ToDateTime(todayMoviments.Rows[0]["date"]);
                // The last movement decides below whether the day-after side is examined at all.
                DateTime lastMovimentDate = Convert.ToDateTime(todayMoviments.Rows[todayMoviments.Rows.Count - 1]["date"]);
                // Only when the first movement lies on an earlier calendar day than date, that is,
                // when the movements reach back across midnight into the previous day.
                if (firstMovimentDate < date.Date)
                {
                    // That first movement must also precede the earliest accepted start, so that
                    // it lies outside the scheduled shift.
                    if (firstMovimentDate < startSchedule)
                    {
                        //posible extra hours of the day before
                        DateTime yesterday = date.AddDays(-1);

                        // These outputs are filled by HasEmployeeSchedule, but only the call's
                        // return value matters here.
                        DataTable yesterdayDateTable;
                        bool yesterdayOpenHourticket;
                        bool yesterdayOpenNonHourticket;

                        //only when the employee has no schedule on that day
                        if (!HasEmployeeSchedule(idEmployee, yesterday, out yesterdayDateTable, out yesterdayOpenHourticket, out yesterdayOpenNonHourticket))
                        {
                            // Walks the movements from the earliest. Each entry before
                            // startSchedule is paired with the row right after it, whatever that
                            // row's type.
                            for (int i = 0; i < todayMoviments.Rows.Count; i++)
                            {
                                // The row's date and type are read fresh on each pass; the
                                // first-movement check above only opened this loop.
                                DataRow row = todayMoviments.Rows[i];
                                DateTime movimentDate = Convert.ToDateTime(row["date"]);
                                string movimentType = row["movimentType"].ToString();
                                // Only movements before the earliest accepted start count. Later
                                // ones are passed over, but the loop still runs to the end of the
                                // table.
                                if (movimentDate < startSchedule)
                                {
                                    // The i + 1 bound keeps the final row, which has no partner,
                                    // from reading past the table.
                                    if (SharedUtils.IsEntryMovement(movimentType) && i + 1 < todayMoviments.Rows.Count)
                                    {
                                        //get the time until next movement or midnight
                                        DateTime nextMovDate = Convert.ToDateTime(todayMoviments.Rows[i + 1]["date"]);
                                        // The interval is cut at date, so only the part before
                                        // that instant is booked on yesterday. With date at 00:00,
                                        // an entry at 22:30 the evening before and a next movement
                                        // at 01:00 give 22:30 to 00:00.
                                        if (nextMovDate > date) { nextMovDate = date; }
                                        // That example gives 1.5 hours. The value is not rounded,
                                        // so repeating fractions such as 0.3333 can appear in the
                                        // record.
                                        double extraHoursTotal = (nextMovDate - movimentDate).TotalHours;

                                        // Zero or negative spans record nothing. This covers an
                                        // entry that itself lies after date, where the capped end
                                        // falls before the entry.
                                        if (extraHoursTotal > 0)
                                        {
                                            // Never books more than the pool holds. A span of 1.5
                                            // hours against a pool of 1.2 books 1.2.
                                            if (extraHoursTotal > parExtraHours) { extraHoursTotal = parExtraHours; }

                                            //ADD
                                            _logic.DbMethods.AddExtraHours(yesterday, extraHoursTotal.ToString(),
                                                "20bc091b-dfce-43d9-b09d-d45a989ff213", idEmployee,
                                                allTypes["20bc091b-dfce-43d9-b09d-d45a989ff213"], date);
                                            // The booked part leaves the pool, so every block
                                            // after this one distributes only what remains.
                                            parExtraHours -= extraHoursTotal;

                                            // An empty pool ends the call at once. Otherwise
                                            // further early entries may still book, and the
                                            // day-after side is checked next.
                                            if (parExtraHours <= 0) { return; }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                //DAY after
                if (lastMovimentDate > date.Date.AddDays(1).AddSeconds(-1) && lastMovimentDate > stopSchedule)
                {
                    //posible extra hours of the day after
                    DateTime tomorrow = date.AddDays(1);

                    // Outputs of HasEmployeeSchedule are unused; only whether tomorrow has a
                    // schedule decides if its time can be booked there.
                    DataTable tomorrowDateTable;
                    bool tomorrowOpenHourticket;
                    bool tomorrowOpenNonHourticket;

                    //only when the employee has no schedule on that day
                    if (!HasEmployeeSchedule(idEmployee, tomorrow, out tomorrowDateTable,
                        out tomorrowOpenHourticket, out tomorrowOpenNonHourticket))
                    {
                        // Walks the movements from latest to earliest, pairing each late exit with
                        // the row before it, as a mirror of the day-before loop.
                        for (int i = todayMoviments.Rows.Count - 1; i >= 0; i--)
                        {
                            DataRow row = todayMoviments.Rows[i];
                            DateTime movimentDate = Convert.ToDateTime(row["date"]);
                            string movimentType = row["movimentType"].ToString();
                            // Only exits after the latest accepted end are considered. The test on
                            // the last movement above only opens this loop, so earlier late exits
                            // are examined too.
                            if (movimentDate > stopSchedule)
                            {
                                // The i - 1 bound stops the first row, which has no predecessor,
                                // from being paired.
                                if (SharedUtils.IsExitMovement(movimentType) && i - 1 >= 0)
                                {
                                    //get the time until next movement or midnight (reverse)
                                    DateTime nextMovDate = Convert.ToDateTime(todayMoviments.Rows[i - 1]["date"]);
                                    // The start of the span is raised to tomorrow, so only the
                                    // part after that instant goes to tomorrow. With date at
                                    // 00:00, a previous entry at 23:00 and an exit at 02:00 the
                                    // next day give 00:00 to 02:00, which is 2 hours.
                                    if (nextMovDate < tomorrow) { nextMovDate = tomorrow; }
                                    // This is negative when the exit lies before tomorrow, and the
                                    // positive check below then skips it.
                                    double extraHoursTotal = (movimentDate - nextMovDate).TotalHours;

                                    // Empty or reversed spans book nothing, and the loop moves on
                                    // to the next earlier row.
                                    if (extraHoursTotal > 0)
                                    {
                                        // Capped at the pool, the same way as on the day-before
                                        // side.
                                        if (extraHoursTotal > parExtraHours) { extraHoursTotal = parExtraHours; }

                                        //ADD
                                        _logic.DbMethods.AddExtraHours(tomorrow, extraHoursTotal.ToString(),
                                            "20bc091b-dfce-43d9-b09d-d45a989ff213", idEmployee,
                                            allTypes["20bc091b-dfce-43d9-b09d-d45a989ff213"], date);
                                        // The booked part leaves the pool. The remainder goes on
                                        // to the holiday-neighbour block and everything after it.
                                        parExtraHours -= extraHoursTotal;

                                        // Only an exhausted pool ends the call here. Otherwise the
                                        // loop keeps looking for earlier late exits.
                                        if (parExtraHours <= 0) { return; }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else if (allTypes.ContainsKey("20bc091b-dfce-43d9-b09d-d45a989ff213") && haveSchedule == false)
            {
                // Reached only when the block above did not run. Because that block requires a
                // schedule, this one takes every case without a schedule, even with the parameter
                // off or no movements. The whole pool is then booked on date under this type.
                if (parExtraHours > 0)
                {
                    // Amounts travel as text from double.ToString(), which uses the current
                    // culture's decimal separator.
                    _logic.DbMethods.AddExtraHours(date, parExtraHours.ToString(),
                        "20bc091b-dfce-43d9-b09d-d45a989ff213", idEmployee,
                        allTypes["20bc091b-dfce-43d9-b09d-d45a989ff213"], date);
                }
                // Returns even when nothing was written, so with this type configured, an
                // unscheduled day never reaches the holiday, weekend, monthly, night or daily
                // blocks.
                return;
            }

            /////////////////////////////////////////////////////////7
            //HOLIDAYS
            /////////////////////////////////////////////////////////

            //check if there are time before and after a schedule as dayOff
            if (allTypes.ContainsKey("ba0153ee-e7a4-462d-85c2-6fc198109114") && haveSchedule &&
                _logic.Parameters.ParametersDto.TimeBeforeOrAfterScheduleAsDayOff && todayMoviments.Rows.Count > 0)
            {
                // Same spill logic as the block above but for a second type. Each side also
                // requires VerifyHolidays to confirm the neighbouring day. Because it runs second,
                // it only sees what the first block left in the pool.
                bool isYesterdayHoliday = VerifyHolidays(date.AddDays(-1), idEmployee);
                // Both holiday lookups happen before any movement is examined, even if only one
                // side could apply.
                bool isTomorrowHoliday = VerifyHolidays(date.AddDays(1), idEmployee);

                // The bounds are rebuilt with the same arithmetic as in the earlier block, so both
                // blocks test against the same instants for outside the shift.
                DateTime scheduleEntry = new DateTime(date.Year, date.Month, date.Day, schedule.SchedulesDto.EntryHour.Hour, schedule.SchedulesDto.EntryHour.Minute, schedule.SchedulesDto.EntryHour.Second);
                if (scheduleEntry < startDay) { scheduleEntry = scheduleEntry.AddDays(1); }
                if (scheduleEntry > endDay) { scheduleEntry = scheduleEntry.AddDays(-1); }
                DateTime scheduleExit = new DateTime(date.Year, date.Month, date.Day, schedule.SchedulesDto.ExitHour.Hour, schedule.SchedulesDto.ExitHour.Minute, schedule.SchedulesDto.ExitHour.Second);
                if (scheduleExit < startDay) { scheduleExit = scheduleExit.AddDays(1); }
                if (scheduleExit > endDay) { scheduleExit = scheduleExit.AddDays(-1); }
                // Earliest accepted start again: the entry minus the time parts of StartEntryHour.
                DateTime startSchedule = scheduleEntry.AddHours(-schedule.SchedulesDto.StartEntryHour.Hour).AddMinutes(-schedule.SchedulesDto.StartEntryHour.Minute).AddSeconds(-schedule.SchedulesDto.StartEntryHour.Second);
                // Latest accepted end again: the exit plus the time parts of StopExitHour.
                DateTime stopSchedule = scheduleExit.AddHours(schedule.SchedulesDto.StopExitHour.Hour).AddMinutes(schedule.SchedulesDto.StopExitHour.Minute).AddSeconds(schedule.SchedulesDto.StopExitHour.Second);
                // The first and last rows stand in for the earliest and latest movements, as in
                // the block above.
                DateTime firstMovimentDate = Convert.ToDateTime(todayMoviments.Rows[0]["date"]);
                DateTime lastMovimentDate = Convert.ToDateTime(todayMoviments.Rows[todayMoviments.Rows.Count - 1]["date"]);
                // The day-before side runs only when yesterday is a holiday and the first movement
                // falls on an earlier calendar day than date.
                if (isYesterdayHoliday && firstMovimentDate < date.Date)
                {
                    // The early movement must also lie before the earliest accepted start for any
                    // of it to count as holiday time.
                    if (firstMovimentDate < startSchedule)
                    {
                        //posible extra hours of the day before
                        DateTime yesterday = date.AddDays(-1);

                        // These outputs are unused; the returned flag alone decides whether
                        // yesterday may receive the time.
                        DataTable yesterdayDateTable;
                        bool yesterdayOpenHourticket;
                        bool yesterdayOpenNonHourticket;

                        //only when the employee has no schedule on that day
                        if (!HasEmployeeSchedule(idEmployee, yesterday, out yesterdayDateTable, out yesterdayOpenHourticket, out yesterdayOpenNonHourticket))
                        {
                            // Same pairing as before: each early entry is matched with the row
                            // after it.
                            for (int i = 0; i < todayMoviments.Rows.Count; i++)
                            {
                                DataRow row = todayMoviments.Rows[i];
                                DateTime movimentDate = Convert.ToDateTime(row["date"]);
                                string movimentType = row["movimentType"].ToString();
                                // Movements at or after the earliest accepted start belong to the
                                // shift and are skipped.
                                if (movimentDate < startSchedule)
                                {
                                    // A partner row must exist; a trailing entry contributes
                                    // nothing.
                                    if (SharedUtils.IsEntryMovement(movimentType) && i + 1 < todayMoviments.Rows.Count)
                                    {
                                        //get the time until next movement or midnight
                                        DateTime nextMovDate = Convert.ToDateTime(todayMoviments.Rows[i + 1]["date"]);
                                        // The span is cut at date, as above. An entry at 23:15 and
                                        // a next movement at 00:45, with date at 00:00, give 0.75
                                        // hours for yesterday.
                                        if (nextMovDate > date) { nextMovDate = date; }
                                        // The difference is taken in unrounded hours.
                                        double extraHoursTotal = (nextMovDate - movimentDate).TotalHours;

                                        // Skips empty or reversed spans, such as an entry that
                                        // lies after date.
                                        if (extraHoursTotal > 0)
                                        {
                                            // Limited to what the first spill block and earlier
                                            // iterations left in the pool.
                                            if (extraHoursTotal > parExtraHours) { extraHoursTotal = parExtraHours; }

                                            //ADD
                                            _logic.DbMethods.AddExtraHours(yesterday, extraHoursTotal.ToString(), "ba0153ee-e7a4-462d-85c2-6fc198109114", idEmployee, allTypes["ba0153ee-e7a4-462d-85c2-6fc198109114"], date);
                                            // The pool is reduced before the exhaustion check, so
                                            // later entries see only what remains.
                                            parExtraHours -= extraHoursTotal;

                                            // Ends the call as soon as the pool runs out.
                                            if (parExtraHours <= 0) { return; }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                //DAY after
                if (isTomorrowHoliday && lastMovimentDate > date.Date.AddDays(1).AddSeconds(-1) && lastMovimentDate > stopSchedule)
                {
                    //posible extra hours of the day after
                    DateTime tomorrow = date.AddDays(1);

                    // Outputs unused; only whether tomorrow has a schedule matters.
                    DataTable tomorrowDateTable;
                    bool tomorrowOpenHourticket;
                    bool tomorrowOpenNonHourticket;

                    //only when the employee has no schedule on that day
                    if (!HasEmployeeSchedule(idEmployee, tomorrow, out tomorrowDateTable, out tomorrowOpenHourticket, out tomorrowOpenNonHourticket))
                    {
                        // Reverse walk from the latest row, pairing each late exit with the row
                        // before it.
                        for (int i = todayMoviments.Rows.Count - 1; i >= 0; i--)
                        {
                            DataRow row = todayMoviments.Rows[i];
                            DateTime movimentDate = Convert.ToDateTime(row["date"]);
                            string movimentType = row["movimentType"].ToString();
                            // Exits inside or before the accepted end are not holiday time and are
                            // skipped.
                            if (movimentDate > stopSchedule)
                            {
                                // A predecessor row must exist for the exit to form a span.
                                if (SharedUtils.IsExitMovement(movimentType) && i - 1 >= 0)
                                {
                                    //get the time until next movement or midnight (reverse)
                                    DateTime nextMovDate = Convert.ToDateTime(todayMoviments.Rows[i - 1]["date"]);
                                    // The start of the span is raised to tomorrow. An entry at
                                    // 22:00 and an exit at 01:30 after midnight book 1.5 hours on
                                    // tomorrow.
                                    if (nextMovDate < tomorrow) { nextMovDate = tomorrow; }
                                    // This is negative for exits before tomorrow, which the next
                                    // test discards.
                                    double extraHoursTotal = (movimentDate - nextMovDate).TotalHours;

                                    // Only positive spans reach the booking.
                                    if (extraHoursTotal > 0)
                                    {
                                        // Capped at the remaining pool.
                                        if (extraHoursTotal > parExtraHours) { extraHoursTotal = parExtraHours; }

                                        //ADD
                                        _logic.DbMethods.AddExtraHours(tomorrow, extraHoursTotal.ToString(),
                                            "ba0153ee-e7a4-462d-85c2-6fc198109114", idEmployee,
                                            allTypes["ba0153ee-e7a4-462d-85c2-6fc198109114"], date);
                                        // The remainder continues to the holiday or weekend
                                        // classification of date itself.
                                        parExtraHours -= extraHoursTotal;

                                        // Ends the call once the pool is spent.
                                        if (parExtraHours <= 0) { return; }
                                    }
                                }
                            }
                        }
                    }
                }

            }

            // From here the classification of date itself applies. On a holiday the weekday switch
            // is skipped entirely, even when the holiday type does not take the time.
            if (isHoliday)
            {
                // The condition reduces to: the parameter is off, or there is no schedule. With
                // ExtraHoursOnHolidaysGoesNormal set and a schedule present, the pool passes on to
                // the monthly, night and daily blocks instead.
                if (allTypes.ContainsKey("ba0153ee-e7a4-462d-85c2-6fc198109114") &&
                    (!_logic.Parameters.ParametersDto.ExtraHoursOnHolidaysGoesNormal || 
                     (_logic.Parameters.ParametersDto.ExtraHoursOnHolidaysGoesNormal && !haveSchedule)))
                {
                    // Guards only the write; the return below happens either way.
                    if (parExtraHours > 0)
                    {
                        _logic.DbMethods.AddExtraHours(date, parExtraHours.ToString(),
                            "ba0153ee-e7a4-462d-85c2-6fc198109114", idEmployee,
                            allTypes["ba0153ee-e7a4-462d-85c2-6fc198109114"], date);
                    }

                    // Nothing after this point runs for a holiday handled here.
                    return;
                }
            }
            else
            {
                // Only Sunday and Saturday have cases. Every other weekday falls straight through
                // to the monthly block.
                switch (date.DayOfWeek)
                {
                    // Sunday uses its own type and its own parameter.
                    case DayOfWeek.Sunday:
                        // A missing Sunday type lets the pool continue below as if this were an
                        // ordinary day.
                        if (allTypes.ContainsKey("7e730a39-1a9b-45c7-bc05-a38dab4ccaad"))
                        {
                            // Same rule as for holidays, using ExtraHoursOnSundayGoesNormal: the
                            // pool is booked here when that parameter is off or the day has no
                            // schedule.
                            if (!_logic.Parameters.ParametersDto.ExtraHoursOnSundayGoesNormal ||
                                (_logic.Parameters.ParametersDto.ExtraHoursOnSundayGoesNormal && !haveSchedule))
                            {
                                // Guards the write; the return follows regardless.
                                if (parExtraHours > 0)
                                {
                                    _logic.DbMethods.AddExtraHours(date, parExtraHours.ToString(),
                                        "7e730a39-1a9b-45c7-bc05-a38dab4ccaad", idEmployee,
                                        allTypes["7e730a39-1a9b-45c7-bc05-a38dab4ccaad"], date);
                                }

                                // Returns only inside the matched rule. A missing type or a rule
                                // that does not apply reaches the break and continues to the
                                // monthly block.
                                return;
                            }
                        }

                        // Leaves the switch with the pool unchanged.
                        break;
                    // Saturday uses the same rule, folded into a single condition with
                    // ExtraHoursOnSaturdayGoesNormal.
                    case DayOfWeek.Saturday:
                        // Booked here when the type is configured and either the parameter is off
                        // or no schedule exists.
                        if (allTypes.ContainsKey("b529c03c-e0a1-4eac-923b-180d5942bc6b") &&
                            (!_logic.Parameters.ParametersDto.ExtraHoursOnSaturdayGoesNormal ||
                             (_logic.Parameters.ParametersDto.ExtraHoursOnSaturdayGoesNormal && !haveSchedule)))
                        {
                            // Guards the write; the return follows regardless.
                            if (parExtraHours > 0)
                            {
                                _logic.DbMethods.AddExtraHours(date, parExtraHours.ToString(),
                                    "b529c03c-e0a1-4eac-923b-180d5942bc6b", idEmployee,
                                    allTypes["b529c03c-e0a1-4eac-923b-180d5942bc6b"], date);
                            }

                            // A Saturday handled here stops all further distribution.
                            return;
                        }

                        // Otherwise continue to the monthly limit with the whole pool.
                        break;
                }
            }

            /////////////////////////////////////////////////////////7
            //MENSAL
            /////////////////////////////////////////////////////////
            if (allTypes.ContainsKey("20bc091b-dfce-43d9-b09d-d45a989ff211"))
            {
                //get data
                DataRow[] typesExtraValues =
                    allExtraHoursType.Select("idTypeExtraHours = '20bc091b-dfce-43d9-b09d-d45a989ff211'");
                // Select filters the full type table with DataTable expression syntax, and the
                // first matching row supplies the limit.
                if (typesExtraValues.Length > 0)
                {
                    // numberHours is the ceiling in hours for the period. Convert.ToInt32 rounds a
                    // fraction to the nearest integer, sending halves to the even neighbour, and
                    // throws on DBNull.
                    int mensalLimitMax = Convert.ToInt32(typesExtraValues[0]["numberHours"]);
                    // A ceiling of zero or less switches the block off.
                    if (mensalLimitMax > 0)
                    {
                        // Hours already recorded in the current period, summed from the database
                        // below.
                        double currentMonthExtraHours = 0;
                        // The period starts on day
                        // FirstDayOfProcessingExtraHoursUntilAndAfterLimit of date's month. A day
                        // the month lacks, such as 31 in April, makes the DateTime constructor
                        // throw ArgumentOutOfRangeException, which leaves the method.
                        DateTime initMonthDate = new DateTime(date.Year, date.Month,
                            _logic.Parameters.ParametersDto.FirstDayOfProcessingExtraHoursUntilAndAfterLimit);
                        // When date lies before that start day, the period began in the previous
                        // month. With a first day of 21 and a date of 10 March, 21 March is later,
                        // so the period starts on 21 February.
                        if (initMonthDate > date)
                        {
                            initMonthDate = initMonthDate.AddMonths(-1);
                        }

                        // The range passed ends one second before date's day begins, so records
                        // dated on date are outside it, including any this call has already
                        // written.
                        DataTable monthEmployeeExtraHours =
                            _logic.DbMethods.GetEmployeeDatePeriodExtraHours(idEmployee, initMonthDate, date.Date.AddSeconds(-1));
                        // Adds up the quantity of every row the query returns for the period,
                        // whatever type each row belongs to.
                        for (int i = 0; i < monthEmployeeExtraHours.Rows.Count; i++)
                        {
                            // GetDouble is given 0 as its fallback argument for the quantity.
                            currentMonthExtraHours +=
                                SharedUtils.GetDouble(monthEmployeeExtraHours.Rows[i]["quantity"], 0);
                        }

                        // Only while the ceiling is not yet reached. At or above it, the pool
                        // passes through untouched to the blocks below.
                        if (currentMonthExtraHours < mensalLimitMax)
                        {
                            // The pool would cross the ceiling, so only the gap up to it is booked
                            // here. With a ceiling of 10, 8.5 already recorded and a pool of 3,
                            // this books 1.5 and leaves 1.5.
                            if (currentMonthExtraHours + parExtraHours > mensalLimitMax)
                            {
                                // This is positive here because the total was checked to be below
                                // the ceiling just above.
                                double lessTime = mensalLimitMax - currentMonthExtraHours;
                                if (lessTime > 0)
                                {
                                    _logic.DbMethods.AddExtraHours(date, lessTime.ToString(),
                                        "20bc091b-dfce-43d9-b09d-d45a989ff211", idEmployee,
                                        allTypes["20bc091b-dfce-43d9-b09d-d45a989ff211"], date);
                                }

                                // The rest continues downward, so one day can be split between
                                // this type and the ones below.
                                parExtraHours -= lessTime;
                            }
                            else
                            {
                                // The whole pool fits under the ceiling, so it is all booked here
                                // and the method returns. With a ceiling of 10, 6 already recorded
                                // and a pool of 3, all 3 go here.
                                if (parExtraHours > 0)
                                {
                                    _logic.DbMethods.AddExtraHours(date, parExtraHours.ToString(),
                                        "20bc091b-dfce-43d9-b09d-d45a989ff211", idEmployee,
                                        allTypes["20bc091b-dfce-43d9-b09d-d45a989ff211"], date);
                                }

                                // No later block runs when the pool fits under the limit.
                                return;
                            }
                        }
                    }
                }
            }

            /////////////////////////////////////////////////////////7
            //ULTIMA MENSAL
            /////////////////////////////////////////////////////////
            if (allTypes.ContainsKey("20bc091b-dfce-43d9-b09d-d45a989ff212"))
            {
                //get data
                DataRow[] typesExtraValues =
                    allExtraHoursType.Select("idTypeExtraHours = '20bc091b-dfce-43d9-b09d-d45a989ff212'");
                // The same lookup for a second monthly type, reading its own numberHours row.
                if (typesExtraValues.Length > 0)
                {
                    // The ceiling, rounded to an integer as above.
                    int mensalLimitMax = Convert.ToInt32(typesExtraValues[0]["numberHours"]);
                    // A ceiling of zero or less switches this block off.
                    if (mensalLimitMax > 0)
                    {
                        // Running total for the period, rebuilt from the database rather than
                        // reused from the block above.
                        double currentMonthExtraHours = 0;
                        // The period start follows the same rule and parameter as the block above.
                        DateTime initMonthDate = new DateTime(date.Year, date.Month,
                            _logic.Parameters.ParametersDto.FirstDayOfProcessingExtraHoursUntilAndAfterLimit);
                        if (initMonthDate > date)
                        {
                            initMonthDate = initMonthDate.AddMonths(-1);
                        }

                        // Here the range passed ends at date itself, rather than one second before
                        // date's day as in the block above.
                        DataTable monthEmployeeExtraHours =
                            _logic.DbMethods.GetEmployeeDatePeriodExtraHours(idEmployee, initMonthDate, date);
                        // Sums the quantity of every returned row.
                        for (int i = 0; i < monthEmployeeExtraHours.Rows.Count; i++)
                        {
                            currentMonthExtraHours +=
                                SharedUtils.GetDouble(monthEmployeeExtraHours.Rows[i]["quantity"], 0);
                        }

                        // Once the period total has reached the ceiling, the whole pool is booked
                        // to this type and the method ends. With a ceiling of 10, a total of 10.5
                        // and a pool of 2, all 2 go here. Below the ceiling, nothing happens.
                        if (currentMonthExtraHours >= mensalLimitMax)
                        {
                            // Guards the write; the return follows regardless.
                            if (parExtraHours > 0)
                            {
                                _logic.DbMethods.AddExtraHours(date, parExtraHours.ToString(),
                                    "20bc091b-dfce-43d9-b09d-d45a989ff212", idEmployee,
                                    allTypes["20bc091b-dfce-43d9-b09d-d45a989ff212"], date);
                            }

                            // Stops all further distribution once the limit is reached.
                            return;
                        }
                    }
                }
            }

            /////////////////////////////////////////////////////////7
            //HORAS NOTURNAS
            /////////////////////////////////////////////////////////
            if (allTypes.ContainsKey("20bc091b-dfce-43d9-b09d-d45a989ff29f"))
            {
                // Errors in the night calculation are caught and logged, and the method then
                // continues with whatever pool is left. A failure part-way can therefore leave
                // some night records already written.
                try
                {
                    // A null table reaches the else branch, whose return ends the whole method.
                    if (todayMoviments != null)
                    {
                        // An empty table also ends the whole method here, so none of the hour
                        // tiers, daytime or catch-all blocks run.
                        if (todayMoviments.Rows.Count == 0) { return; }

                        // Start of the night window: date's calendar day plus the time of day of
                        // ExtraHourNightShift.
                        DateTime nightStartHour = new DateTime(date.Year, date.Month, date.Day).Add(employeeParameters.EmployeeParametersDto.ExtraHourNightShift.TimeOfDay);
                        // The end is built on the same day first.
                        DateTime nightEndHour = new DateTime(date.Year, date.Month, date.Day);
                        nightEndHour = nightEndHour.Add(
                            employeeParameters.EmployeeParametersDto.ExtraHourNightShiftEnd.TimeOfDay);
                        // The end is then always moved to the following day. A start of 22:00 and
                        // an end of 06:00 on day D give a window from D 22:00 to D+1 06:00.
                        nightEndHour = nightEndHour.AddDays(1);
                        // With a schedule, extra time is located movement by movement against the
                        // shift bounds, and its overlap with the night window is booked. Without
                        // one, only the tail of the day is examined.
                        if (schedule.EmployeeHasSchedule)
                        {
                            // The pool is also tracked in whole minutes, which drives how the
                            // movement intervals are consumed.
                            int parExtraHoursMinutes = (int)Math.Round(TimeSpan.FromHours(parExtraHours).TotalMinutes);
                            // The shift bounds are rebuilt exactly as in the spill blocks.
                            DateTime scheduleEntry = new DateTime(date.Year, date.Month, date.Day, schedule.SchedulesDto.EntryHour.Hour, schedule.SchedulesDto.EntryHour.Minute, schedule.SchedulesDto.EntryHour.Second);
                            if (scheduleEntry < startDay) { scheduleEntry = scheduleEntry.AddDays(1); }
                            if (scheduleEntry > endDay) { scheduleEntry = scheduleEntry.AddDays(-1); }
                            DateTime scheduleExit = new DateTime(date.Year, date.Month, date.Day, schedule.SchedulesDto.ExitHour.Hour, schedule.SchedulesDto.ExitHour.Minute, schedule.SchedulesDto.ExitHour.Second);
                            if (scheduleExit < startDay) { scheduleExit = scheduleExit.AddDays(1); }
                            if (scheduleExit > endDay) { scheduleExit = scheduleExit.AddDays(-1); }
                            // Earliest accepted start, the entry minus StartEntryHour.
                            DateTime startSchedule = scheduleEntry.AddHours(-schedule.SchedulesDto.StartEntryHour.Hour).AddMinutes(-schedule.SchedulesDto.StartEntryHour.Minute).AddSeconds(-schedule.SchedulesDto.StartEntryHour.Second);
                            // Latest accepted end, the exit plus StopExitHour.
                            DateTime stopSchedule = scheduleExit.AddHours(schedule.SchedulesDto.StopExitHour.Hour).AddMinutes(schedule.SchedulesDto.StopExitHour.Minute).AddSeconds(schedule.SchedulesDto.StopExitHour.Second);

                            if (todayMoviments != null)
                            {
                                // One pass over the movements in time order. Entries, exits and
                                // break starts each look at a neighbour, and when a pair is
                                // consumed, an extra i++ inside the branch skips a row.
                                for (int i = 0; i < todayMoviments.Rows.Count; i++)
                                {
                                    // Movement times here pass through SharedUtils.GetDateTime
                                    // with IgnoreSecondsOfMovements, while the spill blocks above
                                    // read them with Convert.ToDateTime.
                                    DateTime movimentDate = SharedUtils.GetDateTime(todayMoviments.Rows[i]["date"],
                                        _logic.Parameters.ParametersDto.IgnoreSecondsOfMovements);
                                    // The movement type selects the entry, exit or break-start
                                    // branch; any other type only reaches the pool check at the
                                    // end of the pass.
                                    string movimentType = todayMoviments.Rows[i]["movimentType"].ToString();
                                    // The exit branch uses this to treat the day's final exit
                                    // differently.
                                    bool isLastMovimentOfDay = i == todayMoviments.Rows.Count - 1;

                                    // An entry before the shift: the time from it up to the
                                    // scheduled entry, or up to its exit, is extra.
                                    if (SharedUtils.IsEntryMovement(movimentType))
                                    {
                                        // The entry counts when it is before startSchedule, or,
                                        // when ExtraHoursDiscountTolerancePeriod is false, merely
                                        // before scheduleEntry. With an entry at 08:00 and a start
                                        // at 07:30, an entry at 07:45 counts only when the
                                        // parameter is false.
                                        if (i + 1 < todayMoviments.Rows.Count &&
                                            (movimentDate < startSchedule ||
                                             (movimentDate < scheduleEntry && _logic.Parameters.ParametersDto.ExtraHoursDiscountTolerancePeriod == false)))
                                        {
                                            //get the time until next movement
                                            DateTime nextMovDate = SharedUtils.GetDateTime(
                                                todayMoviments.Rows[i + 1]["date"],
                                                _logic.Parameters.ParametersDto.IgnoreSecondsOfMovements);
                                            // Type of the partner row, needed when the partner
                                            // lies before the scheduled entry.
                                            string nextMovType = todayMoviments.Rows[i + 1]["movimentType"].ToString();

                                            // A partner after the scheduled entry means the extra
                                            // span ends at scheduleEntry, not at the partner.
                                            if (nextMovDate > scheduleEntry)
                                            {
                                                //no time higher to restar
                                                int extraMinutesTotal = (int)(scheduleEntry - movimentDate).TotalMinutes;

                                                // The minute pool covers the whole span, so the
                                                // span's night part is booked and its minutes leave
                                                // the minute pool. Otherwise only the first
                                                // pool-minutes of the span are considered.
                                                if (parExtraHoursMinutes >= extraMinutesTotal)
                                                {
                                                    //decrease time
                                                    if (movimentDate > nightStartHour && movimentDate < nightEndHour)
                                                    {
                                                        //intial mov
                                                        if (scheduleEntry < nightEndHour)
                                                        {
                                                            //out day
                                                            TimeSpan calcExtraHours = scheduleEntry - movimentDate;
                                                            // With a window of 22:00 to 06:00, an entry at 05:00
                                                            // and a scheduleEntry at 05:30, this is 0.5 hours of
                                                            // night.
                                                            double tempTotalHours = calcExtraHours.TotalHours;
                                                            // A zero-length span books nothing.
                                                            if (tempTotalHours > 0)
                                                            {
                                                                // Each booking is capped at the hours left, so the
                                                                // hour pool never goes below zero through a booking.
                                                                if (tempTotalHours > parExtraHours)
                                                                {
                                                                    tempTotalHours = parExtraHours;
                                                                }

                                                                parExtraHours -= tempTotalHours;
                                                                if (parExtraHours < 0) { parExtraHours = 0; }
                                                                if (tempTotalHours > 0)
                                                                {
                                                                    // Night time is booked on date even when its span
                                                                    // runs past midnight.
                                                                    _logic.DbMethods.AddExtraHours(date,
                                                                        tempTotalHours.ToString(),
                                                                        "20bc091b-dfce-43d9-b09d-d45a989ff29f",
                                                                        idEmployee,
                                                                        allTypes["20bc091b-dfce-43d9-b09d-d45a989ff29f"],
                                                                        date);
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            //out night
                                                            TimeSpan calcExtraHours = nightEndHour - movimentDate;
                                                            // The entry is inside the window but scheduleEntry
                                                            // is after the window end, so only the part from the
                                                            // entry to the window end is night. An entry at
                                                            // 05:00 with a window end of 06:00 and a
                                                            // scheduleEntry of 07:00 books 1 hour.
                                                            double tempTotalHours = calcExtraHours.TotalHours;
                                                            if (tempTotalHours > 0)
                                                            {
                                                                if (tempTotalHours > parExtraHours)
                                                                {
                                                                    tempTotalHours = parExtraHours;
                                                                }

                                                                parExtraHours -= tempTotalHours;
                                                                if (parExtraHours < 0) { parExtraHours = 0; }
                                                                if (tempTotalHours > 0)
                                                                {
                                                                    _logic.DbMethods.AddExtraHours(date,
                                                                        tempTotalHours.ToString(),
                                                                        "20bc091b-dfce-43d9-b09d-d45a989ff29f",
                                                                        idEmployee,
                                                                        allTypes["20bc091b-dfce-43d9-b09d-d45a989ff29f"],
                                                                        date);
                                                                }
                                                            }
                                                        }
                                                    }
                                                    else if (scheduleEntry > nightStartHour && scheduleEntry < nightEndHour)
                                                    {
                                                        //final mov
                                                        TimeSpan calcExtraHours = scheduleEntry - nightStartHour;
                                                        // The entry is before the window but scheduleEntry
                                                        // is inside it, so the span runs from the window
                                                        // start to scheduleEntry. With a window from 22:00,
                                                        // an entry at 21:00 and a scheduleEntry at 23:00,
                                                        // this books 1 hour.
                                                        double tempTotalHours = calcExtraHours.TotalHours;
                                                        if (tempTotalHours > 0)
                                                        {
                                                            if (tempTotalHours > parExtraHours)
                                                            {
                                                                tempTotalHours = parExtraHours;
                                                            }

                                                            // Only night hours leave parExtraHours, while the
                                                            // minute pool below loses the whole span.
                                                            parExtraHours -= tempTotalHours;
                                                            if (parExtraHours < 0) { parExtraHours = 0; }
                                                            if (tempTotalHours > 0)
                                                            {
                                                                _logic.DbMethods.AddExtraHours(date,
                                                                    tempTotalHours.ToString(),
                                                                    "20bc091b-dfce-43d9-b09d-d45a989ff29f", idEmployee,
                                                                    allTypes["20bc091b-dfce-43d9-b09d-d45a989ff29f"],
                                                                    date);
                                                            }
                                                        }
                                                    }

                                                    // The full span leaves the minute pool even when
                                                    // none of it was night time; that part stays in
                                                    // parExtraHours for the daytime blocks.
                                                    parExtraHoursMinutes -= extraMinutesTotal;
                                                }
                                                else
                                                {
                                                    //descrease time

                                                    DateTime extraHourEnd = movimentDate.AddMinutes(parExtraHoursMinutes);
                                                    // The pool is smaller than the span, so only the
                                                    // first pool-minutes after the entry count, ending
                                                    // at extraHourEnd. An entry at 05:00 with 40 minutes
                                                    // left gives 05:40.
                                                    if (movimentDate > nightStartHour && movimentDate < nightEndHour)
                                                    {
                                                        //intial mov
                                                        if (extraHourEnd < nightEndHour)
                                                        {
                                                            // Both ends lie inside the window, so the whole pool
                                                            // length is night. From 05:00 to 05:40 that is about
                                                            // 0.67 hours.
                                                            TimeSpan calcExtraHours = extraHourEnd - movimentDate;
                                                            double tempTotalHours = calcExtraHours.TotalHours;
                                                            if (tempTotalHours > 0)
                                                            {
                                                                if (tempTotalHours > parExtraHours)
                                                                {
                                                                    tempTotalHours = parExtraHours;
                                                                }

                                                                parExtraHours -= tempTotalHours;
                                                                if (parExtraHours < 0) { parExtraHours = 0; }
                                                                if (tempTotalHours > 0)
                                                                {
                                                                    _logic.DbMethods.AddExtraHours(date,
                                                                        tempTotalHours.ToString(),
                                                                        "20bc091b-dfce-43d9-b09d-d45a989ff29f",
                                                                        idEmployee,
                                                                        allTypes["20bc091b-dfce-43d9-b09d-d45a989ff29f"],
                                                                        date);
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            //out night
                                                            TimeSpan calcExtraHours = nightEndHour - movimentDate;
                                                            // The pool-length span crosses the window end, so
                                                            // only the part from the entry to the window end is
                                                            // night.
                                                            double tempTotalHours = calcExtraHours.TotalHours;
                                                            if (tempTotalHours > 0)
                                                            {
                                                                if (tempTotalHours > parExtraHours)
                                                                {
                                                                    tempTotalHours = parExtraHours;
                                                                }

                                                                parExtraHours -= tempTotalHours;
                                                                if (parExtraHours < 0) { parExtraHours = 0; }
                                                                if (tempTotalHours > 0)
                                                                {
                                                                    _logic.DbMethods.AddExtraHours(date,
                                                                        tempTotalHours.ToString(),
                                                                        "20bc091b-dfce-43d9-b09d-d45a989ff29f",
                                                                        idEmployee,
                                                                        allTypes["20bc091b-dfce-43d9-b09d-d45a989ff29f"],
                                                                        date);
                                                                }
                                                            }
                                                        }
                                                    }
                                                    else if (extraHourEnd > nightStartHour && extraHourEnd < nightEndHour)
                                                    {
                                                        //final mov
                                                        TimeSpan calcExtraHours = extraHourEnd - nightStartHour;
                                                        // The span starts before the window and ends inside
                                                        // it, so the night part runs from the window start
                                                        // to extraHourEnd.
                                                        double tempTotalHours = calcExtraHours.TotalHours;
                                                        if (tempTotalHours > 0)
                                                        {
                                                            if (tempTotalHours > parExtraHours)
                                                            {
                                                                tempTotalHours = parExtraHours;
                                                            }

                                                            parExtraHours -= tempTotalHours;
                                                            if (parExtraHours < 0) { parExtraHours = 0; }
                                                            if (tempTotalHours > 0)
                                                            {
                                                                _logic.DbMethods.AddExtraHours(date,
                                                                    tempTotalHours.ToString(),
                                                                    "20bc091b-dfce-43d9-b09d-d45a989ff29f", idEmployee,
                                                                    allTypes["20bc091b-dfce-43d9-b09d-d45a989ff29f"],
                                                                    date);
                                                            }
                                                        }
                                                    }

                                                    // The minute pool is spent.
                                                    parExtraHoursMinutes = 0;
                                                    // Leaves the movement loop; no later movement can
                                                    // add night time once the pool is empty.
                                                    break;
                                                }
                                            }
                                            else if (SharedUtils.IsExitMovement(nextMovType))
                                            {
                                                //get the time until next movement
                                                int extraMinutesTotal = (int)(nextMovDate - movimentDate).TotalMinutes;

                                                // The partner is an exit before the scheduled entry,
                                                // so the whole in-and-out pair lies before the
                                                // shift. If the pool covers the pair's whole
                                                // minutes, the night overlap from entry to exit is
                                                // booked. A partner that is neither after
                                                // scheduleEntry nor an exit books nothing.
                                                if (parExtraHoursMinutes >= extraMinutesTotal)
                                                {
                                                    // The same overlap rules as above, with the exit
                                                    // taking the place of scheduleEntry.
                                                    if (movimentDate > nightStartHour && movimentDate < nightEndHour)
                                                    {
                                                        //intial mov
                                                        if (nextMovDate < nightEndHour)
                                                        {
                                                            // An entry at 02:00 and an exit at 04:00 inside a
                                                            // 22:00 to 06:00 window book 2 hours.
                                                            TimeSpan calcExtraHours = nextMovDate - movimentDate;
                                                            double tempTotalHours = calcExtraHours.TotalHours;
                                                            if (tempTotalHours > 0)
                                                            {
                                                                if (tempTotalHours > parExtraHours)
                                                                {
                                                                    tempTotalHours = parExtraHours;
                                                                }

                                                                parExtraHours -= tempTotalHours;
                                                                if (parExtraHours < 0) { parExtraHours = 0; }
                                                                if (tempTotalHours > 0)
                                                                {
                                                                    _logic.DbMethods.AddExtraHours(date,
                                                                        tempTotalHours.ToString(),
                                                                        "20bc091b-dfce-43d9-b09d-d45a989ff29f",
                                                                        idEmployee,
                                                                        allTypes["20bc091b-dfce-43d9-b09d-d45a989ff29f"],
                                                                        date);
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            //out night
                                                            TimeSpan calcExtraHours = nightEndHour - movimentDate;
                                                            // The exit is past the window end, so only the part
                                                            // from the entry to the window end is night.
                                                            double tempTotalHours = calcExtraHours.TotalHours;
                                                            if (tempTotalHours > 0)
                                                            {
                                                                if (tempTotalHours > parExtraHours)
                                                                {
                                                                    tempTotalHours = parExtraHours;
                                                                }

                                                                parExtraHours -= tempTotalHours;
                                                                if (parExtraHours < 0) { parExtraHours = 0; }
                                                                if (tempTotalHours > 0)
                                                                {
                                                                    _logic.DbMethods.AddExtraHours(date,
                                                                        tempTotalHours.ToString(),
                                                                        "20bc091b-dfce-43d9-b09d-d45a989ff29f",
                                                                        idEmployee,
                                                                        allTypes["20bc091b-dfce-43d9-b09d-d45a989ff29f"],
                                                                        date);
                                                                }
                                                            }
                                                        }
                                                    }
                                                    else if (nextMovDate > nightStartHour && nextMovDate < nightEndHour)
                                                    {
                                                        //final mov
                                                        TimeSpan calcExtraHours = nextMovDate - nightStartHour;
                                                        // The entry is before the window and the exit inside
                                                        // it, so the night part runs from the window start
                                                        // to the exit.
                                                        double tempTotalHours = calcExtraHours.TotalHours;
                                                        if (tempTotalHours > 0)
                                                        {
                                                            if (tempTotalHours > parExtraHours)
                                                            {
                                                                tempTotalHours = parExtraHours;
                                                            }

                                                            parExtraHours -= tempTotalHours;
                                                            if (parExtraHours < 0) { parExtraHours = 0; }
                                                            if (tempTotalHours > 0)
                                                            {
                                                                _logic.DbMethods.AddExtraHours(date,
                                                                    tempTotalHours.ToString(),
                                                                    "20bc091b-dfce-43d9-b09d-d45a989ff29f", idEmployee,
                                                                    allTypes["20bc091b-dfce-43d9-b09d-d45a989ff29f"],
                                                                    date);
                                                            }
                                                        }
                                                    }

                                                    // The minute pool loses the full length of the pair.
                                                    parExtraHoursMinutes -= extraMinutesTotal;
                                                }
                                                else
                                                {
                                                    // The pool is shorter than the pair, so the span
                                                    // counted is the first pool-minutes after the entry.
                                                    DateTime extraHourEnd =
                                                        movimentDate.AddMinutes(parExtraHoursMinutes);
                                                    // The same three-way overlap test, now on the
                                                    // shortened span.
                                                    if (movimentDate > nightStartHour && movimentDate < nightEndHour)
                                                    {
                                                        //intial mov
                                                        if (extraHourEnd < nightEndHour)
                                                        {
                                                            // Both ends are inside the window, so the whole pool
                                                            // length is booked as night.
                                                            TimeSpan calcExtraHours = extraHourEnd - movimentDate;
                                                            double tempTotalHours = calcExtraHours.TotalHours;
                                                            if (tempTotalHours > 0)
                                                            {
                                                                if (tempTotalHours > parExtraHours)
                                                                {
                                                                    tempTotalHours = parExtraHours;
                                                                }

                                                                parExtraHours -= tempTotalHours;
                                                                if (parExtraHours < 0) { parExtraHours = 0; }
                                                                if (tempTotalHours > 0)
                                                                {
                                                                    _logic.DbMethods.AddExtraHours(date,
                                                                        tempTotalHours.ToString(),
                                                                        "20bc091b-dfce-43d9-b09d-d45a989ff29f",
                                                                        idEmployee,
                                                                        allTypes["20bc091b-dfce-43d9-b09d-d45a989ff29f"],
                                                                        date);
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            //out night
                                                            TimeSpan calcExtraHours = nightEndHour - movimentDate;
                                                            // The shortened span crosses the window end, so only
                                                            // the part up to the end counts.
                                                            double tempTotalHours = calcExtraHours.TotalHours;
                                                            if (tempTotalHours > 0)
                                                            {
                                                                if (tempTotalHours > parExtraHours)
                                                                {
                                                                    tempTotalHours = parExtraHours;
                                                                }

                                                                parExtraHours -= tempTotalHours;
                                                                if (parExtraHours < 0) { parExtraHours = 0; }
                                                                if (tempTotalHours > 0)
                                                                {
                                                                    _logic.DbMethods.AddExtraHours(date,
                                                                        tempTotalHours.ToString(),
                                                                        "20bc091b-dfce-43d9-b09d-d45a989ff29f",
                                                                        idEmployee,
                                                                        allTypes["20bc091b-dfce-43d9-b09d-d45a989ff29f"],
                                                                        date);
                                                                }
                                                            }
                                                        }
                                                    }
                                                    else if (extraHourEnd > nightStartHour && extraHourEnd < nightEndHour)
                                                    {
                                                        //final mov
                                                        TimeSpan calcExtraHours = extraHourEnd - nightStartHour;
                                                        // The span starts before the window, so the night
                                                        // part runs from the window start to extraHourEnd.
                                                        double tempTotalHours = calcExtraHours.TotalHours;
                                                        if (tempTotalHours > 0)
                                                        {
                                                            if (tempTotalHours > parExtraHours)
                                                            {
                                                                tempTotalHours = parExtraHours;
                                                            }

                                                            parExtraHours -= tempTotalHours;
                                                            if (parExtraHours < 0) { parExtraHours = 0; }
                                                            if (tempTotalHours > 0)
                                                            {
                                                                _logic.DbMethods.AddExtraHours(date,
                                                                    tempTotalHours.ToString(),
                                                                    "20bc091b-dfce-43d9-b09d-d45a989ff29f", idEmployee,
                                                                    allTypes["20bc091b-dfce-43d9-b09d-d45a989ff29f"],
                                                                    date);
                                                            }
                                                        }
                                                    }

                                                    // The pool is spent, so the loop stops.
                                                    parExtraHoursMinutes = 0;
                                                    break;
                                                }

                                                // Skips the exit row just paired so it is not
                                                // examined again as a late exit.
                                                i++;
                                            }
                                        }
                                    }
                                    else if (movimentType == SharedUtils.ExitMovement ||
                                             movimentType == SharedUtils.OtherExitMovement)
                                    {
                                        // An exit after the shift counts when it is after
                                        // stopSchedule, or merely after scheduleExit when
                                        // ExtraHoursDiscountTolerancePeriod is false. i > 0
                                        // guarantees a previous row. This branch matches only the
                                        // two exit constants named, compared as plain strings.
                                        if (i > 0 &&
                                            (movimentDate > stopSchedule ||
                                             (movimentDate > scheduleExit && _logic.Parameters.ParametersDto.ExtraHoursDiscountTolerancePeriod == false)))
                                        {
                                            //check if this is the last clockin
                                            DateTime prevMovDate = SharedUtils.GetDateTime(
                                                todayMoviments.Rows[i - 1]["date"],
                                                _logic.Parameters.ParametersDto.IgnoreSecondsOfMovements);
                                            // Type of the previous row, used when that row lies at
                                            // or after scheduleExit.
                                            string prevMovType = todayMoviments.Rows[i - 1]["movimentType"].ToString();
                                            // The previous movement is before the scheduled exit,
                                            // so the employee was already in when the shift ended,
                                            // and the span measured ends at this exit.
                                            if (prevMovDate < scheduleExit)
                                            {
                                                // For the day's final exit, the span taken is the
                                                // last pool-minutes before it, wherever scheduleExit
                                                // lies.
                                                if (isLastMovimentOfDay)
                                                {
                                                    //get time of the day not worked
                                                    DateTime gapBegin =
                                                        movimentDate.AddMinutes(-parExtraHoursMinutes);
                                                    // By construction this equals the minute pool. A
                                                    // pool of 90 minutes and an exit at 23:30 give
                                                    // gapBegin 22:00 and a timeGap of 90.
                                                    int timeGap = (int)(movimentDate - gapBegin).TotalMinutes;
                                                    // With timeGap equal to the pool, this test holds
                                                    // and the whole pool is examined as one span.
                                                    if (parExtraHoursMinutes >= timeGap)
                                                    {
                                                        // gapBegin lies inside the window, so the span runs
                                                        // to the exit or to the window end, whichever comes
                                                        // first.
                                                        if (gapBegin > nightStartHour && gapBegin < nightEndHour)
                                                        {
                                                            //intial mov
                                                            if (movimentDate < nightEndHour)
                                                            {
                                                                // With a window from 22:00, a gapBegin of 22:30 and
                                                                // an exit at 23:30, this books 1 hour.
                                                                TimeSpan calcExtraHours = movimentDate - gapBegin;
                                                                double tempTotalHours = calcExtraHours.TotalHours;
                                                                if (tempTotalHours > 0)
                                                                {
                                                                    if (tempTotalHours > parExtraHours)
                                                                    {
                                                                        tempTotalHours = parExtraHours;
                                                                    }

                                                                    parExtraHours -= tempTotalHours;
                                                                    if (parExtraHours < 0) { parExtraHours = 0; }
                                                                    if (tempTotalHours > 0)
                                                                    {
                                                                        _logic.DbMethods.AddExtraHours(date,
                                                                            tempTotalHours.ToString(),
                                                                            "20bc091b-dfce-43d9-b09d-d45a989ff29f",
                                                                            idEmployee,
                                                                            allTypes["20bc091b-dfce-43d9-b09d-d45a989ff29f"],
                                                                            date);
                                                                    }
                                                                }
                                                            }
                                                            else
                                                            {
                                                                //out night
                                                                TimeSpan calcExtraHours = nightEndHour - gapBegin;
                                                                // The exit is after the window end, so only the part
                                                                // from gapBegin to the window end is night.
                                                                double tempTotalHours = calcExtraHours.TotalHours;
                                                                if (tempTotalHours > 0)
                                                                {
                                                                    if (tempTotalHours > parExtraHours)
                                                                    {
                                                                        tempTotalHours = parExtraHours;
                                                                    }

                                                                    parExtraHours -= tempTotalHours;
                                                                    if (parExtraHours < 0) { parExtraHours = 0; }
                                                                    if (tempTotalHours > 0)
                                                                    {
                                                                        _logic.DbMethods.AddExtraHours(date,
                                                                            tempTotalHours.ToString(),
                                                                            "20bc091b-dfce-43d9-b09d-d45a989ff29f",
                                                                            idEmployee,
                                                                            allTypes["20bc091b-dfce-43d9-b09d-d45a989ff29f"],
                                                                            date);
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        else if (movimentDate > nightStartHour &&
                                                                 movimentDate < nightEndHour)
                                                        {
                                                            //final mov
                                                            TimeSpan calcExtraHours = movimentDate - nightStartHour;
                                                            // gapBegin is before the window and the exit inside
                                                            // it, so the span runs from the window start to the
                                                            // exit. With a window from 22:00, a 90-minute pool
                                                            // and an exit at 22:45, gapBegin is 21:15 and 0.75
                                                            // hours are booked.
                                                            double tempTotalHours = calcExtraHours.TotalHours;
                                                            if (tempTotalHours > 0)
                                                            {
                                                                if (tempTotalHours > parExtraHours)
                                                                {
                                                                    tempTotalHours = parExtraHours;
                                                                }

                                                                parExtraHours -= tempTotalHours;
                                                                if (parExtraHours < 0) { parExtraHours = 0; }
                                                                if (tempTotalHours > 0)
                                                                {
                                                                    _logic.DbMethods.AddExtraHours(date,
                                                                        tempTotalHours.ToString(),
                                                                        "20bc091b-dfce-43d9-b09d-d45a989ff29f",
                                                                        idEmployee,
                                                                        allTypes["20bc091b-dfce-43d9-b09d-d45a989ff29f"],
                                                                        date);
                                                                }
                                                            }
                                                        }

                                                        // Takes the whole minute pool, so the check at the
                                                        // end of this pass stops the loop.
                                                        parExtraHoursMinutes -= timeGap;
                                                    }
                                                    else
                                                    {
                                                        DateTime extraHourEnd =
                                                            movimentDate.AddMinutes(-parExtraHoursMinutes);
                                                        if (extraHourEnd > nightStartHour &&
                                                            extraHourEnd < nightEndHour)
                                                        {
                                                            //intial mov
                                                            if (movimentDate < nightEndHour)
                                                            {
                                                                TimeSpan calcExtraHours =
                                                                    movimentDate - extraHourEnd;
                                                                double tempTotalHours = calcExtraHours.TotalHours;
                                                                if (tempTotalHours > 0)
                                                                {
                                                                    if (tempTotalHours > parExtraHours)
                                                                    {
                                                                        tempTotalHours = parExtraHours;
                                                                    }

                                                                    parExtraHours -= tempTotalHours;
                                                                    if (parExtraHours < 0) { parExtraHours = 0; }
                                                                    if (tempTotalHours > 0)
                                                                    {
                                                                        _logic.DbMethods.AddExtraHours(date,
                                                                            tempTotalHours.ToString(),
                                                                            "20bc091b-dfce-43d9-b09d-d45a989ff29f",
                                                                            idEmployee,
                                                                            allTypes["20bc091b-dfce-43d9-b09d-d45a989ff29f"],
                                                                            date);
                                                                    }
                                                                }
                                                            }
                                                            else
                                                            {
                                                                //out night
                                                                TimeSpan calcExtraHours = nightEndHour - extraHourEnd;
                                                                double tempTotalHours = calcExtraHours.TotalHours;
                                                                if (tempTotalHours > 0)
                                                                {
                                                                    if (tempTotalHours > parExtraHours)
                                                                    {
                                                                        tempTotalHours = parExtraHours;
                                                                    }

                                                                    parExtraHours -= tempTotalHours;
                                                                    if (parExtraHours < 0) { parExtraHours = 0; }
                                                                    if (tempTotalHours > 0)
                                                                    {
                                                                        _logic.DbMethods.AddExtraHours(date,
                                                                            tempTotalHours.ToString(),
                                                                            "20bc091b-dfce-43d9-b09d-d45a989ff29f",
                                                                            idEmployee,
                                                                            allTypes["20bc091b-dfce-43d9-b09d-d45a989ff29f"],
                                                                            date);
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        else if (movimentDate > nightStartHour &&
                                                                 movimentDate < nightEndHour)
                                                        {
                                                            //final mov
                                                            TimeSpan calcExtraHours = movimentDate - nightStartHour;
                                                            double tempTotalHours = calcExtraHours.TotalHours;
                                                            if (tempTotalHours > 0)
                                                            {
                                                                if (tempTotalHours > parExtraHours)
                                                                {
                                                                    tempTotalHours = parExtraHours;
                                                                }

                                                                parExtraHours -= tempTotalHours;
                                                                if (parExtraHours < 0) { parExtraHours = 0; }
                                                                if (tempTotalHours > 0)
                                                                {
                                                                    _logic.DbMethods.AddExtraHours(date,
                                                                        tempTotalHours.ToString(),
                                                                        "20bc091b-dfce-43d9-b09d-d45a989ff29f",
                                                                        idEmployee,
                                                                        allTypes["20bc091b-dfce-43d9-b09d-d45a989ff29f"],
                                                                        date);
                                                                }
                                                            }
                                                        }

                                                        parExtraHoursMinutes = 0;
                                                        break;
                                                    }
                                                }
                                                else
                                                {
                                                    //get the time worked after the schedule exit
                                                    int timeGap = (int)(movimentDate - scheduleExit).TotalMinutes;
                                                    // An exit that is not the day's last, after a
                                                    // previous movement before scheduleExit: the span is
                                                    // from scheduleExit to this exit. With scheduleExit
                                                    // at 18:00 and the exit at 19:20, the span is 80
                                                    // minutes, counted in full if the pool holds at
                                                    // least 80.
                                                    if (parExtraHoursMinutes >= timeGap)
                                                    {
                                                        // scheduleExit lies inside the window, so the span
                                                        // runs to the exit or to the window end.
                                                        if (scheduleExit > nightStartHour &&
                                                            scheduleExit < nightEndHour)
                                                        {
                                                            //intial mov
                                                            if (movimentDate < nightEndHour)
                                                            {
                                                                // With a window of 22:00 to 06:00, a scheduleExit of
                                                                // 22:30 and an exit at 23:30, this books 1 hour.
                                                                TimeSpan calcExtraHours = movimentDate - scheduleExit;
                                                                double tempTotalHours = calcExtraHours.TotalHours;
                                                                if (tempTotalHours > 0)
                                                                {
                                                                    if (tempTotalHours > parExtraHours)
                                                                    {
                                                                        tempTotalHours = parExtraHours;
                                                                    }

                                                                    parExtraHours -= tempTotalHours;
                                                                    if (parExtraHours < 0) { parExtraHours = 0; }
                                                                    if (tempTotalHours > 0)
                                                                    {
                                                                        _logic.DbMethods.AddExtraHours(date,
                                                                            tempTotalHours.ToString(),
                                                                            "20bc091b-dfce-43d9-b09d-d45a989ff29f",
                                                                            idEmployee,
                                                                            allTypes["20bc091b-dfce-43d9-b09d-d45a989ff29f"],
                                                                            date);
                                                                    }
                                                                }
                                                            }
                                                            else
                                                            {
                                                                //out night
                                                                TimeSpan calcExtraHours = nightEndHour - scheduleExit;
                                                                // The exit is past the window end, so only the part
                                                                // from scheduleExit to the window end is night.
                                                                double tempTotalHours = calcExtraHours.TotalHours;
                                                                if (tempTotalHours > 0)
                                                                {
                                                                    if (tempTotalHours > parExtraHours)
                                                                    {
                                                                        tempTotalHours = parExtraHours;
                                                                    }

                                                                    parExtraHours -= tempTotalHours;
                                                                    if (parExtraHours < 0) { parExtraHours = 0; }
                                                                    if (tempTotalHours > 0)
                                                                    {
                                                                        _logic.DbMethods.AddExtraHours(date,
                                                                            tempTotalHours.ToString(),
                                                                            "20bc091b-dfce-43d9-b09d-d45a989ff29f",
                                                                            idEmployee,
                                                                            allTypes["20bc091b-dfce-43d9-b09d-d45a989ff29f"],
                                                                            date);
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        else if (movimentDate > nightStartHour &&
                                                                 movimentDate < nightEndHour)
                                                        {
                                                            //final mov
                                                            TimeSpan calcExtraHours = movimentDate - nightStartHour;
                                                            // scheduleExit is before the window and the exit
                                                            // inside it. From 22:00 to an exit at 22:40 books
                                                            // about 0.67 hours.
                                                            double tempTotalHours = calcExtraHours.TotalHours;
                                                            if (tempTotalHours > 0)
                                                            {
                                                                if (tempTotalHours > parExtraHours)
                                                                {
                                                                    tempTotalHours = parExtraHours;
                                                                }

                                                                parExtraHours -= tempTotalHours;
                                                                if (parExtraHours < 0) { parExtraHours = 0; }
                                                                if (tempTotalHours > 0)
                                                                {
                                                                    _logic.DbMethods.AddExtraHours(date,
                                                                        tempTotalHours.ToString(),
                                                                        "20bc091b-dfce-43d9-b09d-d45a989ff29f",
                                                                        idEmployee,
                                                                        allTypes["20bc091b-dfce-43d9-b09d-d45a989ff29f"],
                                                                        date);
                                                                }
                                                            }
                                                        }

                                                        // The full span leaves the minute pool, and any
                                                        // daytime part stays in parExtraHours.
                                                        parExtraHoursMinutes -= timeGap;
                                                    }
                                                    else
                                                    {
                                                        // The pool is too small, so only the last
                                                        // pool-minutes before the exit count, starting at
                                                        // extraHourEnd, which lies before the exit.
                                                        DateTime extraHourEnd =
                                                            movimentDate.AddMinutes(-parExtraHoursMinutes);
                                                        // The same overlap test applied to the shortened
                                                        // span ending at the exit.
                                                        if (extraHourEnd > nightStartHour &&
                                                            extraHourEnd < nightEndHour)
                                                        {
                                                            //intial mov
                                                            if (movimentDate < nightEndHour)
                                                            {
                                                                // Both ends are inside the window, so the whole pool
                                                                // length counts as night.
                                                                TimeSpan calcExtraHours =
                                                                    movimentDate - extraHourEnd;
                                                                double tempTotalHours = calcExtraHours.TotalHours;
                                                                if (tempTotalHours > 0)
                                                                {
                                                                    if (tempTotalHours > parExtraHours)
                                                                    {
                                                                        tempTotalHours = parExtraHours;
                                                                    }

                                                                    parExtraHours -= tempTotalHours;
                                                                    if (parExtraHours < 0) { parExtraHours = 0; }
                                                                    if (tempTotalHours > 0)
                                                                    {
                                                                        _logic.DbMethods.AddExtraHours(date,
                                                                            tempTotalHours.ToString(),
                                                                            "20bc091b-dfce-43d9-b09d-d45a989ff29f",
                                                                            idEmployee,
                                                                            allTypes["20bc091b-dfce-43d9-b09d-d45a989ff29f"],
                                                                            date);
                                                                    }
                                                                }
                                                            }
                                                            else
                                                            {
                                                                //out night
                                                                TimeSpan calcExtraHours = nightEndHour - extraHourEnd;
                                                                // The exit is past the window end, so only the part
                                                                // from extraHourEnd to the window end is night.
                                                                double tempTotalHours = calcExtraHours.TotalHours;
                                                                if (tempTotalHours > 0)
                                                                {
                                                                    if (tempTotalHours > parExtraHours)
                                                                    {
                                                                        tempTotalHours = parExtraHours;
                                                                    }

                                                                    parExtraHours -= tempTotalHours;
                                                                    if (parExtraHours < 0) { parExtraHours = 0; }
                                                                    if (tempTotalHours > 0)
                                                                    {
                                                                        _logic.DbMethods.AddExtraHours(date,
                                                                            tempTotalHours.ToString(),
                                                                            "20bc091b-dfce-43d9-b09d-d45a989ff29f",
                                                                            idEmployee,
                                                                            allTypes["20bc091b-dfce-43d9-b09d-d45a989ff29f"],
                                                                            date);
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        else if (movimentDate > nightStartHour &&
                                                                 movimentDate < nightEndHour)
                                                        {
                                                            //final mov
                                                            TimeSpan calcExtraHours = movimentDate - nightStartHour;
                                                            // extraHourEnd is before the window and the exit
                                                            // inside it, so the night part runs from the window
                                                            // start to the exit.
                                                            double tempTotalHours = calcExtraHours.TotalHours;
                                                            if (tempTotalHours > 0)
                                                            {
                                                                if (tempTotalHours > parExtraHours)
                                                                {
                                                                    tempTotalHours = parExtraHours;
                                                                }

                                                                parExtraHours -= tempTotalHours;
                                                                if (parExtraHours < 0) { parExtraHours = 0; }
                                                                if (tempTotalHours > 0)
                                                                {
                                                                    _logic.DbMethods.AddExtraHours(date,
                                                                        tempTotalHours.ToString(),
                                                                        "20bc091b-dfce-43d9-b09d-d45a989ff29f",
                                                                        idEmployee,
                                                                        allTypes["20bc091b-dfce-43d9-b09d-d45a989ff29f"],
                                                                        date);
                                                                }
                                                            }
                                                        }

                                                        // The pool is spent, so the loop stops.
                                                        parExtraHoursMinutes = 0;
                                                        break;
                                                    }
                                                }
                                            }
                                            else if (SharedUtils.IsEntryMovement(prevMovType))
                                            {
                                                //get the time since the previous movement
                                                int extraMinutesTotal = (int)(movimentDate - prevMovDate).TotalMinutes;

                                                // The previous row lies at or after scheduleExit and
                                                // is an entry, so the in-and-out pair lies wholly
                                                // after the shift. Its minutes are truncated to
                                                // whole minutes and compared with the pool.
                                                if (parExtraHoursMinutes >= extraMinutesTotal)
                                                {
                                                    // The same overlap rules, with the previous entry as
                                                    // the start of the span.
                                                    if (prevMovDate > nightStartHour &&
                                                        prevMovDate < nightEndHour)
                                                    {
                                                        //intial mov
                                                        if (movimentDate < nightEndHour)
                                                        {
                                                            // An entry at 23:00 and an exit at 01:00 inside a
                                                            // 22:00 to 06:00 window book 2 hours.
                                                            TimeSpan calcExtraHours =
                                                                movimentDate - prevMovDate;
                                                            double tempTotalHours = calcExtraHours.TotalHours;
                                                            if (tempTotalHours > 0)
                                                            {
                                                                if (tempTotalHours > parExtraHours)
                                                                {
                                                                    tempTotalHours = parExtraHours;
                                                                }

                                                                parExtraHours -= tempTotalHours;
                                                                if (parExtraHours < 0) { parExtraHours = 0; }
                                                                if (tempTotalHours > 0)
                                                                {
                                                                    _logic.DbMethods.AddExtraHours(date,
                                                                        tempTotalHours.ToString(),
                                                                        "20bc091b-dfce-43d9-b09d-d45a989ff29f",
                                                                        idEmployee,
                                                                        allTypes["20bc091b-dfce-43d9-b09d-d45a989ff29f"],
                                                                        date);
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            //out night
                                                            TimeSpan calcExtraHours = nightEndHour - prevMovDate;
                                                            // The exit is past the window end, so only the part
                                                            // from the entry to the window end counts.
                                                            double tempTotalHours = calcExtraHours.TotalHours;
                                                            if (tempTotalHours > 0)
                                                            {
                                                                if (tempTotalHours > parExtraHours)
                                                                {
                                                                    tempTotalHours = parExtraHours;
                                                                }

                                                                parExtraHours -= tempTotalHours;
                                                                if (parExtraHours < 0) { parExtraHours = 0; }
                                                                if (tempTotalHours > 0)
                                                                {
                                                                    _logic.DbMethods.AddExtraHours(date,
                                                                        tempTotalHours.ToString(),
                                                                        "20bc091b-dfce-43d9-b09d-d45a989ff29f",
                                                                        idEmployee,
                                                                        allTypes["20bc091b-dfce-43d9-b09d-d45a989ff29f"],
                                                                        date);
                                                                }
                                                            }
                                                        }
                                                    }
                                                    else if (movimentDate > nightStartHour &&
                                                             movimentDate < nightEndHour)
                                                    {
                                                        //final mov
                                                        TimeSpan calcExtraHours = movimentDate - nightStartHour;
                                                        // The entry is before the window and the exit inside
                                                        // it, so the night part runs from the window start
                                                        // to the exit.
                                                        double tempTotalHours = calcExtraHours.TotalHours;
                                                        if (tempTotalHours > 0)
                                                        {
                                                            if (tempTotalHours > parExtraHours)
                                                            {
                                                                tempTotalHours = parExtraHours;
                                                            }

                                                            parExtraHours -= tempTotalHours;
                                                            if (parExtraHours < 0) { parExtraHours = 0; }
                                                            if (tempTotalHours > 0)
                                                            {
                                                                _logic.DbMethods.AddExtraHours(date,
                                                                    tempTotalHours.ToString(),
                                                                    "20bc091b-dfce-43d9-b09d-d45a989ff29f",
                                                                    idEmployee,
                                                                    allTypes["20bc091b-dfce-43d9-b09d-d45a989ff29f"],
                                                                    date);
                                                            }
                                                        }
                                                    }

                                                    // The minute pool loses the whole pair.
                                                    parExtraHoursMinutes -= extraMinutesTotal;
                                                }
                                                else
                                                {
                                                    //CONTABILIZAR SO O QUE DA
                                                    DateTime extraHourEnd =
                                                        movimentDate.AddMinutes(-parExtraHoursMinutes);
                                                    // The pool is shorter than the pair, so the last
                                                    // pool-minutes before the exit count, starting at
                                                    // extraHourEnd.
                                                    if (extraHourEnd > nightStartHour &&
                                                        extraHourEnd < nightEndHour)
                                                    {
                                                        //intial mov
                                                        if (movimentDate < nightEndHour)
                                                        {
                                                            // Both ends are inside the window, so the full pool
                                                            // length is booked.
                                                            TimeSpan calcExtraHours =
                                                                movimentDate - extraHourEnd;
                                                            double tempTotalHours = calcExtraHours.TotalHours;
                                                            if (tempTotalHours > 0)
                                                            {
                                                                if (tempTotalHours > parExtraHours)
                                                                {
                                                                    tempTotalHours = parExtraHours;
                                                                }

                                                                parExtraHours -= tempTotalHours;
                                                                if (parExtraHours < 0) { parExtraHours = 0; }
                                                                if (tempTotalHours > 0)
                                                                {
                                                                    _logic.DbMethods.AddExtraHours(date,
                                                                        tempTotalHours.ToString(),
                                                                        "20bc091b-dfce-43d9-b09d-d45a989ff29f",
                                                                        idEmployee,
                                                                        allTypes["20bc091b-dfce-43d9-b09d-d45a989ff29f"],
                                                                        date);
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            //out night
                                                            TimeSpan calcExtraHours = nightEndHour - extraHourEnd;
                                                            // The exit is past the window end, so only the part
                                                            // from extraHourEnd to the window end counts.
                                                            double tempTotalHours = calcExtraHours.TotalHours;
                                                            if (tempTotalHours > 0)
                                                            {
                                                                if (tempTotalHours > parExtraHours)
                                                                {
                                                                    tempTotalHours = parExtraHours;
                                                                }

                                                                parExtraHours -= tempTotalHours;
                                                                if (parExtraHours < 0) { parExtraHours = 0; }
                                                                if (tempTotalHours > 0)
                                                                {
                                                                    _logic.DbMethods.AddExtraHours(date,
                                                                        tempTotalHours.ToString(),
                                                                        "20bc091b-dfce-43d9-b09d-d45a989ff29f",
                                                                        idEmployee,
                                                                        allTypes["20bc091b-dfce-43d9-b09d-d45a989ff29f"],
                                                                        date);
                                                                }
                                                            }
                                                        }
                                                    }
                                                    else if (movimentDate > nightStartHour &&
                                                             movimentDate < nightEndHour)
                                                    {
                                                        //final mov
                                                        TimeSpan calcExtraHours = movimentDate - nightStartHour;
                                                        // extraHourEnd is before the window, so the night
                                                        // part runs from the window start to the exit.
                                                        double tempTotalHours = calcExtraHours.TotalHours;
                                                        if (tempTotalHours > 0)
                                                        {
                                                            if (tempTotalHours > parExtraHours)
                                                            {
                                                                tempTotalHours = parExtraHours;
                                                            }

                                                            parExtraHours -= tempTotalHours;
                                                            if (parExtraHours < 0) { parExtraHours = 0; }
                                                            if (tempTotalHours > 0)
                                                            {
                                                                _logic.DbMethods.AddExtraHours(date,
                                                                    tempTotalHours.ToString(),
                                                                    "20bc091b-dfce-43d9-b09d-d45a989ff29f",
                                                                    idEmployee,
                                                                    allTypes["20bc091b-dfce-43d9-b09d-d45a989ff29f"],
                                                                    date);
                                                            }
                                                        }
                                                    }

                                                    // The pool is spent, so the loop stops.
                                                    parExtraHoursMinutes = 0;
                                                    break;
                                                }

                                                // This increment, on top of the loop's own, skips
                                                // the row after this exit, not the entry it was
                                                // paired with.
                                                i++;
                                            }

                                        }
                                    }
                                    else if (movimentType == SharedUtils.StartBreakMovement && removeBreakHour == false)
                                    {
                                        // A break start needs a following row, which is taken as
                                        // the break end.
                                        if (i + 1 < todayMoviments.Rows.Count)
                                        {
                                            // The scheduled break matched to this break start. It
                                            // stays null when none qualifies, and then nothing is
                                            // booked for the break.
                                            BreakDto breakDay = null;
                                            //get schedule break
                                            int lessBreakMinutes = Int32.MaxValue;
                                            // A single scheduled break is used whatever the time
                                            // of the break start.
                                            if (schedule.SchedulesDto.BreaksList.Count == 1)
                                            {
                                                breakDay = schedule.SchedulesDto.BreaksList[0];
                                            }
                                            else
                                            {
                                                // With several breaks, the first whose window
                                                // contains the start wins. Otherwise the break whose
                                                // scheduled start is nearest wins, if under 60
                                                // minutes away. With breaks at 10:00 and 13:00 and a
                                                // start at 12:20, 13:00 is 40 minutes away and is
                                                // chosen. An empty list leaves no break chosen.
                                                foreach (BreakDto scheduleBreak in schedule.SchedulesDto.BreaksList)
                                                {
                                                    // Break bounds are placed on date's calendar day,
                                                    // without the one-day shift applied to the schedule
                                                    // bounds.
                                                    DateTime startBreak = new DateTime(date.Year, date.Month, date.Day, scheduleBreak.EntryHour.Hour, scheduleBreak.EntryHour.Minute, scheduleBreak.EntryHour.Second);
                                                    // The scheduled break end, on the same calendar day.
                                                    DateTime endBreak = new DateTime(date.Year, date.Month, date.Day, scheduleBreak.ExitHour.Hour, scheduleBreak.ExitHour.Minute, scheduleBreak.ExitHour.Second);

                                                    // Inclusive at both ends, so a break start exactly
                                                    // on a scheduled bound matches.
                                                    if (movimentDate >= startBreak && movimentDate <= endBreak)
                                                    {
                                                        breakDay = scheduleBreak;
                                                        break;
                                                    }
                                                    else
                                                    {
                                                        // Whole minutes between the scheduled start and the
                                                        // break start.
                                                        int minutes = (int)(startBreak - movimentDate).TotalMinutes;
                                                        // Made absolute, so breaks scheduled before and
                                                        // after the start compete equally.
                                                        if (minutes < 0) { minutes *= -1; }
                                                        // The comparison is strict, so of two equally
                                                        // distant breaks the one listed first is kept.
                                                        if (minutes < lessBreakMinutes)
                                                        {
                                                            if (minutes < 60) // deve ser menor que 60 minutos
                                                            {
                                                                lessBreakMinutes = minutes;
                                                                breakDay = scheduleBreak;
                                                            }
                                                        }
                                                    }
                                                }
                                            }

                                            // Without a matched break, the row pair is still
                                            // skipped below but nothing is booked.
                                            if (breakDay != null)
                                            {
                                                // The next row is taken as the end of the break,
                                                // whatever its type.
                                                DateTime nextMovDate = SharedUtils.GetDateTime(
                                                    todayMoviments.Rows[i + 1]["date"],
                                                    _logic.Parameters.ParametersDto.IgnoreSecondsOfMovements);
                                                // Only a break shorter than its scheduled duration
                                                // leaves worked time inside the break window.
                                                if (nextMovDate - movimentDate < breakDay.TsDuration)
                                                {
                                                    // Scheduled break window on date's calendar day.
                                                    // Worked time inside it is the stretch from the
                                                    // scheduled start to the actual start, plus the
                                                    // stretch from the actual end to the scheduled end.
                                                    DateTime schBreakBegin = new DateTime(date.Year, date.Month, date.Day, breakDay.EntryHour.Hour, breakDay.EntryHour.Minute, breakDay.EntryHour.Second);
                                                    // The scheduled end, used for the end-side span
                                                    // below.
                                                    DateTime schBreakEnd = new DateTime(date.Year, date.Month, date.Day, breakDay.ExitHour.Hour, breakDay.ExitHour.Minute, breakDay.ExitHour.Second);
                                                    // The break was taken after the scheduled start, so
                                                    // the time from schBreakBegin to the break start was
                                                    // worked. With a schedule of 12:00 to 13:00 and a
                                                    // break from 12:20 to 12:50, this gives 20 minutes,
                                                    // and the end side gives 10 more.
                                                    if (movimentDate > schBreakBegin)
                                                    {
                                                        // Whole minutes between the scheduled start and the
                                                        // actual start.
                                                        int timeGap = (int)(movimentDate - schBreakBegin).TotalMinutes;
                                                        // The pool covers the whole early stretch, so its
                                                        // night part is booked in full.
                                                        if (parExtraHoursMinutes >= timeGap)
                                                        {
                                                            // Same overlap rule: a scheduled start inside the
                                                            // night window books up to the break start or the
                                                            // window end.
                                                            if (schBreakBegin > nightStartHour &&
                                                                schBreakBegin < nightEndHour)
                                                            {
                                                                //intial mov
                                                                if (movimentDate < nightEndHour)
                                                                {
                                                                    // A night break scheduled at 02:00 and taken at
                                                                    // 02:20 books about 0.33 hours.
                                                                    TimeSpan calcExtraHours =
                                                                        movimentDate - schBreakBegin;
                                                                    double tempTotalHours = calcExtraHours.TotalHours;
                                                                    if (tempTotalHours > 0)
                                                                    {
                                                                        if (tempTotalHours > parExtraHours)
                                                                        {
                                                                            tempTotalHours = parExtraHours;
                                                                        }

                                                                        parExtraHours -= tempTotalHours;
                                                                        if (parExtraHours < 0) { parExtraHours = 0; }
                                                                        if (tempTotalHours > 0)
                                                                        {
                                                                            _logic.DbMethods.AddExtraHours(date,
                                                                                tempTotalHours.ToString(),
                                                                                "20bc091b-dfce-43d9-b09d-d45a989ff29f",
                                                                                idEmployee,
                                                                                allTypes["20bc091b-dfce-43d9-b09d-d45a989ff29f"],
                                                                                date);
                                                                        }
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    //out night
                                                                    TimeSpan calcExtraHours = nightEndHour - schBreakBegin;
                                                                    // The break start is past the window end, so the
                                                                    // span runs from the scheduled start to the window
                                                                    // end.
                                                                    double tempTotalHours = calcExtraHours.TotalHours;
                                                                    if (tempTotalHours > 0)
                                                                    {
                                                                        if (tempTotalHours > parExtraHours)
                                                                        {
                                                                            tempTotalHours = parExtraHours;
                                                                        }

                                                                        parExtraHours -= tempTotalHours;
                                                                        if (parExtraHours < 0) { parExtraHours = 0; }
                                                                        if (tempTotalHours > 0)
                                                                        {
                                                                            _logic.DbMethods.AddExtraHours(date,
                                                                                tempTotalHours.ToString(),
                                                                                "20bc091b-dfce-43d9-b09d-d45a989ff29f",
                                                                                idEmployee,
                                                                                allTypes["20bc091b-dfce-43d9-b09d-d45a989ff29f"],
                                                                                date);
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                            else if (movimentDate > nightStartHour &&
                                                                     movimentDate < nightEndHour)
                                                            {
                                                                //final mov
                                                                TimeSpan calcExtraHours = movimentDate - nightStartHour;
                                                                // The scheduled start is before the window and the
                                                                // break start inside it, so the span runs from the
                                                                // window start to the break start.
                                                                double tempTotalHours = calcExtraHours.TotalHours;
                                                                if (tempTotalHours > 0)
                                                                {
                                                                    if (tempTotalHours > parExtraHours)
                                                                    {
                                                                        tempTotalHours = parExtraHours;
                                                                    }

                                                                    parExtraHours -= tempTotalHours;
                                                                    if (parExtraHours < 0) { parExtraHours = 0; }
                                                                    if (tempTotalHours > 0)
                                                                    {
                                                                        _logic.DbMethods.AddExtraHours(date,
                                                                            tempTotalHours.ToString(),
                                                                            "20bc091b-dfce-43d9-b09d-d45a989ff29f",
                                                                            idEmployee,
                                                                            allTypes["20bc091b-dfce-43d9-b09d-d45a989ff29f"],
                                                                            date);
                                                                    }
                                                                }
                                                            }

                                                            // The minute pool loses the early stretch, and the
                                                            // end-side check below uses what is left.
                                                            parExtraHoursMinutes -= timeGap;
                                                        }
                                                        else
                                                        {
                                                            // The pool is too small, so only the last
                                                            // pool-minutes before the break start count.
                                                            DateTime extraHourEnd =
                                                                movimentDate.AddMinutes(-parExtraHoursMinutes);
                                                            // The same overlap test on that shortened stretch.
                                                            if (extraHourEnd > nightStartHour &&
                                                                extraHourEnd < nightEndHour)
                                                            {
                                                                //intial mov
                                                                if (movimentDate < nightEndHour)
                                                                {
                                                                    // Both ends are inside the window, so the whole pool
                                                                    // length is booked.
                                                                    TimeSpan calcExtraHours =
                                                                        movimentDate - extraHourEnd;
                                                                    double tempTotalHours = calcExtraHours.TotalHours;
                                                                    if (tempTotalHours > 0)
                                                                    {
                                                                        if (tempTotalHours > parExtraHours)
                                                                        {
                                                                            tempTotalHours = parExtraHours;
                                                                        }

                                                                        parExtraHours -= tempTotalHours;
                                                                        if (parExtraHours < 0) { parExtraHours = 0; }
                                                                        if (tempTotalHours > 0)
                                                                        {
                                                                            _logic.DbMethods.AddExtraHours(date,
                                                                                tempTotalHours.ToString(),
                                                                                "20bc091b-dfce-43d9-b09d-d45a989ff29f",
                                                                                idEmployee,
                                                                                allTypes["20bc091b-dfce-43d9-b09d-d45a989ff29f"],
                                                                                date);
                                                                        }
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    //out night
                                                                    TimeSpan calcExtraHours = nightEndHour - extraHourEnd;
                                                                    // The break start is past the window end, so only
                                                                    // the part up to the window end counts.
                                                                    double tempTotalHours = calcExtraHours.TotalHours;
                                                                    if (tempTotalHours > 0)
                                                                    {
                                                                        if (tempTotalHours > parExtraHours)
                                                                        {
                                                                            tempTotalHours = parExtraHours;
                                                                        }

                                                                        parExtraHours -= tempTotalHours;
                                                                        if (parExtraHours < 0) { parExtraHours = 0; }
                                                                        if (tempTotalHours > 0)
                                                                        {
                                                                            _logic.DbMethods.AddExtraHours(date,
                                                                                tempTotalHours.ToString(),
                                                                                "20bc091b-dfce-43d9-b09d-d45a989ff29f",
                                                                                idEmployee,
                                                                                allTypes["20bc091b-dfce-43d9-b09d-d45a989ff29f"],
                                                                                date);
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                            else if (movimentDate > nightStartHour &&
                                                                     movimentDate < nightEndHour)
                                                            {
                                                                //final mov
                                                                TimeSpan calcExtraHours = movimentDate - nightStartHour;
                                                                // The shortened stretch starts before the window, so
                                                                // the span runs from the window start to the break
                                                                // start.
                                                                double tempTotalHours = calcExtraHours.TotalHours;
                                                                if (tempTotalHours > 0)
                                                                {
                                                                    if (tempTotalHours > parExtraHours)
                                                                    {
                                                                        tempTotalHours = parExtraHours;
                                                                    }

                                                                    parExtraHours -= tempTotalHours;
                                                                    if (parExtraHours < 0) { parExtraHours = 0; }
                                                                    if (tempTotalHours > 0)
                                                                    {
                                                                        _logic.DbMethods.AddExtraHours(date,
                                                                            tempTotalHours.ToString(),
                                                                            "20bc091b-dfce-43d9-b09d-d45a989ff29f",
                                                                            idEmployee,
                                                                            allTypes["20bc091b-dfce-43d9-b09d-d45a989ff29f"],
                                                                            date);
                                                                    }
                                                                }
                                                            }

                                                            // The pool is spent. The break leaves the movement
                                                            // loop, so the end-side stretch below is not
                                                            // examined.
                                                            parExtraHoursMinutes = 0;
                                                            break;
                                                        }
                                                    }

                                                    // The break ended before the scheduled end, so the
                                                    // time from the actual end to schBreakEnd was
                                                    // worked. This runs after the start side, on what
                                                    // that side left in the minute pool.
                                                    if (nextMovDate < schBreakEnd)
                                                    {
                                                        // Whole minutes from the actual end to the scheduled
                                                        // end.
                                                        int timeGap = (int)(schBreakEnd - nextMovDate).TotalMinutes;
                                                        // The pool covers the whole late stretch, so its
                                                        // night part is booked in full.
                                                        if (parExtraHoursMinutes >= timeGap)
                                                        {
                                                            // The actual end lies inside the night window, so
                                                            // the span runs to the scheduled end or to the
                                                            // window end.
                                                            if (nextMovDate > nightStartHour &&
                                                                nextMovDate < nightEndHour)
                                                            {
                                                                //intial mov
                                                                if (schBreakEnd < nightEndHour)
                                                                {
                                                                    // A break that ended at 02:50 against a scheduled
                                                                    // end of 03:00 books about 0.17 hours.
                                                                    TimeSpan calcExtraHours =
                                                                        schBreakEnd - nextMovDate;
                                                                    double tempTotalHours = calcExtraHours.TotalHours;
                                                                    if (tempTotalHours > 0)
                                                                    {
                                                                        if (tempTotalHours > parExtraHours)
                                                                        {
                                                                            tempTotalHours = parExtraHours;
                                                                        }

                                                                        parExtraHours -= tempTotalHours;
                                                                        if (parExtraHours < 0) { parExtraHours = 0; }
                                                                        if (tempTotalHours > 0)
                                                                        {
                                                                            _logic.DbMethods.AddExtraHours(date,
                                                                                tempTotalHours.ToString(),
                                                                                "20bc091b-dfce-43d9-b09d-d45a989ff29f",
                                                                                idEmployee,
                                                                                allTypes["20bc091b-dfce-43d9-b09d-d45a989ff29f"],
                                                                                date);
                                                                        }
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    //out night
                                                                    TimeSpan calcExtraHours = nightEndHour - nextMovDate;
                                                                    // The scheduled end is past the window end, so the
                                                                    // span runs from the actual end to the window end.
                                                                    double tempTotalHours = calcExtraHours.TotalHours;
                                                                    if (tempTotalHours > 0)
                                                                    {
                                                                        if (tempTotalHours > parExtraHours)
                                                                        {
                                                                            tempTotalHours = parExtraHours;
                                                                        }

                                                                        parExtraHours -= tempTotalHours;
                                                                        if (parExtraHours < 0) { parExtraHours = 0; }
                                                                        if (tempTotalHours > 0)
                                                                        {
                                                                            _logic.DbMethods.AddExtraHours(date,
                                                                                tempTotalHours.ToString(),
                                                                                "20bc091b-dfce-43d9-b09d-d45a989ff29f",
                                                                                idEmployee,
                                                                                allTypes["20bc091b-dfce-43d9-b09d-d45a989ff29f"],
                                                                                date);
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                            else if (schBreakEnd > nightStartHour &&
                                                                     schBreakEnd < nightEndHour)
                                                            {
                                                                //final mov
                                                                TimeSpan calcExtraHours = schBreakEnd - nightStartHour;
                                                                // The actual end is before the window and the
                                                                // scheduled end inside it, so the span runs from the
                                                                // window start to the scheduled end.
                                                                double tempTotalHours = calcExtraHours.TotalHours;
                                                                if (tempTotalHours > 0)
                                                                {
                                                                    if (tempTotalHours > parExtraHours)
                                                                    {
                                                                        tempTotalHours = parExtraHours;
                                                                    }

                                                                    parExtraHours -= tempTotalHours;
                                                                    if (parExtraHours < 0) { parExtraHours = 0; }
                                                                    if (tempTotalHours > 0)
                                                                    {
                                                                        _logic.DbMethods.AddExtraHours(date,
                                                                            tempTotalHours.ToString(),
                                                                            "20bc091b-dfce-43d9-b09d-d45a989ff29f",
                                                                            idEmployee,
                                                                            allTypes["20bc091b-dfce-43d9-b09d-d45a989ff29f"],
                                                                            date);
                                                                    }
                                                                }
                                                            }

                                                            // The minute pool loses the late stretch.
                                                            parExtraHoursMinutes -= timeGap;
                                                        }
                                                        else
                                                        {
                                                            // The pool is too small, so the first pool-minutes
                                                            // after the actual end count, ending at
                                                            // extraHourEnd.
                                                            DateTime extraHourEnd =
                                                                nextMovDate.AddMinutes(parExtraHoursMinutes);
                                                            // The same overlap test on the shortened late
                                                            // stretch.
                                                            if (nextMovDate > nightStartHour &&
                                                                nextMovDate < nightEndHour)
                                                            {
                                                                //intial mov
                                                                if (extraHourEnd < nightEndHour)
                                                                {
                                                                    // Both ends are inside the window, so the full pool
                                                                    // length is booked.
                                                                    TimeSpan calcExtraHours =
                                                                        extraHourEnd - nextMovDate;
                                                                    double tempTotalHours = calcExtraHours.TotalHours;
                                                                    if (tempTotalHours > 0)
                                                                    {
                                                                        if (tempTotalHours > parExtraHours)
                                                                        {
                                                                            tempTotalHours = parExtraHours;
                                                                        }

                                                                        parExtraHours -= tempTotalHours;
                                                                        if (parExtraHours < 0) { parExtraHours = 0; }
                                                                        if (tempTotalHours > 0)
                                                                        {
                                                                            _logic.DbMethods.AddExtraHours(date,
                                                                                tempTotalHours.ToString(),
                                                                                "20bc091b-dfce-43d9-b09d-d45a989ff29f",
                                                                                idEmployee,
                                                                                allTypes["20bc091b-dfce-43d9-b09d-d45a989ff29f"],
                                                                                date);
                                                                        }
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    //out night
                                                                    TimeSpan calcExtraHours = nightEndHour - nextMovDate;
                                                                    // The shortened stretch crosses the window end, so
                                                                    // only the part from the actual end to the window
                                                                    // end counts.
                                                                    double tempTotalHours = calcExtraHours.TotalHours;
                                                                    if (tempTotalHours > 0)
                                                                    {
                                                                        if (tempTotalHours > parExtraHours)
                                                                        {
                                                                            tempTotalHours = parExtraHours;
                                                                        }

                                                                        parExtraHours -= tempTotalHours;
                                                                        if (parExtraHours < 0) { parExtraHours = 0; }
                                                                        if (tempTotalHours > 0)
                                                                        {
                                                                            _logic.DbMethods.AddExtraHours(date,
                                                                                tempTotalHours.ToString(),
                                                                                "20bc091b-dfce-43d9-b09d-d45a989ff29f",
                                                                                idEmployee,
                                                                                allTypes["20bc091b-dfce-43d9-b09d-d45a989ff29f"],
                                                                                date);
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                            else if (extraHourEnd > nightStartHour &&
                                                                     extraHourEnd < nightEndHour)
                                                            {
                                                                //final mov
                                                                TimeSpan calcExtraHours = extraHourEnd - nightStartHour;
                                                                // The shortened stretch starts before the window, so
                                                                // the span runs from the window start to
                                                                // extraHourEnd.
                                                                double tempTotalHours = calcExtraHours.TotalHours;
                                                                if (tempTotalHours > 0)
                                                                {
                                                                    if (tempTotalHours > parExtraHours)
                                                                    {
                                                                        tempTotalHours = parExtraHours;
                                                                    }

                                                                    parExtraHours -= tempTotalHours;
                                                                    if (parExtraHours < 0) { parExtraHours = 0; }
                                                                    if (tempTotalHours > 0)
                                                                    {
                                                                        _logic.DbMethods.AddExtraHours(date,
                                                                            tempTotalHours.ToString(),
                                                                            "20bc091b-dfce-43d9-b09d-d45a989ff29f",
                                                                            idEmployee,
                                                                            allTypes["20bc091b-dfce-43d9-b09d-d45a989ff29f"],
                                                                            date);
                                                                    }
                                                                }
                                                            }

                                                            // The pool is spent, so the loop stops.
                                                            parExtraHoursMinutes = 0;
                                                            break;
                                                        }
                                                    }

                                                }
                                            }

                                            // Skips the row used as the break end. This runs
                                            // whenever a next row exists, even when no scheduled
                                            // break was matched.
                                            i++;
                                        }
                                    }

                                    //next itration
                                    if (parExtraHoursMinutes <= 0)
                                    {
                                        // The pool check runs after every movement, whichever
                                        // branch ran, and ends the loop once no minutes remain.
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            //GET LAST HOUR OF THE DAY
                            DateTime lastMovDate = SharedUtils.GetDateTime(
                                todayMoviments.Rows[todayMoviments.Rows.Count - 1]["date"],
                                _logic.Parameters.ParametersDto.IgnoreSecondsOfMovements);
                            // Without a schedule, only the last movement is used: the time from
                            // the window start to it is treated as night, provided it comes after
                            // the window start.
                            if (lastMovDate > nightStartHour)
                            {
                                //no more time avaliable
                                TimeSpan timeOnNight = lastMovDate - nightStartHour;
                                // Time from the window start to the last movement, in decimal
                                // hours.
                                double hoursOnNight = timeOnNight.TotalHours;
                                // A last movement exactly at the window start gives zero and books
                                // nothing.
                                if (hoursOnNight > 0)
                                {
                                    // Capped at the pool. With a window of 22:00 to 06:00, a last
                                    // movement at 23:30 and a pool of 3 hours, 1.5 hours are
                                    // counted and 1.5 remain.
                                    if (hoursOnNight > parExtraHours)
                                    {
                                        hoursOnNight = parExtraHours;
                                    }

                                    // The counted night hours leave the pool before any correction
                                    // for time past the window end.
                                    parExtraHours -= hoursOnNight;
                                    // Floor at zero for the hour pool.
                                    if (parExtraHours < 0) { parExtraHours = 0; }

                                    // A last movement after the end of the night window is not
                                    // night time, so that part, no more than was counted, is taken
                                    // back out of the count and returned to the pool.
                                    if (lastMovDate > nightEndHour)
                                    {
                                        //remove day hours
                                        TimeSpan minusDay = lastMovDate - nightEndHour;
                                        // With a last movement at 07:00 after a window ending at
                                        // 06:00 and a pool of 10, the count is 9 hours and the
                                        // pool drops to 1. One hour lies past the window, so 8
                                        // hours are booked and the pool goes back to 2.
                                        double minDay = Math.Min(minusDay.TotalHours, hoursOnNight);
                                        // The count is reduced by no more than it held, so it
                                        // cannot go negative.
                                        hoursOnNight -= minDay;
                                        // The hour past the window end returns to the pool for the
                                        // daytime blocks.
                                        parExtraHours += minDay;
                                    }

                                    // Books nothing when the whole counted time lay past the
                                    // window end.
                                    if (hoursOnNight > 0)
                                    {
                                        // Night time without a schedule is booked on date as a
                                        // single record.
                                        _logic.DbMethods.AddExtraHours(date, hoursOnNight.ToString(),
                                            "20bc091b-dfce-43d9-b09d-d45a989ff29f", idEmployee,
                                            allTypes["20bc091b-dfce-43d9-b09d-d45a989ff29f"],
                                            date);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // A null movement table ends the whole method here, before any tier,
                        // daytime or catch-all booking.
                        return;
                    }
                }
                catch (Exception err)
                {
                    // Logged at debug level, with the account id as a prefix when UseCloud is set;
                    // processing then continues to the tiers.
                    Log.Debug((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "Error process night extra hours: " + err.Message, err);
                }
            }

            /////////////////////////////////////////////////////////7
            //HORAS DIA MORE THAN 2 HOURS
            /////////////////////////////////////////////////////////
            if (parExtraHours > 2 && allTypes.ContainsKey("61ca2efd-80c3-4d0c-b8ad-7a56159e3e0d"))
            {
                // Everything over two hours goes to this type, and the pool is left at exactly 2.
                // A pool of 3.5 books 1.5 here.
                double leftTime = parExtraHours - 2;
                if (leftTime > 0)
                {
                    _logic.DbMethods.AddExtraHours(date, leftTime.ToString(),
                        "61ca2efd-80c3-4d0c-b8ad-7a56159e3e0d", idEmployee,
                        allTypes["61ca2efd-80c3-4d0c-b8ad-7a56159e3e0d"], date);
                }

                // The next tier then sees a pool of exactly 2.
                parExtraHours -= leftTime;
            }

            /////////////////////////////////////////////////////////7
            //HORAS DIA MORE THAN 1 HOURS
            /////////////////////////////////////////////////////////
            if (parExtraHours > 1 && allTypes.ContainsKey("79435897-22bf-496a-a950-08b513743935"))
            {
                // Everything over one hour goes to this type. From a pool of 2 this books 1 and
                // leaves 1, so together the two tiers split 3.5 into 1.5, 1 and 1.
                double leftTime = parExtraHours - 1;
                if (leftTime > 0)
                {
                    _logic.DbMethods.AddExtraHours(date, leftTime.ToString(),
                        "79435897-22bf-496a-a950-08b513743935", idEmployee,
                        allTypes["79435897-22bf-496a-a950-08b513743935"], date);
                }

                // The pool is now at most one hour for the daytime and catch-all blocks.
                parExtraHours -= leftTime;
            }

            /////////////////////////////////////////////////////////7
            //EXTRA HOURS DIA
            /////////////////////////////////////////////////////////
            if (allTypes.ContainsKey("a0e732e9-5ee6-47bf-92a3-b7db1920acea"))
            {
                try
                {
                    // Null or empty movements end the method through the else branch, so the
                    // catch-all never runs in that case.
                    if (todayMoviments != null && todayMoviments.Rows.Count > 0)
                    {
                        // The last movement, read with the same seconds setting used in the night
                        // block.
                        DateTime lastMovimentDate = SharedUtils.GetDateTime(
                            todayMoviments.Rows[todayMoviments.Rows.Count - 1]["date"],
                            _logic.Parameters.ParametersDto.IgnoreSecondsOfMovements);
                        // Only the window start is built here; the window end plays no part in
                        // this block.
                        DateTime nightStartHour = new DateTime(date.Year, date.Month, date.Day);
                        // The same start time of day as the night block, taken from
                        // ExtraHourNightShift.
                        nightStartHour =
                            nightStartHour.Add(employeeParameters.EmployeeParametersDto.ExtraHourNightShift.TimeOfDay);
                        // The day ended at or before the window start, so the whole pool is
                        // daytime, booked here, and the method returns.
                        if (lastMovimentDate <= nightStartHour)
                        {
                            // Guards the write; the return follows regardless.
                            if (parExtraHours > 0)
                            {
                                _logic.DbMethods.AddExtraHours(date, parExtraHours.ToString(),
                                    "a0e732e9-5ee6-47bf-92a3-b7db1920acea", idEmployee,
                                    allTypes["a0e732e9-5ee6-47bf-92a3-b7db1920acea"], date);
                            }

                            // Stops here, so the catch-all never sees a day that ended before the
                            // night window.
                            return;
                        }

                        // Otherwise the time from the window start to the last movement is treated
                        // as night and held back. With a pool of 3, a window from 22:00 and a last
                        // movement at 23:00, 2 hours are booked here and 1 stays.
                        TimeSpan timeOnNight = lastMovimentDate - nightStartHour;
                        // This is negative when the night stretch is longer than the pool, and
                        // then nothing is booked here.
                        double extraDayHours = parExtraHours - timeOnNight.TotalHours;
                        // Only a positive daytime share is written.
                        if (extraDayHours > 0)
                        {
                            _logic.DbMethods.AddExtraHours(date, extraDayHours.ToString(),
                                "a0e732e9-5ee6-47bf-92a3-b7db1920acea", idEmployee,
                                allTypes["a0e732e9-5ee6-47bf-92a3-b7db1920acea"], date);

                            // Leaves exactly the night length in the pool for the catch-all below.
                            parExtraHours -= extraDayHours;
                        }
                    }
                    else
                    {
                        // An empty or null movement table ends the method here.
                        return;
                    }
                }
                catch (Exception err)
                {
                    // Logged and ignored, so the catch-all still runs with the pool as it stood.
                    Log.Debug((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "Error process daily extra hours: " + err.Message, err);
                }
            }

            /////////////////////////////////////////////////////////7
            //RESTANTE
            /////////////////////////////////////////////////////////
            if (allTypes.ContainsKey("053cca18-f573-4429-aef3-dec5258c3a5b"))
            {
                // Whatever remains goes to the first catch-all type if it has a positive factor;
                // otherwise the second is tried.
                if (parExtraHours > 0)
                {
                    _logic.DbMethods.AddExtraHours(date, parExtraHours.ToString(),
                        "053cca18-f573-4429-aef3-dec5258c3a5b", idEmployee,
                        allTypes["053cca18-f573-4429-aef3-dec5258c3a5b"], date);
                }
            }
            else if (allTypes.ContainsKey("195c9bcd-dd1d-4396-b276-58519eb3b540"))
            {
                // The second catch-all type, used only when the first is not configured.
                if (parExtraHours > 0)
                {
                    _logic.DbMethods.AddExtraHours(date, parExtraHours.ToString(),
                        "195c9bcd-dd1d-4396-b276-58519eb3b540", idEmployee,
                        allTypes["195c9bcd-dd1d-4396-b276-58519eb3b540"], date);
                }
            }
            else
            {
                // With neither catch-all type configured, the remaining amount is only logged,
                // even when it is zero, and nothing is stored.
                Log.Debug((_logic.DbMethods.UseCloud ? _logic.DbMethods.AccountID + " " : "") + "There are " + parExtraHours +
                         " extraHours that not be contabelized for employee " + idEmployee + " on day " + Utils.DateTimeToString(date) + "!");
            }
        }

        #endregion
    }
}
