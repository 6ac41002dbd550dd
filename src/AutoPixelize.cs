/*
 * Sets the PixelArtFilter on the same object to a downsample level chosen from screen width.
 * Update rechecks every frame and recomputes only when the width or height differs from the last
 * recorded size.
 */
using UnityEngine;

public class AutoPixelize : MonoBehaviour
{
    private PixelArtFilter _filter;
    private Vector2Int lastScreen;

    private void Awake()
    {
        _filter = GetComponent<PixelArtFilter>();
        SetPixelize();
    }

    private void SetPixelize()
    {
        lastScreen = new Vector2Int(Screen.width, Screen.height);
        // Only the width sets the level: 2560 gives 3, 1600 gives 2, 800 gives 1, and 400 or less
        // gives 0.
        if (lastScreen.x > 1920)
        {
            _filter.downSamples = 3;
        }
        else if (lastScreen.x > 1280)
        {
            _filter.downSamples = 2;
        }
        else if (lastScreen.x > 400)
        {
            _filter.downSamples = 1;
        }
        else
        {
            _filter.downSamples = 0;
        }
    }

    private void Update()
    {
        if (Screen.width != lastScreen.x || Screen.height != lastScreen.y)
        {
            SetPixelize();
        }
    }
}
