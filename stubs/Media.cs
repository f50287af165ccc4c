// Stand-in for the Unity engine, not the engine: the screen, textures and the audio device.
// No renderer is rebuilt, so nothing is drawn; nothing is heard, and each Play and Stop is printed.
using System;
using System.Collections.Generic;
using System.IO;
using BigGustave;

namespace UnityEngine
{
    /// <summary>
    /// Keeps the screen size, textures and audio as plain memory state: textures hold RGBA bytes
    /// that PNG encoding, ReadPixels and Blit copy between, and each AudioSource only counts its
    /// clip's time frame by frame.
    /// </summary>
    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    public static class Screen
    {
        public static int width { get; private set; } = 1440;
        public static int height { get; private set; } = 810;
        public static bool fullScreen { get; private set; }

        public static void SetResolution(int width, int height, bool fullscreen) =>
            SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            // The new size takes effect at once here, while Unity applies a resolution change only
            // when the current frame ends.
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreenMode != FullScreenMode.Windowed;
            Debug.Log($"[Screen] {width}x{height} {(fullScreen ? "fullscreen" : "windowed")}");
        }

        internal static void Reset() { width = 1440; height = 810; fullScreen = false; }
    }

    /// <summary>The stand-in's monitor is 1920×1080.</summary>
    public class Display
    {
        public static Display main { get; } = new Display();
        public int systemWidth => 1920;
        public int systemHeight => 1080;
    }

    public static class ScreenCapture
    {
        /// <summary>Nothing is drawn, so the capture is a blank texture the size of the screen.</summary>
        public static Texture2D CaptureScreenshotAsTexture() => new Texture2D(Screen.width, Screen.height);
    }

    public enum TextureFormat { RGBA32 = 4, ARGB32 = 5 }
    public enum RenderTextureFormat { ARGB32 }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        internal byte[] pixels; // RGBA, row by row

        protected void Resize(int w, int h)
        {
            width = w;
            height = h;
            pixels = new byte[w * h * 4];
        }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { Resize(width, height); }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height) { }

        /// <summary>Copies pixels from RenderTexture.active.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            var src = RenderTexture.active;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    int sx = (int)source.x + x, sy = (int)source.y + y, dx = destX + x, dy = destY + y;
                    if (sx >= src.width || sy >= src.height || dx >= width || dy >= height) continue;
                    Array.Copy(src.pixels, (sy * src.width + sx) * 4, pixels, (dy * width + dx) * 4, 4);
                }
        }

        /// <summary>
        /// Unity uploads the changed pixels to the GPU here; this stub keeps pixels only in memory,
        /// so nothing is done.
        /// </summary>
        public void Apply() { }

        public byte[] EncodeToPNG()
        {
            var builder = PngBuilder.Create(width, height, true);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    int i = (y * width + x) * 4;
                    builder.SetPixel(new Pixel(pixels[i], pixels[i + 1], pixels[i + 2], pixels[i + 3], false), x, y);
                }
            using var stream = new MemoryStream();
            builder.Save(stream);
            return stream.ToArray();
        }

        internal void Decode(byte[] data)
        {
            var png = Png.Open(data);
            Resize(png.Width, png.Height);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    var p = png.GetPixel(x, y);
                    int i = (y * width + x) * 4;
                    pixels[i] = p.R; pixels[i + 1] = p.G; pixels[i + 2] = p.B; pixels[i + 3] = p.A;
                }
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        private RenderTexture(int width, int height) { Resize(width, height); }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format) => new RenderTexture(width, height);
        public static void ReleaseTemporary(RenderTexture temp) => temp.destroyed = true;
    }

    public static class Graphics
    {
        /// <summary>Scales the source's pixels into the destination, nearest pixel first.</summary>
        public static void Blit(Texture source, RenderTexture dest)
        {
            // Unity's Blit makes dest the active render target afterwards; this one leaves
            // RenderTexture.active as it was.
            for (int y = 0; y < dest.height; y++)
                for (int x = 0; x < dest.width; x++)
                    Array.Copy(source.pixels, ((y * source.height / dest.height) * source.width + x * source.width / dest.width) * 4,
                        dest.pixels, (y * dest.width + x) * 4, 4);
        }
    }

    public static class ImageConversion
    {
        /// <summary>Decodes a PNG into the texture and resizes it to the image.</summary>
        public static bool LoadImage(Texture2D tex, byte[] data)
        {
            // Only PNG is read here, while Unity's LoadImage also takes JPG data.
            try { tex.Decode(data); return true; }
            catch (Exception) { return false; }
        }
    }

    public class Sprite : Object
    {
        /// <summary>
        /// The arguments are ignored, so the sprite holds no texture or rect, unlike Unity's.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite();
    }

    public class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = (float)lengthSamples / frequency };

        /// <summary>Reads the length from a PCM WAV file's fmt and data chunks.</summary>
        internal static AudioClip FromWav(string name, byte[] wav)
        {
            int channels = 1, rate = 44100, bits = 16, pos = 12;
            while (pos + 8 <= wav.Length)
            {
                string id = System.Text.Encoding.ASCII.GetString(wav, pos, 4);
                int size = BitConverter.ToInt32(wav, pos + 4);
                if (id == "fmt ")
                {
                    channels = BitConverter.ToInt16(wav, pos + 10);
                    rate = BitConverter.ToInt32(wav, pos + 12);
                    bits = BitConverter.ToInt16(wav, pos + 22);
                }
                else if (id == "data") return Create(name, size / (channels * bits / 8), channels, rate, false);
                pos += 8 + size + (size & 1);
            }
            return Create(name, 0, channels, rate, false);
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool loop;
        public bool playOnAwake = true;
        public float time;
        private bool playing;
        private readonly List<float> oneShotsLeft = new List<float>();

        public bool isPlaying => playing || oneShotsLeft.Count > 0;

        private void Awake()
        {
            if (playOnAwake && clip != null) Play();
        }

        public void Play()
        {
            if (clip == null) return;
            time = 0f;
            playing = true;
            Print("Play", clip);
        }

        public void PlayOneShot(AudioClip oneShot)
        {
            if (oneShot == null) return;
            oneShotsLeft.Add(oneShot.length);
            Print("PlayOneShot", oneShot);
        }

        public void Stop()
        {
            if (!isPlaying) return;
            playing = false;
            time = 0f;
            oneShotsLeft.Clear();
            Print("Stop", clip);
        }

        // The clip plays on in real time; a clip that isn't looping stops at its end.
        private void Update()
        {
            for (int i = oneShotsLeft.Count - 1; i >= 0; i--)
                if ((oneShotsLeft[i] -= Time.deltaTime) <= 0f) oneShotsLeft.RemoveAt(i);
            if (!playing || clip == null) return;
            time += Time.deltaTime;
            if (time < clip.length) return;
            if (loop) time -= clip.length;
            else
            {
                playing = false;
                time = 0f;
                Print("End", clip);
            }
        }

        private void Print(string what, AudioClip c) =>
            Console.WriteLine($"[Audio] {what} {name}: {(c == null ? "(none)" : c.name)} (volume {volume:0.00}{(loop ? ", loop" : "")})");
    }
}
