/*
 * Reapplies a saved lightmap index and scale/offset to a renderer when the object wakes.
 * ExecuteInEditMode makes this happen in the editor as well.
 */
using UnityEngine;
[ExecuteInEditMode]
public class LightmapInfo : MonoBehaviour
{
    public Renderer lightmapRenderer;
    public int lightmapIndex;
    public Vector4 lightmapScaleOffset;
    private void Awake()
    {
        if (lightmapRenderer != null)
        {
            lightmapRenderer.lightmapIndex = lightmapIndex;
            lightmapRenderer.lightmapScaleOffset = lightmapScaleOffset;
        }
    }
}
