using System;
using System.Data;

namespace time.track.logic
{
    public partial class Core
    {
        /// <summary>
        /// Has the employee a schedule on the day of date; the flags say whether it is open and of the hour-ticket kind or not.
        /// </summary>
        public bool HasEmployeeSchedule(string idEmployee, DateTime date, out DataTable table, out bool openHourticket,
            out bool openNonHourticket)
        {
            openHourticket = false;
            openNonHourticket = false;
            table = _logic.DbMethods.GetEmployeeSchedules(idEmployee, date);

            foreach (DataRow row in table.Rows)
            {
                if (Convert.ToBoolean(row["isOpen"]))
                {
                    if (Convert.ToBoolean(row["isHourTicket"]))
                    {
                        openHourticket = true;
                    }
                    else
                    {
                        openNonHourticket = true;
                    }
                }
            }

            return table.Rows.Count > 0;
        }

        /// <summary>
        /// Is the day of date a holiday for everyone or for the employee.
        /// </summary>
        public bool VerifyHolidays(DateTime date, string idEmployee)
        {
            return _logic.DbMethods.GetHolidays(date, idEmployee).Rows.Count > 0;
        }
    }
}
