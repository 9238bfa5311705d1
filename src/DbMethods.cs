/*
 * Wraps all SQLite access. The constructor runs an embedded schema script. Each public method
 * builds one SQL statement with named parameters and hands it to Execute for writes or to Select
 * for reads. Both of those open a new connection from the stored string for every call and dispose
 * it, so no connection is shared. Parameters travel as alternating name and value objects, which
 * CreateCommand binds.
 */
using System;
using System.Data;
using System.IO;
using Microsoft.Data.Sqlite;
using time.track.utils.Shared;

namespace time.track.logic
{
    public class DbMethods
    {
        private readonly string _connectionString;

        public bool UseCloud { get; set; }
        public string AccountID { get; set; }

        /// <summary>
        /// The whole schema script goes through one Execute call; if the resource is missing the
        /// stream is null and the StreamReader constructor throws, so no instance is built.
        /// </summary>
        public DbMethods(string connectionString)
        {
            _connectionString = connectionString;

            // create the tables when missing
            using (Stream stream = typeof(DbMethods).Assembly.GetManifestResourceStream("time.track.logic.schema.sql"))
            using (StreamReader reader = new StreamReader(stream))
            {
                Execute(reader.ReadToEnd());
            }
        }

        /// <summary>
        /// quantity is stored as the string given, for example "5"; dates pass through the same
        /// Utils.DateTimeToString as in every query here, so stored and compared values are formed
        /// alike.
        /// </summary>
        public void AddExtraHours(DateTime date, string quantity, string idTypeExtraHours, string idEmployee,
            string idTypeExtraHoursByCountry, DateTime processDate)
        {
            Execute("INSERT INTO extraHours (date, quantity, idTypeExtraHours, idEmployee, idTypeExtraHoursByCountry, processDate) " +
                    "VALUES (@date, @quantity, @idTypeExtraHours, @idEmployee, @idTypeExtraHoursByCountry, @processDate)",
                "@date", Utils.DateTimeToString(date),
                "@quantity", quantity,
                "@idTypeExtraHours", idTypeExtraHours,
                "@idEmployee", idEmployee,
                // Core passes the literal "NULL" when the country types are not used
                "@idTypeExtraHoursByCountry", idTypeExtraHoursByCountry == "NULL" ? DBNull.Value : (object)idTypeExtraHoursByCountry,
                "@processDate", Utils.DateTimeToString(processDate));
        }

        /// <summary>
        /// Both bounds are inclusive; the tests read from the day before to two days after to catch
        /// rows placed on a neighbouring day.
        /// </summary>
        public DataTable GetEmployeeDatePeriodExtraHours(string idEmployee, DateTime start, DateTime stop)
        {
            return Select("SELECT * FROM extraHours WHERE idEmployee = @idEmployee AND date >= @start AND date <= @stop ORDER BY date",
                "@idEmployee", idEmployee,
                "@start", Utils.DateTimeToString(start),
                "@stop", Utils.DateTimeToString(stop));
        }

        /// <summary>
        /// Absences of the employee with a status up to the given one (0 approved, 1 waiting, 2 not approved).
        /// For an employee with isento the absence must cover the day of date, for the others overlap start..stop.
        /// </summary>
        public DataTable GetEmployeeAbsencesFromDateWithOptions(string idEmployee, DateTime start, DateTime stop, DateTime date,
            bool isento, int status)
        {
            // For isento the given period is replaced by the calendar day of date. Example: a
            // period from day 1 to day 5 and a date of day 9 at 14:00 give start day 9 00:00 and
            // stop day 9 23:59:59, so an absence on day 3 stops matching.
            if (isento)
            {
                start = date.Date;
                stop = date.Date.AddDays(1).AddSeconds(-1);
            }

            // An absence matches when it starts no later than stop and ends no earlier than start;
            // status <= @status makes 1 return approved and waiting rows, and 0 approved ones
            // alone.
            return Select("SELECT * FROM absences WHERE idEmployee = @idEmployee AND startDate <= @stop AND endDate >= @start AND status <= @status",
                "@idEmployee", idEmployee,
                "@start", Utils.DateTimeToString(start),
                "@stop", Utils.DateTimeToString(stop),
                "@status", status);
        }

        public DataTable GetEmployeeSchedules(string idEmployee, DateTime date)
        {
            return Select("SELECT * FROM schedules WHERE idEmployee = @idEmployee AND date >= @start AND date <= @stop",
                "@idEmployee", idEmployee,
                "@start", Utils.DateTimeToString(date.Date),
                "@stop", Utils.DateTimeToString(date.Date.AddDays(1).AddSeconds(-1)));
        }

        /// <summary>
        /// Rows with a null idEmployee apply to every employee; rows for another employee are left
        /// out.
        /// </summary>
        public DataTable GetHolidays(DateTime date, string idEmployee)
        {
            return Select("SELECT * FROM holidays WHERE date >= @start AND date <= @stop AND (idEmployee IS NULL OR idEmployee = @idEmployee)",
                "@idEmployee", idEmployee,
                "@start", Utils.DateTimeToString(date.Date),
                "@stop", Utils.DateTimeToString(date.Date.AddDays(1).AddSeconds(-1)));
        }

        /// <summary>
        /// parameters must hold an even count of alternating names and values; a trailing name
        /// makes parameters[i + 1] throw, and a name that is not a string fails the cast.
        /// </summary>
        private SqliteCommand CreateCommand(SqliteConnection connection, string sql, object[] parameters)
        {
            SqliteCommand command = connection.CreateCommand();
            command.CommandText = sql;
            for (int i = 0; i < parameters.Length; i += 2)
            {
                command.Parameters.AddWithValue((string)parameters[i], parameters[i + 1]);
            }

            return command;
        }

        private void Execute(string sql, params object[] parameters)
        {
            using (SqliteConnection connection = new SqliteConnection(_connectionString))
            {
                connection.Open();
                using (SqliteCommand command = CreateCommand(connection, sql, parameters))
                {
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// table.Load reads every row before the reader and connection are disposed, so the
        /// returned table stays usable after the connection closes.
        /// </summary>
        private DataTable Select(string sql, params object[] parameters)
        {
            DataTable table = new DataTable();
            using (SqliteConnection connection = new SqliteConnection(_connectionString))
            {
                connection.Open();
                using (SqliteCommand command = CreateCommand(connection, sql, parameters))
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    table.Load(reader);
                }
            }

            return table;
        }
    }
}
