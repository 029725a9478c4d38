using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The components for scenes and prefabs, on the stand-in engine's frame loop.</summary>
public class EngineTests
{
    [Fact]
    public void ImageFadeLowersTheAlphaWithTimeAndThenDestroysItsObject()
    {
        PlayerLoop.Clear();
        GameObject logo = new GameObject("Logo");
        Image image = logo.AddComponent<Image>();
        logo.AddComponent<ImageFade>();
        float start = Time.unscaledTime;
        PlayerLoop.RunFrame();
        float firstAlpha = image.color.a;

        // The loop ends once Find no longer sees the object or after five seconds, so a fade that
        // never destroys it fails the time check instead of hanging.
        while (GameObject.Find("Logo") != null && Time.unscaledTime - start < 5)
        {
            System.Threading.Thread.Sleep(20);
            PlayerLoop.RunFrame();
        }
        Assert.InRange(firstAlpha, 2.5f, 3f);
        Assert.True(image.color.a < 0);
        Assert.Null(GameObject.Find("Logo"));
        Assert.InRange(Time.unscaledTime - start, 2.9f, 4f);
    }

    [Fact]
    public void LightmapInfoGivesItsRendererTheStoredValuesOnAwake()
    {
        PlayerLoop.Clear();
        GameObject rock = new GameObject("Rock");
        Renderer renderer = rock.AddComponent<Renderer>();
        // The rock is already in the scene, so this Awake runs before the fields below are set;
        // only the copy's Awake sees them.
        LightmapInfo info = rock.AddComponent<LightmapInfo>();
        info.lightmapRenderer = renderer;
        info.lightmapIndex = 3;
        info.lightmapScaleOffset = new Vector4(0.5f, 0.25f, 0.1f, 0.2f);

        // The copy's lightmapRenderer still points at this renderer, because components are copied
        // field by field, so the asserts read the original.
        Object.Instantiate(rock);

        Assert.Equal(3, renderer.lightmapIndex);
        Assert.Equal(0.25f, renderer.lightmapScaleOffset.y);
    }
}
