/*
 * Wraps the ParametersDto that holds the global settings.
 */
using time.track.logic.Dtos;

namespace time.track.logic
{
    public class Parameters
    {
        public ParametersDto ParametersDto { get; set; } = new ParametersDto();
    }
}
