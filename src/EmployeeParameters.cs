/*
 * Wraps the per-employee settings, such as the night window.
 */
using time.track.logic.Dtos;

namespace time.track.logic
{
    public class EmployeeParameters
    {
        public EmployeeParametersDto EmployeeParametersDto { get; set; } = new EmployeeParametersDto();
    }
}
