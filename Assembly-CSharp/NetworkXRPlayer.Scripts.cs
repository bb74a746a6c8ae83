using System.Linq;
using Photon.Pun;
using UnityEngine;

public partial class NetworkXRPlayer
{
    /// <summary>
    /// Collects the player's own scripts (all but this one and the Photon view, inactive children
    /// included) and gives them the scene references that PlayerSpawn set after Instantiate.
    /// </summary>
    public void RefreshAllScripts()
    {
        behaviours = GetComponentsInChildren<MonoBehaviour>(true)
            .Where(behaviour => behaviour != this && !(behaviour is PhotonView))
            .ToList();

        foreach (MonoBehaviour behaviour in behaviours)
        {
            if (behaviour is RotateXR rotateXR) rotateXR.table = table;
            if (behaviour is ManipXR manipXR) manipXR.map = defaultMap;
            if (behaviour is Reset reset) reset.map = defaultMap;
            if (behaviour is CompassAlignment compass) compass.SwitchMapReference(defaultMap);
        }
    }
}
