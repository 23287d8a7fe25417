namespace Rain.PaperGenerateTool
{
    /// <summary>
    /// Each member has an explicit number, so reordering members does not change their integer
    /// values.
    /// </summary>
    public enum QUESTION_TYPE
    {
        SINGLE_CHOICE=0,
        MULTI_CHOICE=1,
        GAP_FILLING=2,
        SUBJECTIVE_TOPIC=3,
        JUDGEMENT=4,
        INFORMATION=5,
        TYPE_INFORMATION=6,
        PAPER_TITLE=7,
        POLLING=8,
        POLLING_MULTI=9
    }
}
