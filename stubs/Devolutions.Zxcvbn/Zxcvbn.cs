// Replacement for the Devolutions.Zxcvbn password-strength library: Evaluate hands on to the
// zxcvbn-core package and gives back its score.
namespace Devolutions.Zxcvbn
{
    public static class Zxcvbn
    {
        public static Result Evaluate(string password)
        {
            return new Result(global::Zxcvbn.Zxcvbn.MatchPassword(password).Score);
        }
    }

    /// <summary>
    /// Strength from 0 (weakest) to 4 (strongest).
    /// </summary>
    public class Result
    {
        public Result(int score)
        {
            Score = score;
        }

        public int Score { get; }
    }
}
