/*
 * Asks a remote config endpoint whether the current request counts as inside the EEA or unknown,
 * and passes the answer to a callback as (flag, error text). The entry point starts a coroutine on
 * the caller, which sends a GET, waits for it, and parses the JSON reply. Request errors and
 * exceptions while reading the reply report false with a message.
 */
using System;
using UnityEngine;
using System.Collections;
using UnityEngine.Networking;

[Serializable]
public class GDPRResponse
{
    /// <summary>
    /// JsonUtility fills this only from a JSON key with exactly this name; a missing key leaves it
    /// false.
    /// </summary>
    public Boolean is_request_in_eea_or_unknown;
}

public static class GDPRValidation
{
    public static string baseUrl =
        "https://adservice.google.com/getconfig/pubvendors";

    private static string platform = "android";

    private static IEnumerator AdMobGDPRRequest(string publisherId, Action<Boolean, string> _callback)
    {
        var adMobFullUrl = baseUrl + "?es=2&plat=" + platform + "&v=1.0.5&pubs=" + publisherId;

        using UnityWebRequest uwr = UnityWebRequest.Get(adMobFullUrl);

        // Timeout is in seconds; expiry is reported through the error branch below.
        uwr.timeout = 30;

        yield return uwr.SendWebRequest();

        try
        {
            if (uwr.isNetworkError || uwr.isHttpError)
            {
                Debug.Log("GDPR Error While Sending: " + uwr.error);
                _callback(false, uwr.error);
            }

            else
            {
                Debug.Log("GDPR Received: " + uwr.downloadHandler.text);

                GDPRResponse response = JsonUtility.FromJson<GDPRResponse>(uwr.downloadHandler.text);

                // An empty error string signals success.
                _callback(response.is_request_in_eea_or_unknown, string.Empty);
            }
        }
        catch (Exception ex)
        {
            _callback(false, ex.Message);
        }
    }

    /// <summary>
    /// The coroutine belongs to the caller, so the callback never fires if that object is destroyed
    /// or deactivated before the reply arrives.
    /// </summary>
    public static void GDPRStatusCheck(this MonoBehaviour caller, string publisherId, Action<Boolean, string> callback)
    {
        caller.StartCoroutine(AdMobGDPRRequest(publisherId, callback));
    }
}
