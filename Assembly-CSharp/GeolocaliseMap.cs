using UnityEngine;

public class GeolocaliseMap : MonoBehaviour
{
    // Singleton of that class
    public static GeolocaliseMap ActiveInstance;

    #region Datas

    [Header("NorthWest")]
    public Transform gameTrsmNorthEast;
    Vector2 gamePosition1;
    public StringGeoPosition geoStringNorthEast;
    GeoPosition geoNorthEast;

    [Header("SouthEast")]
    public Transform gameTrsmSouthWest;
    Vector2 gamePosition2;
    public StringGeoPosition geoStringSouthWest;
    GeoPosition geoSouthWest;

    [Header("Computed values")]
    float gameWidth;
    float gameHeight;
    decimal geoLatitudeLength;
    decimal geoLongitudeLength;

    #endregion

    public bool IsInitialised { get; private set; } = false;

    #region Properties & Constructors

    #endregion

    #region Tools functions

    /* <summary> Define this map as the one to use </summary> */
    private void OnEnable()
    {
        ActiveInstance = this;
    }

    /* <summary> Remove the call as it is set to desactivated </summary> */
    private void OnDisable()
    {
        // Only clears the singleton if another map has not already replaced it.
        if (ActiveInstance == this) ActiveInstance = null;
    }

    /* <summary> Call it before want to use functions of this class (may turn automatic) </summary> */
    public void Initialise()
    {
        // Swaps ',' for '.' so GeoPosition's culture-invariant parse reads the fraction either way.
        geoStringNorthEast.latitude = geoStringNorthEast.latitude.Replace(',', '.');
        geoStringNorthEast.longitude = geoStringNorthEast.longitude.Replace(',', '.');
        geoStringSouthWest.latitude = geoStringSouthWest.latitude.Replace(',', '.');
        geoStringSouthWest.longitude = geoStringSouthWest.longitude.Replace(',', '.');

        geoNorthEast = new GeoPosition(geoStringNorthEast);
        geoSouthWest = new GeoPosition(geoStringSouthWest);

        // The map's ground plane is X/Z, so local z becomes the Vector2 y.
        gamePosition1 = new Vector2(gameTrsmNorthEast.localPosition.x, gameTrsmNorthEast.localPosition.z);
        gamePosition2 = new Vector2(gameTrsmSouthWest.localPosition.x, gameTrsmSouthWest.localPosition.z);

        // Width, height and lengths are unsigned spans and are not read by the conversions.
        gameWidth = Mathf.Abs(gamePosition1.x - gamePosition2.x);
        gameHeight = Mathf.Abs(gamePosition1.y - gamePosition2.y);

        geoLatitudeLength = System.Math.Abs(geoNorthEast.y - geoSouthWest.y);
        geoLongitudeLength = System.Math.Abs(geoNorthEast.x - geoSouthWest.x);

        IsInitialised = true;
    }

    /* <summary> Check if this geolocation can fit on this map </summary> */
    public bool IsGeoInsideMap(GeoPosition geoPosition)
    {
        if (!IsInitialised) Initialise();
        // Assumes the south-west corner holds the smaller latitude and longitude; if the corners
        // are swapped, every point is reported outside. Edges count as inside.
        return IsBetween(geoPosition.x, geoSouthWest.x, geoNorthEast.x) && IsBetween(geoPosition.y, geoSouthWest.y, geoNorthEast.y);
    }

    /* <summary> En gros, je transforme un point géographique en un point de jeu sur la mapUI </summary> */
    public Vector2 GetLocalPosition(GeoPosition geoPosition)
    {
        if (!IsInitialised) Initialise();
        return new Vector2(ConvertToGamePosX(geoPosition.x), ConvertToGamePosY(geoPosition.y));
    }

    /* <summary> Translate the latitude into the corresponding Y coordinate on the Map </summary> */
    float ConvertToGamePosY(decimal geoLatitude)
    {
        // Fraction of the way from the south-west to the north-east latitude, e.g. corners 10 and
        // 20 with latitude 12.5 give 0.25. Unclamped, so points off the map land outside the
        // corners; equal corner latitudes divide by zero and throw.
        return Mathf.LerpUnclamped(gamePosition2.y, gamePosition1.y, (float)((geoLatitude - geoSouthWest.latitude) / (geoNorthEast.latitude - geoSouthWest.latitude)));
    }

    /* <summary> Translate the longitude into the corresponding X coordinate on the Map </summary> */
    float ConvertToGamePosX(decimal geoLongitude)
    {
        return Mathf.LerpUnclamped(gamePosition2.x, gamePosition1.x, (float)((geoLongitude - geoSouthWest.longitude) / (geoNorthEast.longitude - geoSouthWest.longitude)));
    }

    /* <summary> Check is the value is between the other two (included in) </summary> */
    bool IsBetween(decimal value, decimal min, decimal max)
    {
        return value >= min && value <= max;
    }

    #endregion
}
