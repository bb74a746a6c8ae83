/*
 * Keeps the node passed to SetType as a Sensor and returns it as its node.
 */
using UnityEngine;
using UnityEngine.UI;
using RIOModel;

public class SensorMap : MapEntity
{
    RIOModel.Sensor sensor;
    public override UnityNode GetNode()
    {
        return sensor;
    }
    protected override void OnSetType<T>(T val) {
        sensor = val as Sensor;
    }
}
