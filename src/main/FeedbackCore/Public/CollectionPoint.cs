/*
 * Names the sources a feedback entry can come from; zero means Unknown.
 */
namespace OSFeedback
{

    public enum EntrySource
    {
        Unknown = 0,
        Repair = 1,
        Diags = 2,
        Backup = 3,
        FactoryRecovery = 4,
        CloudRecovery = 5
    } ;
}
