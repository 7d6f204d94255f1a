using System;
using UnityEngine;

public static class Extensions
{
    public static Sprite ToSprite(this Texture2D texture)
    {
        return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
    }

    /// <summary>
    /// A UTC time as the device's local time, daylight saving applied.
    /// </summary>
    public static DateTime UtcToDaylightSavings(this DateTime utc)
    {
        return DateTime.SpecifyKind(utc, DateTimeKind.Utc).ToLocalTime();
    }
}
