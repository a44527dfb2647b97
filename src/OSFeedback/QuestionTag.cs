/*
 * Defines data-contract types for a feedback questionnaire: a Question carries an ID, a
 * QuestionType, text and an array of Tag answers, and ScoreQuestion adds an optional numeric
 * rating. Each Tag records its ID, whether it was selected and a free-text comment; the DataMember
 * attributes mark which properties the data contract serializer reads and writes.
 */
using System;
using System.Runtime.Serialization;

namespace OSFeedback
{
    [DataContract]
    public class Question
    {
        [DataMember]
        public UInt64 QuestionId
        {
            get;
            set;
        }
        [DataMember]
        public QuestionType TypeId
        {
            get;
            set;
        }
        [DataMember]
        public String Text
        {
            get;
            set;
        }
        [DataMember]
        public Tag[] Tags
        {
            get;
            set;
        }
    }

    [DataContract]
    //分数型调查表
    public class ScoreQuestion : Question
    {
        /// <summary>
        /// Nullable, so an unanswered score stays null rather than reading as zero.
        /// </summary>
        [DataMember]
        public Nullable<int> Rating
        {
            get;
            set;
        }
    }

    [DataContract]
    public class Tag
    {
        [DataMember]
        public UInt64 TagId
        {
            get;
            set;
        }
        [DataMember]
        public Boolean Selected
        {
            get;
            set;
        }
        [DataMember]
        public String Comment
        {
            get;
            set;
        }

        public Tag(UInt64 tagID, Boolean selected, String comment)
        {
            TagId = tagID;
            Selected = selected;
            Comment = comment;
        }

        public Tag()
        {

        }
    }
}
