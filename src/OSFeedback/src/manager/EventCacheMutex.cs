using utilities;
namespace OSFeedback
{
    /// <summary>
    /// mutex for all the fields inside EventCache
    /// </summary>
    public class EventCacheMutex:Singleton<EventCacheMutex>
    {
    }
}
