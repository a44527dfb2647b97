/*
 * Lists the six survey questions and the kinds of item a survey question can be.
 */
namespace OSFeedback
{
    public enum QuestionName
    {
        Satisfaction,
        Likelihood,
        CommentType,
        Comment,
        EMail,
        Agreement
    }

    public enum QuestionType
    {
        /// <summary>
        /// Numbering starts at 1, so MultiSelect is 2 and SingleSelectWithScore is 10.
        /// </summary>
        SingleSelect = 1,
        MultiSelect,
        SetOfRatings,
        NotUsed,
        OpenEndedText,
        CalculatedFields,
        WVAttributes,
        RequestFormFields,
        Ranking,
        SingleSelectWithScore,
    }
}
