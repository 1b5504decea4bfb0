// Stand-in for the Android Play Games plug-in's analytics tracker (AndroidGoogleAnalytics), written
// for this port: nothing leaves the machine; every call is recorded in Log.
using System.Collections.Generic;

public class AndroidGoogleAnalytics : SA.Common.Pattern.Singleton<AndroidGoogleAnalytics>
{
    /// <summary>Every call in order, e.g. "start", "tracker UA-1", "view TITLE", "event GET/hexa/1/1".</summary>
    public static readonly List<string> Log = new List<string>();

    public void StartTracking()
    {
        Log.Add("start");
    }

    public void SetTrackerID(string trackerId)
    {
        Log.Add("tracker " + trackerId);
    }

    public void SendView(string screenName) { Log.Add("view " + screenName); }

    public void SendEvent(string category, string action, string label, long value)
    {
        Log.Add("event " + category + "/" + action + "/" + label + "/" + value);
    }
}
