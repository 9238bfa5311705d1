/*
 * Gives every test class a fresh database, a Logic and Core over it, and a shared schedule and set
 * of employee parameters. It also provides helpers that build the DataTables Core.AddExtraHours
 * reads. A test sets parameters on Logic, may call SetSchedule, then calls AddExtraHours and
 * checks the stored rows with AssertRecorded. Both sides of that check are formatted by Row.
 * Execute and AddAbsence write straight into the tables the DbMethods constructor created.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;
using time.track.utils.Shared;
using Xunit;

namespace time.track.logic.tests
{
    /// <summary>
    /// Core on a Logic over a new temporary SQLite file for each test, as a calling program joins them.
    /// </summary>
    public abstract class CoreTestBase
    {
        protected const string IdEmployee = "1";
        /// <summary>
        /// Type ids for the Types tables; a test passes a subset of them to choose which types are
        /// active.
        /// </summary>
        protected const string DayOff = "20bc091b-dfce-43d9-b09d-d45a989ff213";
        protected const string Holiday = "ba0153ee-e7a4-462d-85c2-6fc198109114";
        protected const string Sunday = "7e730a39-1a9b-45c7-bc05-a38dab4ccaad";
        protected const string Saturday = "b529c03c-e0a1-4eac-923b-180d5942bc6b";
        protected const string UntilLimit = "20bc091b-dfce-43d9-b09d-d45a989ff211";
        protected const string AfterLimit = "20bc091b-dfce-43d9-b09d-d45a989ff212";
        protected const string Night = "20bc091b-dfce-43d9-b09d-d45a989ff29f";
        protected const string Over2 = "61ca2efd-80c3-4d0c-b8ad-7a56159e3e0d";
        protected const string Over1 = "79435897-22bf-496a-a950-08b513743935";
        protected const string Day = "a0e732e9-5ee6-47bf-92a3-b7db1920acea";
        protected const string Remainder = "053cca18-f573-4429-aef3-dec5258c3a5b";
        protected const string OtherRemainder = "195c9bcd-dd1d-4396-b276-58519eb3b540";

        /// <summary>
        /// Schedules, night windows and movements are all placed relative to this day; adding 3 or
        /// 4 days gives the Saturday and Sunday the weekend tests use.
        /// </summary>
        protected static readonly DateTime Wednesday = new DateTime(2026, 12, 9);

        /// <summary>
        /// Path.GetTempFileName creates an empty file, and xUnit builds a new instance for each
        /// test, so each test gets its own database.
        /// </summary>
        protected readonly string ConnectionString = "Data Source=" + Path.GetTempFileName();
        protected readonly Logic Logic;
        protected readonly Core Core;
        protected readonly Schedules Schedule = new Schedules();
        protected readonly EmployeeParameters EmployeeParameters = new EmployeeParameters();

        /// <summary>
        /// Every test gets a night window that starts at 22:00 and ends at 06:00 on the same day;
        /// the Night tests rely on it.
        /// </summary>
        protected CoreTestBase()
        {
            Logic = new Logic(ConnectionString);
            Core = new Core(Logic);
            EmployeeParameters.EmployeeParametersDto.ExtraHourNightShift = Wednesday.AddHours(22);
            EmployeeParameters.EmployeeParametersDto.ExtraHourNightShiftEnd = Wednesday.AddHours(6);
        }

        /// <summary>
        /// Hours may be fractional or reach 24: 22 + 10 / 60.0 gives 22:10. This also sets
        /// EmployeeHasSchedule, which stays false in tests that never call it.
        /// </summary>
        protected void SetSchedule(double entryHour, double exitHour)
        {
            Schedule.EmployeeHasSchedule = true;
            Schedule.SchedulesDto.EntryHour = Wednesday.AddHours(entryHour);
            Schedule.SchedulesDto.ExitHour = Wednesday.AddHours(exitHour);
        }

        /// <summary>
        /// Types table with factor 1 for each id and numberHours as the monthly limit.
        /// </summary>
        protected static DataTable Types(int numberHours, params string[] ids)
        {
            // Each row gets the same limit, and the country id is "country-" followed by the type
            // id.
            DataTable types = new DataTable();
            types.Columns.Add("idTypeExtraHours", typeof(string));
            types.Columns.Add("factor", typeof(decimal));
            types.Columns.Add("idTypeExtraHoursByCountry", typeof(string));
            types.Columns.Add("numberHours", typeof(int));
            foreach (string id in ids)
            {
                types.Rows.Add(id, 1m, "country-" + id, numberHours);
            }

            return types;
        }

        /// <summary>
        /// Movements from pairs of hours after midnight of day (negative: the day before) and movement type.
        /// </summary>
        protected static DataTable Moviments(DateTime day, params object[] hoursAndTypes)
        {
            DataTable moviments = new DataTable();
            moviments.Columns.Add("date", typeof(DateTime));
            moviments.Columns.Add("movimentType", typeof(string));
            for (int i = 0; i < hoursAndTypes.Length; i += 2)
            {
                moviments.Rows.Add(day.AddHours(Convert.ToDouble(hoursAndTypes[i])), hoursAndTypes[i + 1]);
            }

            return moviments;
        }

        /// <summary>
        /// The invariant culture parses "2:00" as two hours and "1:07:42" with its seconds.
        /// EmployeeHasSchedule is read from Schedule, so a test without SetSchedule runs as one
        /// without a schedule.
        /// </summary>
        protected void AddExtraHours(DateTime date, string extraHours, DataTable moviments, DataTable types,
            bool isHoliday = false, bool byCountry = false)
        {
            // the day runs from 06:00 to 06:00
            Core.AddExtraHours(IdEmployee, date, TimeSpan.Parse(extraHours, CultureInfo.InvariantCulture), Schedule.EmployeeHasSchedule,
                moviments, EmployeeParameters, Schedule, date.AddHours(6), date.AddDays(1).AddHours(6), false, byCountry, types,
                isHoliday);
        }

        /// <summary>
        /// Rounding to four places lets a stored double and an expected literal such as 1.5 produce
        /// the same string; invariant formatting fixes the decimal point.
        /// </summary>
        protected static string Row(string type, DateTime date, double quantity)
        {
            return type + " " + date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + " " +
                   Math.Round(quantity, 4).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The rows recorded from the day before date to the day after it equal the given ones, in any order.
        /// </summary>
        protected void AssertRecorded(DateTime date, params string[] rows)
        {
            // The window starts a day early to catch time moved to the day before, as the day-off
            // and holiday tests expect.
            DataTable table = Logic.DbMethods.GetEmployeeDatePeriodExtraHours(IdEmployee, date.AddDays(-1), date.AddDays(2));
            List<string> recorded = table.Rows.Cast<DataRow>()
                .Select(row => Row(row["idTypeExtraHours"].ToString(), Convert.ToDateTime(row["date"]), double.Parse(row["quantity"].ToString())))
                .OrderBy(row => row, StringComparer.Ordinal).ToList();
            // Both lists are sorted ordinally, so row order does not matter but missing or extra
            // rows do; passing no rows asserts that nothing was recorded.
            Assert.Equal(rows.OrderBy(row => row, StringComparer.Ordinal).ToList(), recorded);
        }

        protected void Execute(string sql, params object[] values)
        {
            using (SqliteConnection connection = new SqliteConnection(ConnectionString))
            {
                connection.Open();
                SqliteCommand command = connection.CreateCommand();
                command.CommandText = sql;
                for (int i = 0; i < values.Length; i++)
                {
                    command.Parameters.AddWithValue("@p" + i, values[i]);
                }

                command.ExecuteNonQuery();
            }
        }

        protected void AddAbsence(string idEmployee, DateTime day, int status)
        {
            Execute("INSERT INTO absences (idEmployee, startDate, endDate, status) VALUES (@p0, @p1, @p2, @p3)",
                idEmployee, Utils.DateTimeToString(day), Utils.DateTimeToString(day.AddDays(1).AddSeconds(-1)), status);
        }
    }
}
