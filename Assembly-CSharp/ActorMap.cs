/*
 * Keeps the node passed to SetType as an Actor and returns it as its node.
 */
using UnityEngine;
using UnityEngine.UI;
using RIOModel;

public class ActorMap : MapEntity
{

    public Actor actor;

    public override UnityNode GetNode()
    {
        return actor;
    }

    protected override void OnSetType<T>(T val) {
        actor = val as Actor;
    }
}
