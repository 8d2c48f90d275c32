/*
 * Groups five integer progress percentages as plain settable properties with no logic, defaults or
 * range checks.
 */
using HP.OCF.StateData;

namespace BelnoBex.Utils
{
    class StateDataOverallProgress
    {
        public int ActionPercentage { get; set; }
        public int CustomMessagesPercentage { get; set; }
        public int ActionResultsPercentage { get; set; }
        public int OverallResultPercentage { get; set; }
        public int OverallProgress { get; set; }
    }
}
