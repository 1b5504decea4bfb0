// Stand-in for the Android Play Games plug-in's sign-in (GooglePlayConnection), written for this
// port: Connect signs in LocalPlayer at once; the host says who that is and may sign out.
public class GooglePlayConnection : SA.Common.Pattern.Singleton<GooglePlayConnection>
{
    /// <summary>The person on this device; set by the host before signing in.</summary>
    public static GooglePlayerTemplate LocalPlayer = new GooglePlayerTemplate("local_player", "Player", null);

    public bool IsConnected { get; private set; }

    public void Connect()
    {
        if (IsConnected) return;
        IsConnected = true;
        SA.Common.Pattern.Singleton<GooglePlayManager>.Instance.SignIn(LocalPlayer);
    }

    /// <summary>Host side: the person signs out.</summary>
    public void Disconnect()
    {
        if (!IsConnected) return;
        IsConnected = false;
        SA.Common.Pattern.Singleton<GooglePlayManager>.Instance.SignIn(null);
    }
}
