using System;

public static class URL
{
    /// <summary>
    /// An absolute http or https URL.
    /// </summary>
    public static bool IsUrlValid(string url)
    {
        Uri uri;
        return Uri.TryCreate(url, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
    }
}
