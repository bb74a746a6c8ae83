using UnityEngine;

public class CompassAlignment : MonoBehaviour
{
    [Tooltip("The map the compass will align to.")]
    [SerializeField] private Transform map;
    
    /// <summary>
    /// Copies the map's world rotation as this object's world rotation.
    /// </summary>
    private void Update()
    {
        transform.eulerAngles = map.eulerAngles;
    }

    public void SwitchMapReference(Transform newMap)
    {
        map = newMap;
    }
}
