/*
 * A floating panel for the tasks at one map position. Localise places it from a geographic
 * position, or shifts it sideways at random when there is none. HasSamePosition lets callers find
 * an existing panel for a position. The panel's width is kept equal to the sum of its columns'
 * widths. Update turns it toward the camera every turnRefreshRate seconds, and a cursor object
 * shared through a static field marks the clicked canvas's map spot.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using RIOModel;

public class UI_TaskCanvas : MonoBehaviour
{
    //Cursor
    public GameObject cursorPrefab;
    public float turnRefreshRate = 0.3f;
    static GameObject cursor;

    public UI_TaskColumn prefabColumn;
    private float baseWidth = 500;
    public List<UI_TaskColumn> columns;

    RectTransform rect;
    Transform mainCamera;
    float nextUpdate;
    Vector3 dir;
    Vector2 mapPosition;


    public GeoPosition geoPosition { get; private set; }

    void Start()
    {
        mainCamera = Camera.main.transform;
        nextUpdate = 0;
    }

    private void Update()
    {
        if (mainCamera != null && nextUpdate < Time.time)
        {
            dir = mainCamera.position - transform.position;
            dir.y = 0;
            // Zeroing y limits the turn to yaw. Forward points away from the camera along that
            // flat direction.
            transform.forward = -dir.normalized;

            nextUpdate = Time.time + turnRefreshRate;
        }
    }

    public void Localise(GeoPosition pos)
    {
        if(rect == null) rect = GetComponent<RectTransform>();
        if (pos == null || pos.IsEmpty())
        {
            geoPosition = null;
            Debug.Log("Task Localisation not found");
            // The integer Random.Range gives an offset from -1000 to 999. A zero mapPosition later
            // tells ShowCursor there is no spot to mark.
            rect.localPosition += new Vector3(Random.Range(-1000, 1000), 0, 0);
            mapPosition = Vector2.zero;
            return;
        }
        Debug.Log("Task position at " + pos.ToString());
        mapPosition = GeolocaliseMap.ActiveInstance.GetLocalPosition(pos);
        // Map x becomes local x and map y becomes local z, at height 2500.
        rect.localPosition = new Vector3(mapPosition.x, 2500, mapPosition.y);
        geoPosition = pos;
    }

    public bool HasSamePosition(GeoPosition pos)
    {
        if (pos == null)
        {
            if (geoPosition == null)
                return true;
        }
        else if(geoPosition != null && pos.x == geoPosition.x && pos.y == geoPosition.y)
            return true;

        return false;
    }

    public UI_TaskColumn CreateColumn()
    {
        // RefreshWidth needs rect, and CreateColumn may run on a canvas that has not been
        // localised.
        if (rect == null) rect = GetComponent<RectTransform>();
        UI_TaskColumn col = Instantiate(prefabColumn, transform);
        columns.Add(col);
        RefreshWidth();
        return col;
    }
    public void RefreshWidth()
    {
        float col_size = 0;
        foreach (UI_TaskColumn column in columns)
        {
            col_size += column.Width;
        }
        // Example: columns 500 and 1000 wide make the canvas 1500 wide, and its height is kept.
        rect.sizeDelta = new Vector2(col_size, rect.sizeDelta.y);
    }

    public void ToggleCursor()
    {
        if (cursor == null)
            ShowCursor(true);
        else ShowCursor(!cursor.activeSelf);
    }
    public void ShowCursor(bool value)
    {
        // Without a known position the cursor is hidden, whatever value was asked for.
        if (mapPosition == Vector2.zero)
        {
            if (cursor != null)
                cursor.SetActive(false);
            return;
        }
        if (cursor == null)
        {
            // The cursor is created once, under the canvas's parent, and reused by every canvas.
            cursor = Instantiate(cursorPrefab, transform.parent);
            cursor.name = "CanvasCursor";
        }
        cursor.transform.localPosition = new Vector3(mapPosition.x, 200, mapPosition.y);
        cursor.SetActive(value);
    }

}
