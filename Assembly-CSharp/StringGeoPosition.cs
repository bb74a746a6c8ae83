using System;

/// <summary>
/// Describe a GPS compatible position, holding fractioned latitude and longitude coordinates (all as strings)
/// </summary>
[Serializable]
public struct StringGeoPosition
{
    /// <summary>
    /// Kept as text so it can be edited in the Inspector; GeoPosition parses it.
    /// </summary>
    public string latitude;
    public string longitude;
}
