using UnityEngine;

public class CompassAlignment : MonoBehaviour
{
    [Tooltip("The map the compass will align to.")]
    [SerializeField] private Transform map;
    
    /// <summary>
    /// Copies the map's local rotation as this object's world rotation, so the two only match while
    /// the map's parent is unrotated.
    /// </summary>
    private void Update()
    {
        transform.eulerAngles = map.localEulerAngles;
    }

    public void SwitchMapReference(Transform newMap)
    {
        map = newMap;
    }
}
