using UnityEngine;

public class PixelArtFilter : MonoBehaviour
{
    public int downSamples = 1;

    // Draws the camera image through a texture 2^downSamples times smaller, point-filtered, so
    // the upscaled image shows large pixels.
    private void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        var small = RenderTexture.GetTemporary(source.width >> downSamples, source.height >> downSamples);
        small.filterMode = FilterMode.Point;
        Graphics.Blit(source, small);
        Graphics.Blit(small, destination);
        RenderTexture.ReleaseTemporary(small);
    }
}
