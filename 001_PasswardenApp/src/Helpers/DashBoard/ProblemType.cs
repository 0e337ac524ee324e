/*
 * Dashboard problem filters and views, from AllProblems at zero to None last.
 */
namespace Passwarden.App.Helpers.DashBoard
{
    public enum ProblemType
    {
        AllProblems,
        WeakProblem,
        ReusedProblem,
        VulnerableProblem,
        ExpiringProblem,
        CompromisedProblem,
        RevealAll,
        DarkWebMonitor,
        Excellent,
        None
    }
}
