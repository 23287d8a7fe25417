/*
 * Describes one blank of a fill-in question: its number, its score, how answers are matched and
 * the accepted answer strings. Scores go through a rounding setter and are also exposed as an
 * integer in hundredths. A blank built from a QueBlank or copied from another BlankInfo gets its
 * own answer list, filled from the source.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Rain.PaperGenerateTool;

namespace Rain.Problem
{
    public class BlankInfo
    {
        [JsonProperty(PropertyName = "num")]
        public int Num;
        /// <summary>
        /// Score in hundredths, truncated toward zero by the int cast: Score 2.5 gives 250.
        /// </summary>
        public int score{
            get
            {
                return (int)(Score * 100);
            }
        }

        private float _score;
        /// <summary>
        /// The setter passes each assigned value through Data.Utils.RoundWithDecimalPlaces with one
        /// decimal place, including assignments made in the constructors.
        /// </summary>
        public float Score
        {
            get
            {
                return _score;
            }
            set
            {
                _score = (float)Data.Utils.RoundWithDecimalPlaces(value, 1);
            }
        }
        [JsonProperty(PropertyName = "caseSensitive")]
        public bool CaseSensitive;
        [JsonProperty(PropertyName = "fuzzyMatch")]
        public bool FuzzyMatch;

        [JsonProperty(PropertyName = "answers")]
        public List<string> Answers
        {
            get { return _answers; }
        }

        private List<string> _answers = new List<string>();

        /// <summary>
        /// A blank made without a source scores 1.
        /// </summary>
        public BlankInfo()
        {
            Score = 1;
        }
        
        /// <summary>
        /// A QueBlank score of zero or less falls back to 1, so 0 and -2 both give Score 1.
        /// </summary>
        public BlankInfo(QueBlank blank, int num)
        {
            Num = num;
            if (blank.Score > 0)
            {
                Score = blank.Score;
            }
            else
            {
                Score = 1;
            }
            CaseSensitive = blank.CaseSensitive;
            FuzzyMatch = blank.FuzzyMatch;
            if (blank.Answers.Count > 0)
            {
                Answers.AddRange(blank.Answers);
            }
        }

        /// <summary>
        /// Answers are copied into this object's own list, so later changes to either list do not
        /// affect the other.
        /// </summary>
        public BlankInfo(BlankInfo item)
        {
            Num = item.Num;
            Score = item.Score;
            CaseSensitive = item.CaseSensitive;
            FuzzyMatch = item.FuzzyMatch;
            if (item.Answers.Count > 0)
            {
                Answers.AddRange(item.Answers);
            }
        }

    }
}
