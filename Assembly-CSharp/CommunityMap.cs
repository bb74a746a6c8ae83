/*
 * Keeps the node passed to SetType as a Community and returns it as its node.
 */
using UnityEngine;
using UnityEngine.UI;
using RIOModel;

public class CommunityMap : MapEntity
{
    RIOModel.Community community;
    public override UnityNode GetNode()
    {
        return community;
    }
    protected override void OnSetType<T>(T val) {
        community = val as Community;
    }
}
