/*
 * Runs the library end to end on a fresh SQLite file. It builds Logic and Core over one connection
 * string and writes two absences straight into the tables. It then asks Core twice whether the
 * employee is absent, first with the approval flag off and then on. Finally it records one day of
 * overtime from a hand-built schedule, night window, type table and movement table, and prints the
 * stored rows. The flag is set on the Logic that Core was built with, so changing it between calls
 * changes what the next call sees.
 */
using System;
using System.Data;
using System.IO;
using System.Reflection;
using log4net;
using log4net.Config;
using Microsoft.Data.Sqlite;
using time.track.logic;
using time.track.logic.Dtos;
using time.track.utils.Shared;

namespace time.track.example
{
    public static class Program
    {
        private const string IdEmployee = "1";

        public static void Main()
        {
            // BasicConfigurator attaches a console appender to the entry assembly's repository, so
            // log output appears on the console.
            BasicConfigurator.Configure(LogManager.GetRepository(Assembly.GetEntryAssembly()));

            // a new database file each run
            string file = Path.Combine(Directory.GetCurrentDirectory(), "example.db");
            // File.Delete does not throw when the file is absent, so the first run works as well;
            // starting from no file keeps earlier runs from adding rows to this one.
            File.Delete(file);
            string connectionString = "Data Source=" + file;
            // Building Logic builds DbMethods, which runs the schema script; AddAbsence below
            // opens its own connection and needs those tables, so this order must stay.
            Logic logic = new Logic(connectionString);
            Core core = new Core(logic);

            // the absences the calling program holds: one approved (0), one waiting for approval (1)
            AddAbsence(connectionString, new DateTime(2026, 12, 7), 0);
            // The approved absence lies two days before date, so the periods queried below never
            // overlap it.
            AddAbsence(connectionString, new DateTime(2026, 12, 9), 1);

            DateTime date = new DateTime(2026, 12, 9); // a Wednesday
            // Start and stop cover date from 00:00 to 23:59:59, so only the waiting absence
            // overlaps; with the flag false the tests expect it not to count.
            logic.Parameters.ParametersDto.AbsenceInNotApprove = false;
            Console.WriteLine("Absence on " + date.ToString("yyyy-MM-dd") + ", approved only: " +
                              core.HasEmployeeAbsences(IdEmployee, date, date.AddDays(1).AddSeconds(-1), date, false));
            logic.Parameters.ParametersDto.AbsenceInNotApprove = true;
            Console.WriteLine("Absence on " + date.ToString("yyyy-MM-dd") + ", waiting ones too: " +
                              core.HasEmployeeAbsences(IdEmployee, date, date.AddDays(1).AddSeconds(-1), date, false));

            // schedule 09:00-18:00 with a break 13:00-14:00, night window 22:00-06:00
            Schedules schedule = new Schedules { EmployeeHasSchedule = true };
            schedule.SchedulesDto.EntryHour = date.AddHours(9);
            schedule.SchedulesDto.ExitHour = date.AddHours(18);
            schedule.SchedulesDto.BreaksList.Add(new BreakDto
            {
                EntryHour = date.AddHours(13), ExitHour = date.AddHours(14), TsDuration = TimeSpan.FromHours(1)
            });
            EmployeeParameters employeeParameters = new EmployeeParameters();
            employeeParameters.EmployeeParametersDto.ExtraHourNightShift = date.AddHours(22);
            employeeParameters.EmployeeParametersDto.ExtraHourNightShiftEnd = date.AddHours(6);

            // active types: night, day and remainder
            DataTable types = new DataTable();
            types.Columns.Add("idTypeExtraHours", typeof(string));
            types.Columns.Add("factor", typeof(decimal));
            types.Columns.Add("idTypeExtraHoursByCountry", typeof(string));
            types.Columns.Add("numberHours", typeof(int));
            // These ids equal the tests' Night, Day and Remainder constants, with factors 1.25,
            // 1.5 and 1, no country type and a numberHours limit of 0.
            types.Rows.Add("20bc091b-dfce-43d9-b09d-d45a989ff29f", 1.25m, null, 0);
            types.Rows.Add("a0e732e9-5ee6-47bf-92a3-b7db1920acea", 1.5m, null, 0);
            types.Rows.Add("053cca18-f573-4429-aef3-dec5258c3a5b", 1m, null, 0);

            // worked 09:00-13:00 and 14:00-23:00: 5 hours of overtime
            DataTable moviments = new DataTable();
            moviments.Columns.Add("date", typeof(DateTime));
            moviments.Columns.Add("movimentType", typeof(string));
            // Worked time is 13−9 = 4 h plus 23−14 = 9 h, 13 h in all, against 9 − 1 = 8 scheduled
            // hours, hence the 5 h passed below; 22:00–23:00 lies in the night window.
            moviments.Rows.Add(date.AddHours(9), SharedUtils.EntryMovement);
            moviments.Rows.Add(date.AddHours(13), SharedUtils.StartBreakMovement);
            moviments.Rows.Add(date.AddHours(14), SharedUtils.EndBreakMovement);
            moviments.Rows.Add(date.AddHours(23), SharedUtils.ExitMovement);

            // The overtime total is handed in, not derived here from the movements. The day runs
            // from midnight to 23:59:59, the next false is the one the tests also pass fixed, the
            // one after is byCountry and the last is isHoliday.
            core.AddExtraHours(IdEmployee, date, TimeSpan.FromHours(5), true, moviments, employeeParameters, schedule,
                date, date.AddDays(1).AddSeconds(-1), false, false, types, false);

            Console.WriteLine("Extra hours recorded:");
            foreach (DataRow row in logic.DbMethods.GetEmployeeDatePeriodExtraHours(IdEmployee, date, date).Rows)
            {
                Console.WriteLine(row["date"] + "  " + row["idTypeExtraHours"] + "  " + row["quantity"]);
            }
        }

        /// <summary>
        /// Writes one absence covering the whole day with the given status, which the absence query
        /// compares with &lt;=.
        /// </summary>
        private static void AddAbsence(string connectionString, DateTime day, int status)
        {
            using (SqliteConnection connection = new SqliteConnection(connectionString))
            {
                connection.Open();
                SqliteCommand command = connection.CreateCommand();
                command.CommandText = "INSERT INTO absences (idEmployee, startDate, endDate, status) VALUES (@idEmployee, @startDate, @endDate, @status)";
                command.Parameters.AddWithValue("@idEmployee", IdEmployee);
                command.Parameters.AddWithValue("@startDate", Utils.DateTimeToString(day));
                command.Parameters.AddWithValue("@endDate", Utils.DateTimeToString(day.AddDays(1).AddSeconds(-1)));
                command.Parameters.AddWithValue("@status", status);
                command.ExecuteNonQuery();
            }
        }
    }
}
