using UnityEngine;

/// <summary>
/// Credentials for the next password grant, and the tokens, kept in PlayerPrefs so that LogOut's
/// DeleteAll clears them.
/// </summary>
public static class OAuthConfig
{
    public static string USER_NAME;
    public static string PASSWORD;

    public static string accessToken
    {
        get { return PlayerPrefs.GetString("access_token"); }
        set { PlayerPrefs.SetString("access_token", value); }
    }

    public static string refreshToken
    {
        get { return PlayerPrefs.GetString("refresh_token"); }
        set { PlayerPrefs.SetString("refresh_token", value); }
    }
}
