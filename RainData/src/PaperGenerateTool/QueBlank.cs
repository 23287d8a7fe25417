using System.Collections.Generic;

namespace Rain.PaperGenerateTool
{
    /// <summary>
    /// One blank of a gap-filling question: its score, how answers are matched and the accepted
    /// answers.
    /// </summary>
    public class QueBlank
    {
        public float Score;
        public bool CaseSensitive;
        public bool FuzzyMatch;
        public List<string> Answers = new List<string>();
    }
}
