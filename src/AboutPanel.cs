/*
 * Sets up the about panel each time it is enabled. It reads the Instagram profile name from remote
 * settings, shows the link only when a usable name remains, and writes the version label. The link
 * button opens that profile and logs an analytics event.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DeadMosquito.AndroidGoodies;

public class AboutPanel: MonoBehaviour
{
    string instagramLink = "superslimesimulator";

    public void OnEnable()
    {
        // The current value is the default, so a missing remote key keeps the built-in name.
        instagramLink = RemoteSettings.GetString("INSTAGRAM_LINK", instagramLink);

        // A one-character remote value counts as no link and hides the button.
        if (instagramLink.Length == 1)
        {
            instagramLink = string.Empty;
        }

        GameUtils.FindDeepChild(gameObject, "InstagramLink").SetActive(!string.IsNullOrEmpty(instagramLink));

        GameUtils.FindDeepChild(gameObject, "VersionNumber").GetComponent<Text>().text = "Version: 3.80";
    }
    public void OpenInstagram()
    {
        AGApps.OpenInstagramProfile(instagramLink);
        Slimer.AnalyticsEvent("GotoInstagram", new Dictionary<string, object>());
    }
}
