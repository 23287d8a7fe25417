/*
 * Tests for plain model classes that need neither network nor saved statics:
 * ProductVersion.ElderThan, the JSON double converters, RainProblem scoring through the smallest
 * possible subclass, BlankInfo serialization and the labelled score ranges of QuizResultsRetBase.
 * Expected texts that are built from resource formats use the same resource and argument types, so
 * a change to the resource text does not break them.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rain.Data;
using Rain.Data.Lesson;
using Rain.PaperGenerateTool;
using Rain.Problem;
using Xunit;

namespace RainData.Tests
{
    /// <summary>Version compare, the JSON double converters, problem and blank scoring, quiz ranges.</summary>
    public class ModelTests
    {
        [Theory]
        [InlineData("1.10", "1.9", true)]          // parts compare as numbers
        [InlineData("1.2.1", "1.2", true)]         // the shorter version is padded with 0
        [InlineData("1.2", "1.2.0", false)]        // equal is not newer
        [InlineData("1.2.3-beta", "1.2.3", false)] // only leading digits and dots count
        [InlineData("99999999999", "1", false)]    // an unparsable part is never newer
        [InlineData(null, "1.0", false)]           // no pushed version never prompts
        public void ElderThanIsTrueOnlyForANewerPushedVersion(string pushed, string current, bool expected)
        {
            // Each row sets only the pushed Version and asks whether it is newer than the current
            // one.
            Assert.Equal(expected, new ProductVersion { Version = pushed }.ElderThan(current));
        }

        /// <summary>
        /// Each field uses a different converter; the defaults show the trimming: 1.5 stays, 100
        /// gets no decimals, 3.14159 rounds to 3.14 and 2 drops its trailing zeros.
        /// </summary>
        private class Doubles
        {
            [JsonConverter(typeof(JsonCustomDoubleConvert))] public double Default = 1.5;
            [JsonConverter(typeof(JsonCustomDoubleWith0DigitsConvert))] public double Zero = 100;
            [JsonConverter(typeof(JsonCustomDoubleWith2DigitsConvert))] public double Two = 3.14159;
            [JsonConverter(typeof(JsonCustomDoubleWith5DigitsConvert))] public double Five = 2;
        }

        [Fact]
        public void DoubleConvertersWriteTrimmedStrings()
        {
            // All four values are written as JSON strings, not numbers.
            Assert.Equal("{\"Default\":\"1.5\",\"Zero\":\"100\",\"Two\":\"3.14\",\"Five\":\"2\"}", JsonConvert.SerializeObject(new Doubles()));
        }

        [Fact]
        public void DoubleConvertersReadBackTheirStringsAndNumbers()
        {
            // Reading accepts both strings ("2.25") and bare numbers (7); Five is absent and keeps
            // its default.
            Doubles read = JsonConvert.DeserializeObject<Doubles>("{\"Default\":\"2.25\",\"Zero\":7,\"Two\":\"3.14\"}");
            Assert.Equal(2.25, read.Default);
            Assert.Equal(7, read.Zero);
            Assert.Equal(3.14, read.Two);
        }

        /// <summary>The smallest concrete problem: scoring lives in RainProblem itself.</summary>
        private class Problem : RainProblem
        {
            /// <summary>
            /// The constructor's score is the one ResetScore returns to.
            /// </summary>
            public Problem(float score) : base(score) { }
            public override bool? HasCountableAnswers => null;
            public override bool ShowSubmit => false;
            public override int ProblemType => 0;
            public override string Type => "";
            public override string TypeText => "";
            public override string Body => "";
            public override object ProblemSlide => null;
            public override object Pres => null;
            public override void BuildProblem(bool strict, ref List<string> warningMsg) { }
            public override void InitRainProblemData() { }
            public override void NewProblemSlide() { }
            public override void SetTypeMarker() { }
            public override void AddTipShape(string tip) { }
            public override void SetTip(string tip) { }
            public override void ResetTipShape() { }
            public override void DeleteTipShape() { }
            public override void SetRemarkRich() { }
            public override bool ContainRemarkShape(string shapeId) => false;
            public override ShapeBase GetRemarkShape(string shapeId) => null;
            public override void AddRemark() { }
            public override void ScrolltoRemark() { }
            public override void ScrollBack() { }
            public override void HideRemarks() { }
        }

        [Fact]
        public void ProblemScoreKeepsOneDecimalAndResets()
        {
            // Setting 2.46 rounds to one decimal, 2.5, which is stored as the integer score in
            // hundredths, 250, and written under "score" in the JSON.
            var problem = new Problem(2f) { Score = 2.46f };
            Assert.Equal(2.5f, problem.Score);
            Assert.Equal(250, problem.score);
            Assert.Equal(string.Format(RainData.Properties.Resources.String_RAINPROBLEM_TIPSHAPE_GENERAL_TEXTFORMAT, 2.5f), problem.TipShapeText);
            Assert.Equal(250, (int)JObject.Parse(JsonConvert.SerializeObject(problem))["score"]);
            // ResetScore goes back to the constructor's 2, stored as 200.
            problem.ResetScore();
            Assert.Equal(200, problem.score);
        }

        [Theory]
        [InlineData(0f, 100)]   // no score on the blank: one point
        [InlineData(2.46f, 250)]
        public void BlankScoreFromThePaper(float paperScore, int sent)
        {
            // The BlankInfo is copied once more before serializing, so the copy must keep score,
            // num, case sensitivity and answers; 2.46 is rounded to 2.5 and sent as 250.
            var blank = new BlankInfo(new QueBlank { Score = paperScore, CaseSensitive = true, Answers = { "a", "b" } }, 3);
            JObject json = JObject.Parse(JsonConvert.SerializeObject(new BlankInfo(blank)));

            Assert.Equal(sent, (int)json["score"]);
            Assert.Equal(3, (int)json["num"]);
            Assert.True((bool)json["caseSensitive"]);
            Assert.Equal(new[] { "a", "b" }, json["answers"].ToObject<string[]>());
        }

        [Fact]
        public void QuizRangesAreLabelledInOrder()
        {
            // Range labels use a resource format filled with the bounds as decimals, so the test
            // formats 0m and 59.5m the same way.
            var quiz = JsonConvert.DeserializeObject<QuizResultsRetBase>("{\"Data\":[{\"from\":0,\"to\":59.5,\"count\":3},{\"from\":60,\"to\":100,\"count\":7}]}");
            string format = RainData.Properties.Resources.String_RESULTS_QUIZ_SCORERANGE;

            // Indices follow the order of the Data entries, starting from 0.
            Assert.Equal(new[] { 0, 1 }, quiz.IndexList);
            Assert.Equal(new[] { new KeyValuePair<string, int>(string.Format(format, 0m, 59.5m), 3), new KeyValuePair<string, int>(string.Format(format, 60m, 100m), 7) }, quiz.ValueList);
            QuizShowData last = quiz.QuizShowList[1];
            // Each show entry pairs the label with its count and index; the second range is index
            // 1.
            Assert.Equal(new object[] { string.Format(format, 60m, 100m), 7, 1 }, new object[] { last.Name, last.Num, last.Index });
        }
    }
}
