using UnityEngine;
using UnityEngine.UI;
using RIOModel;

/// <summary>
/// Map marker holding a Potential node.
/// </summary>
public class PotentialMap : MapEntity
{
    public Potential potential;
    public override UnityNode GetNode()
    {
        return potential;
    }

    protected override void OnSetType<T>(T val) {
        // If val is not a Potential, potential becomes null.
        potential = val as Potential;
    }
}
