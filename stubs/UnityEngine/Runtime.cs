/*
 * Stand-in for Unity: time, input, log, application, screen, textures, sprites, sound and camera.
 * Textures hold sizes and filter mode, no pixels but those a Texture2D is given.
 */
using System;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        internal static int frameCount { get; set; }
    }

    public enum KeyCode
    {
        None = 0,
        Delete = 127,
        Escape = 27,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        End = 279
    }

    public static class Input
    {
        internal static KeyCode? key;
        internal static bool mouse;

        public static bool GetKeyDown(KeyCode k) => key == k;

        public static bool GetMouseButtonDown(int button) => button == 0 && mouse;
    }

    public static class Debug
    {
        public static void Log(object message) => Engine.Out.WriteLine(message);

        public static void LogWarning(object message, Object context = null) => Engine.Out.WriteLine($"Warning: {message}");

        public static void LogError(object message, Object context = null) => Engine.Out.WriteLine($"Error: {message}");
    }

    public enum RuntimePlatform
    {
        LinuxPlayer,
        WebGLPlayer
    }

    public static class Application
    {
        public static bool isPlaying => true;

        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;

        public static void Quit() => Engine.quit = true;
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1280;
        public static int height { get; private set; } = 720;

        public static void SetResolution(int w, int h, bool fullscreen)
        {
            // The new size is visible at once here, while Unity applies a resolution change only
            // after the current frame ends.
            width = w;
            height = h;
        }
    }

    public enum TextureFormat
    {
        RGB24
    }

    public enum TextureWrapMode
    {
        Repeat,
        Clamp
    }

    public enum FilterMode
    {
        Point,
        Bilinear
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        private Color[] _pixels;

        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            _pixels = new Color[width * height];
        }

        public void SetPixels(Color[] colors) => _pixels = (Color[])colors.Clone();

        /// <summary>
        /// Coordinates outside the texture index the flat array directly here, throwing or reading
        /// another row, while Unity clamps or repeats them by wrapMode.
        /// </summary>
        public Color GetPixel(int x, int y) => _pixels[y * width + x];

        public void Apply(bool updateMipmaps)
        {
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height)
        {
            this.width = width;
            this.height = height;
            imageWidth = width;
        }

        /// <summary>Width in pixels of the image it holds: a blit from a smaller texture lowers it.</summary>
        public int imageWidth { get; internal set; }

        public static RenderTexture GetTemporary(int width, int height) => new RenderTexture(width, height);

        public static void ReleaseTemporary(RenderTexture temp) => temp.destroyed = true;
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest)
        {
            // Only a width is recorded and no pixels are copied, unlike Unity, which draws source
            // into dest.
            dest.imageWidth = Math.Min(source is RenderTexture r ? r.imageWidth : source.width, dest.width);
        }
    }

    public class Sprite : Object
    {
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite { get; set; }
        public bool flipX { get; set; }
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Component
    {
        public AudioClip clip { get; set; }

        public void Play() => Engine.Out.WriteLine($"(sound {clip?.name})");
    }

    public class Camera : Component
    {
    }
}
