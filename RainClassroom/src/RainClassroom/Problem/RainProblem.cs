using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Rain.Problem;

namespace RainClassroom.Problem
{
    /// <summary>
    /// The problem on a slide as the lesson sees it: its server id, its type ("MultipleChoice",
    /// "MultipleChoiceMA", "Polling", "AnonymousPolling", "FillBlank", "ShortAnswer"), whether and
    /// when it was sent, and the managers of its results (RM) and short-answer replies (SQM).
    /// Bullets and Submit are RainData's shapes of the options and the send button.
    /// </summary>
    public class RainProblem
    {
        public int? ProblemID { get; set; }

        public string Type { get; set; }

        public string Answer { get; set; }

        /// <summary>
        /// True for problems whose answers can be counted into a chart.
        /// </summary>
        public bool? HasCountableAnswers { get; set; }

        public bool IsSend { get; set; }

        public DateTime? StartTime { get; set; }

        public DateTime? EndTime { get; set; }

        public List<BulletBase> Bullets { get; set; }

        public SubmitBase Submit { get; set; }

        [JsonIgnore]
        public Rain.ColCResManager RM { get; set; }

        [JsonIgnore]
        public Rain.SubjQuesManager SQM { get; set; }
    }
}
