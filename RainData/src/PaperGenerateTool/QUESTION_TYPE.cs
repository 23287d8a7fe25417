/*
 * Names ten item kinds, numbered 0 to 9 in declaration order.
 */
namespace Rain.PaperGenerateTool
{
	public enum QUESTION_TYPE
	{
		SINGLE_CHOICE,
		MULTI_CHOICE,
		GAP_FILLING,
		SUBJECTIVE_TOPIC,
		JUDGEMENT,
		INFORMATION,
		TYPE_INFORMATION,
		PAPER_TITLE,
		POLLING,
		POLLING_MULTI
	}
}
