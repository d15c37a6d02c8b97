// Stand-in for the analytics service's wrapper: timed events are written to the log.
using UnityEngine;

public static class BudgeTelemetryWrapper
{
    public static void
    EndTimedEvent(string eventName)
    {
        Debug.Log("Telemetry: EndTimedEvent(" + eventName + ")");
    }
}
