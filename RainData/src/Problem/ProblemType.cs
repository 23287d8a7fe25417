/*
 * Names seven problem kinds, numbered 0 to 6 in declaration order; reordering changes each number.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Rain.Problem
{
    public enum ProblemType
    {
        InfoSlide,
        MultipleChoice,
        MultipleChoiceMA,
        Polling,
        FillBlank,
        ShortAnswer,
        Judgement,
    }
}
