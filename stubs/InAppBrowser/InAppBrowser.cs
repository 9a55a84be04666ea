// Stand-in for the In-App Browser plugin (InAppBrowser): records the pages it was asked to open.
using System.Collections.Generic;

public static class InAppBrowser {
    /// <summary>Host-side record: the last URL opened, and every URL in order.</summary>
    public static string LastOpenedURL;
    public static readonly List<string> OpenedURLs = new List<string>();

    public static void OpenURL(string URL) { LastOpenedURL = URL; OpenedURLs.Add(URL); }
}
