namespace DSTATS
{
    /// <summary>
    /// one id a question of the questionnaire, in the order of QuestionName
    /// </summary>
    public enum ConsumerIDs
    {
        SATISFACTION,
        LIKELIHOOD,
        COMMENT_TYPE,
        COMMENT,
        EMAIL,
        AGREEMENT,
        END
    }

    /// <summary>
    /// the boxes of the satisfaction score, each valued its score
    /// </summary>
    public enum SatisfactionBoxId
    {
        SATISFACTION_0 = 0,
        SATISFACTION_1 = 1,
        SATISFACTION_2 = 2,
        SATISFACTION_3 = 3,
        SATISFACTION_4 = 4,
        SATISFACTION_5 = 5,
        SATISFACTION_6 = 6,
        SATISFACTION_7 = 7,
        SATISFACTION_8 = 8,
        SATISFACTION_9 = 9,
        SATISFACTION_10 = 10
    }

    /// <summary>
    /// the boxes of the likelihood score, each valued its score
    /// </summary>
    public enum LikelihoodBoxId
    {
        LIKELIHOOD_0 = 0,
        LIKELIHOOD_1 = 1,
        LIKELIHOOD_2 = 2,
        LIKELIHOOD_3 = 3,
        LIKELIHOOD_4 = 4,
        LIKELIHOOD_5 = 5,
        LIKELIHOOD_6 = 6,
        LIKELIHOOD_7 = 7,
        LIKELIHOOD_8 = 8,
        LIKELIHOOD_9 = 9,
        LIKELIHOOD_10 = 10
    }
}
