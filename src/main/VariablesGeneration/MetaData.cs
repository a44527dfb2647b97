/*
 * Data contract carrying survey identifiers. SurveyId is long like SURVEY_ID, and every field
 * serializes under its own name.
 */
using System.Runtime.Serialization;
namespace OSFeedback{
    [DataContract]
    public class MetaData{
        [DataMember]
        public long SurveyId;
        [DataMember]
        public int LanguageId;
        [DataMember]
        public int TemplateId;
        [DataMember]
        public int VersionId;
        [DataMember]
        public int DivisionId;
        [DataMember]
        public int OrganizationId;
    }
}
