/*
 * Keeps the node passed to SetType as an Actuality and returns it as its node.
 */
using UnityEngine;
using UnityEngine.UI;
using RIOModel;

public class ActualityMap : MapEntity
{
    public Actuality actuality;
    public override UnityNode GetNode()
    {
        return actuality;
    }

    protected override void OnSetType<T>(T val)
    {
        actuality = val as Actuality;
    }
}
