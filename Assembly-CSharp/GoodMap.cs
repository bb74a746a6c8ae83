/*
 * Keeps the node passed to SetType as a Good and returns it as its node.
 */
using UnityEngine;
using UnityEngine.UI;
using RIOModel;

public class GoodMap : MapEntity
{
    public Good good;
    public override UnityNode GetNode()
    {
        return good;
    }
    protected override void OnSetType<T>(T val)
    {
        good = val as Good;
    }
}
