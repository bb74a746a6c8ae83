/*
 * Publishes this object's world position to the global _MaskPosition shader vector every frame, in
 * edit mode too.
 */
using UnityEngine;

[ExecuteAlways]
public class Mask : MonoBehaviour
{
    private static readonly int MaskPosition = Shader.PropertyToID("_MaskPosition");
    
    void Update()
    {
        Shader.SetGlobalVector(MaskPosition, transform.position);
    }
}
