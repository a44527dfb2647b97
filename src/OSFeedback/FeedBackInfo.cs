/*
 * Holds one feedback submission's scores, comment and publish flag; CmtType starts at the
 * no-comment tag ID.
 */
namespace OSFeedback
{
    //存放反馈信息，当报错时使用
    public class FeedBackInfo
    {
        public int Satisfy;
        public int Likely;
        public ulong CmtType = FeedbackQuestionnaireSetting.COMMENT_TYPE_NOT_LEAVE_TAG_ID;
        public bool IsPublished;
        public string Comment;
    }
}
