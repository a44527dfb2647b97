/*
 * Holds the fixed survey identifiers used to build feedback answers: the survey ID and token, one
 * question ID and QuestionType for each QuestionName, and the tag IDs for each selectable answer.
 * Nothing here is computed, so callers look up the constant for a question or answer by name.
 */
using System.Runtime.Serialization.Json;
using utilities;

namespace OSFeedback
{
    public class FeedbackQuestionnaireSetting
    {
        public readonly static long SURVEY_ID = 123917L;
        public readonly static string TOKEN = "YOUR_SURVEY_TOKEN";
        /// <summary>
        /// Question IDs are ulong although written with the L suffix; the positive long constants
        /// convert implicitly.
        /// </summary>
        public readonly static ulong SATISFACTION_QUESTION_ID = 20167L;
        public readonly static ulong LIKELIHOOD_QUESTION_ID = 20168L;
        public readonly static ulong COMMENT_TYPE_QUESTION_ID = 20169L;
        public readonly static ulong COMMENT_QUESTION_ID = 9745L;
        public readonly static ulong EMAIL_QUESTION_ID = 20176L;
        public readonly static ulong AGREEMENT_QUESTION_ID = 20178L;
        /// <summary>
        /// Each question's type sits beside its ID, and both score questions share
        /// SingleSelectWithScore.
        /// </summary>
        public readonly static QuestionType SATISFACTION_QUESTION_TYPE = QuestionType.SingleSelectWithScore;
        public readonly static QuestionType LIKELIHOOD_QUESTION_TYPE = QuestionType.SingleSelectWithScore;
        public readonly static QuestionType COMMENT_TYPE_QUESTION_TYPE = QuestionType.SingleSelect;
        public readonly static QuestionType COMMENT_QUESTION_TYPE = QuestionType.OpenEndedText;
        public readonly static QuestionType EMAIL_QUESTION_TYPE = QuestionType.RequestFormFields;
        public readonly static QuestionType AGREEMENT_QUESTION_TYPE = QuestionType.MultiSelect;

        /// <summary>
        /// Satisfaction answer tags run consecutively, so a score n maps to 1223910 plus n; for
        /// example, a score of 7 gives 1223917.
        /// </summary>
        public readonly static ulong SATISFACTION_0_TAG_ID = 1223910L;
        public readonly static ulong SATISFACTION_1_TAG_ID = 1223911L;
        public readonly static ulong SATISFACTION_2_TAG_ID = 1223912L;
        public readonly static ulong SATISFACTION_3_TAG_ID = 1223913L;
        public readonly static ulong SATISFACTION_4_TAG_ID = 1223914L;
        public readonly static ulong SATISFACTION_5_TAG_ID = 1223915L;
        public readonly static ulong SATISFACTION_6_TAG_ID = 1223916L;
        public readonly static ulong SATISFACTION_7_TAG_ID = 1223917L;
        public readonly static ulong SATISFACTION_8_TAG_ID = 1223918L;
        public readonly static ulong SATISFACTION_9_TAG_ID = 1223919L;
        public readonly static ulong SATISFACTION_10_TAG_ID = 1223920L;
        /// <summary>
        /// Score values are boxed ints stored as object, so comparing two of them with == tests
        /// references, while Equals compares the numbers.
        /// </summary>
        public readonly static object SATISFACTION_0_TAG_VALUE = 0;
        public readonly static object SATISFACTION_1_TAG_VALUE = 1;
        public readonly static object SATISFACTION_2_TAG_VALUE = 2;
        public readonly static object SATISFACTION_3_TAG_VALUE = 3;
        public readonly static object SATISFACTION_4_TAG_VALUE = 4;
        public readonly static object SATISFACTION_5_TAG_VALUE = 5;
        public readonly static object SATISFACTION_6_TAG_VALUE = 6;
        public readonly static object SATISFACTION_7_TAG_VALUE = 7;
        public readonly static object SATISFACTION_8_TAG_VALUE = 8;
        public readonly static object SATISFACTION_9_TAG_VALUE = 9;
        public readonly static object SATISFACTION_10_TAG_VALUE = 10;

        /// <summary>
        /// Unlike satisfaction, likelihood tag IDs are not in score order: score 2 is 1223944,
        /// below score 0 at 1223948. No offset formula works, so each score must be looked up by
        /// name, and likelihood has no value constants.
        /// </summary>
        public readonly static ulong LIKELIHOOD_0_TAG_ID = 1223948L;
        public readonly static ulong LIKELIHOOD_1_TAG_ID = 1223949L;
        public readonly static ulong LIKELIHOOD_2_TAG_ID = 1223944L;
        public readonly static ulong LIKELIHOOD_3_TAG_ID = 1223950L;
        public readonly static ulong LIKELIHOOD_4_TAG_ID = 1223945L;
        public readonly static ulong LIKELIHOOD_5_TAG_ID = 1223951L;
        public readonly static ulong LIKELIHOOD_6_TAG_ID = 1223946L;
        public readonly static ulong LIKELIHOOD_7_TAG_ID = 1223952L;
        public readonly static ulong LIKELIHOOD_8_TAG_ID = 1223947L;
        public readonly static ulong LIKELIHOOD_9_TAG_ID = 1223953L;
        public readonly static ulong LIKELIHOOD_10_TAG_ID = 1223954L;

        /// <summary>
        /// Five answer tags for the single-select comment type question.
        /// </summary>
        public readonly static ulong COMMENT_TYPE_POSITIVE_TAG_ID = 152896L;
        public readonly static ulong COMMENT_TYPE_NEGATIVE_TAG_ID = 152897L;
        public readonly static ulong COMMENT_TYPE_SUGGESTION_TAG_ID = 91781L;
        public readonly static ulong COMMENT_TYPE_DEFECT_TAG_ID = 152898L;
        public readonly static ulong COMMENT_TYPE_NOT_LEAVE_TAG_ID = 152899L;

        /// <summary>
        /// The e-mail question has a single tag.
        /// </summary>
        public readonly static ulong EMAIL_TAG_ID = 152901L;

        /// <summary>
        /// Agreement has only yes and no tags, even though its question type is MultiSelect.
        /// </summary>
        public readonly static ulong AGREEMENT_YES_TAG_ID = 152929L;
        public readonly static ulong AGREEMENT_NO_TAG_ID = 152942L;
    }
}
