// Stand-ins for the telemetry contracts: the base event (SOSDataContract.BusinessData) and its
// attribute and event type (TelemetryWrapper.CoreData).
using System;
using TelemetryWrapper.CoreData;

namespace SOSDataContract.BusinessData
{
    public class SOSBaseEvent
    {
        public string EventName { get; set; }
        public EventTypeEnum EventType { get; set; }

        public virtual void GenerateDummyData()
        {
        }
    }
}

namespace TelemetryWrapper.CoreData
{
    public enum EventTypeEnum
    {
        AuditLog
    }

    /// <summary>
    /// marks a property of an event with its telemetry name
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class TelemetryEventAttribute : Attribute
    {
        public string Name { get; set; }
        public bool IsEventData { get; set; }
    }
}
