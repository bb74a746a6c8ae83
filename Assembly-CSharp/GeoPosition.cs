using UnityEngine;

/// <summary>
/// Describe a GPS compatible position, holding fractioned latitude and longitude coordinates
/// </summary>
public class GeoPosition
{
    public decimal latitude;
    public decimal longitude;
    /// <summary>
    /// Never set by the constructors here, so it stays 0 unless assigned directly.
    /// </summary>
    public float altitude = 0f;

    /* <summary> Just creates an empty position </summary> */
    public GeoPosition() { }

    /* <summary> Creates a position from a string version </summary> */
    public GeoPosition(StringGeoPosition pos)
    {
        // If parsing fails the field stays 0, so a bad string gives an empty position (see
        // IsEmpty) rather than an error.
        decimal.TryParse(pos.longitude, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out longitude);
        decimal.TryParse(pos.latitude, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out latitude);
    }

    /* <summary> Creates a position from latitude and longitude values </summary> */
    public GeoPosition(decimal pLatitude, decimal pLongitude)
    {
        latitude = pLatitude;
        longitude = pLongitude;
    }

    /* <summary> Returns the longitude, as the x axis of the position </summary> */
    public decimal x
    {
        get => longitude;
    }

    /* <summary> Returns the latitude, as the y axis of the position </summary> */
    public decimal y
    {
        get => latitude;
    }

    /* <summary> Simply check if a position does not hold valid coordinates </summary> */
    public bool IsEmpty()
    {
        // A real point at 0,0 also counts as empty.
        return latitude == 0 && longitude == 0;
    }

    public override string ToString()
    {
        return "Lat:" + latitude.ToString() + " / Long:" + longitude.ToString() + " / Alt:" + altitude.ToString();
    }
}
