using System;
using log4net;

namespace time.track.logic
{
    public partial class Core
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(Core));
        private readonly Logic _logic;

        public Core(Logic logic)
        {
            _logic = logic;
        }

 

        /// <summary>
        ///  Verifica-se se um colaborador tem uma ausência nas datas delimitadas.Se o devido parametro assim o estabelecer apenas verifica aprovados senão verificao todas.
        /// </summary>
        /// <param name="idEmployee">colaborador</param>
        /// <param name="start">Data Inicio</param>
        /// <param name="stop">Data Fim</param>
        /// <param name="date">Data a ser verificada</param>
        /// <param name="isento">Se tem ou não isenção</param>
        public bool HasEmployeeAbsences(string idEmployee, DateTime start, DateTime stop, DateTime date, bool isento)
        {
            // Status stays 0 when AbsenceInNotApprove is false and becomes 2 when it is true;
            // AutomaticApproveSystemFaults never changes the result in the branches below.
            var status = 0;

            if (_logic.Parameters.ParametersDto.AbsenceInNotApprove && _logic.Parameters.ParametersDto.AutomaticApproveSystemFaults)
                status = 2;
            else if (_logic.Parameters.ParametersDto.AbsenceInNotApprove && !_logic.Parameters.ParametersDto.AutomaticApproveSystemFaults)
                status = 2;
            else if (!_logic.Parameters.ParametersDto.AbsenceInNotApprove && _logic.Parameters.ParametersDto.AutomaticApproveSystemFaults)
                status = 0;
            else if (!_logic.Parameters.ParametersDto.AbsenceInNotApprove && !_logic.Parameters.ParametersDto.AutomaticApproveSystemFaults)
                status = 0;

            // The status code is passed to the query together with the isento flag, so the same
            // range can match different rows depending on configuration.
            var table = _logic.DbMethods.GetEmployeeAbsencesFromDateWithOptions(idEmployee, start, stop, date, isento, status);

            // A null table and an empty table both mean no absence was found.
            if (table != null)
            {
                if (table.Rows.Count == 0)
                    return false;

                return true;
            }

            return false;
        }
    }
}
