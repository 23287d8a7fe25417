/*
 * Plain value structs for displaying results: a blank's answer with its counts, a decimal from–to
 * range with its count, and a named, numbered entry.
 */
using System;

namespace Rain.Lesson
{
    public struct BlankResultData
    {
        public string answer;
        public int count;
        public int answered_count;
    }
}

namespace Rain.Data.Lesson
{
    public struct QuizRusultData
    {
        public decimal from;
        public decimal to;
        public int count;
    }

    public struct QuizShowData
    {
        public string Name;
        public int Num;
        public int Index;
    }
}
