// Part of the stand-in for the Unity engine: rendering and audio data (no output), and Resources.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum TextAlignment { Left, Center, Right }
    public enum LineAlignment { View, TransformZ }
    public enum LineTextureMode { Stretch, Tile }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
    }

    public class Texture2D : Texture
    {
        private readonly Color32[] pixels;
        private static Texture2D white;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            pixels = new Color32[width * height];
        }

        public static Texture2D whiteTexture
        {
            get
            {
                if (white == null)
                {
                    white = new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = "UnityWhite" };
                    for (int i = 0; i < white.pixels.Length; i++) white.pixels[i] = new Color32(255, 255, 255, 255);
                }
                return white;
            }
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && x < width && y >= 0 && y < height) pixels[y * width + x] = color;
        }

        public void SetPixels32(Color32[] colors) => Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length));

        /// <summary>
        /// Both Apply overloads are empty in this stub, so pixels stay in the managed array.
        /// Unity's Apply uploads them to the GPU, and makeNoLongerReadable frees the CPU copy.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        // In pixels from the rect's bottom-left corner, as the engine reports it.
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            return new Sprite
            {
                texture = texture,
                rect = rect,
                pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                pixelsPerUnit = pixelsPerUnit
            };
        }

        // Local bounds: the rect in world units, its centre offset from the pivot.
        public Bounds bounds
        {
            get
            {
                var size = new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f);
                var center = new Vector3(
                    (rect.width * 0.5f - pivot.x) / pixelsPerUnit,
                    (rect.height * 0.5f - pivot.y) / pixelsPerUnit,
                    0f);
                return new Bounds(center, size);
            }
        }
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        internal Shader(string name) { this.name = name; }

        /// <summary>
        /// This stub always returns null. Unity returns the named shader when it is included in the
        /// build.
        /// </summary>
        public static Shader Find(string name) => null;

        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out int id))
            {
                id = ids.Count + 1;
                ids[name] = id;
            }
            return id;
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<int, Color> colors = new Dictionary<int, Color>();

        /// <summary>
        /// The shader argument is ignored in this stub. A Unity material keeps it and exposes it as
        /// material.shader.
        /// </summary>
        public Material(Shader shader) { }

        public void SetColor(int nameID, Color value) => colors[nameID] = value;
    }

    public class MaterialPropertyBlock
    {
        internal readonly Dictionary<int, float> floats = new Dictionary<int, float>();

        public void SetFloat(int nameID, float value) => floats[nameID] = value;
    }

    public class Renderer : Component
    {
        private readonly Dictionary<int, float> blockFloats = new Dictionary<int, float>();

        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public Material sharedMaterial { get; set; }
        /// <summary>
        /// In this stub the getter returns the shared material itself. Unity's material getter
        /// makes a per-renderer copy on first use, so a SetColor through it here changes every
        /// renderer that shares the material.
        /// </summary>
        public Material material { get => sharedMaterial; set => sharedMaterial = value; }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            blockFloats.Clear();
            if (properties != null)
                foreach (var pair in properties.floats) blockFloats[pair.Key] = pair.Value;
        }

        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            dest.floats.Clear();
            foreach (var pair in blockFloats) dest.floats[pair.Key] = pair.Value;
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }
    }

    public class MeshRenderer : Renderer { }

    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    public class Gradient
    {
        public GradientColorKey[] colorKeys { get; private set; } = new GradientColorKey[0];
        public GradientAlphaKey[] alphaKeys { get; private set; } = new GradientAlphaKey[0];

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }
    }

    public class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
        public float minVertexDistance { get; set; } = 0.1f;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public int numCapVertices { get; set; }
        public int numCornerVertices { get; set; }
        public LineAlignment alignment { get; set; } = LineAlignment.View;
        public LineTextureMode textureMode { get; set; } = LineTextureMode.Stretch;
        public Gradient colorGradient { get; set; } = new Gradient();
    }

    public class Font : Object
    {
        public Font(string name) { this.name = name; }
    }

    public class TextMesh : Component
    {
        public string text { get; set; } = "";
        public TextAnchor anchor { get; set; } = TextAnchor.UpperLeft;
        public TextAlignment alignment { get; set; } = TextAlignment.Left;
        public float characterSize { get; set; } = 1f;
        public int fontSize { get; set; }
        public Color color { get; set; } = Color.white;
        public Font font { get; set; }

        // A text mesh is drawn by a MeshRenderer on the same object, which the engine adds with it.
        private void Awake()
        {
            if (GetComponent<MeshRenderer>() == null) gameObject.AddComponent<MeshRenderer>();
        }
    }

    public class Camera : Behaviour
    {
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;

        public static Camera main
        {
            get
            {
                foreach (Camera camera in FindObjectsByType<Camera>(FindObjectsSortMode.None))
                    if (camera.enabled && camera.CompareTag("MainCamera")) return camera;
                return null;
            }
        }
    }

    public class AudioClip : Object
    {
        internal AudioClip(string name, int samples) { this.name = name; this.samples = samples; }

        public int samples { get; private set; }
    }

    public class AudioSource : Behaviour
    {
        private float volumeValue = 1f;
        private bool playing;

        public AudioClip clip { get; set; }
        public float volume { get => volumeValue; set => volumeValue = Mathf.Clamp01(value); }
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public float dopplerLevel { get; set; } = 1f;
        public int priority { get; set; } = 128;
        public int timeSamples { get; set; }
        /// <summary>
        /// In this stub isPlaying stays true after Play until Stop or OnDisable, and timeSamples
        /// never advances. In Unity isPlaying turns false when a non-looping clip ends.
        /// </summary>
        public bool isPlaying => playing;

        // Data only: nothing is heard. Play needs a clip, as the engine's does.
        public void Play() { if (clip != null) playing = true; }

        public void Stop()
        {
            playing = false;
            timeSamples = 0;
        }

        /// <summary>
        /// Empty in this stub, so nothing plays and isPlaying is unchanged. Unity plays the clip
        /// once on top of whatever is already playing.
        /// </summary>
        public void PlayOneShot(AudioClip clip) { }

        private void OnDisable() => Stop();
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
    }

    public static class Resources
    {
        private static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();
        private static readonly Dictionary<string, Font> builtinFonts = new Dictionary<string, Font>();

        private static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        public static T Load<T>(string path) where T : Object
        {
            foreach (string file in FilesNamed(path))
            {
                T asset = LoadFile(file) as T;
                if (asset != null) return asset;
            }
            return null;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            var found = new List<T>();
            string folder = Path.Combine(Root, path ?? "");
            IEnumerable<string> files = Directory.Exists(folder)
                ? Directory.GetFiles(folder, "*", SearchOption.AllDirectories)
                : FilesNamed(path);
            var sorted = new List<string>(files);
            sorted.Sort(StringComparer.Ordinal);
            foreach (string file in sorted)
            {
                if (LoadFile(file) is T asset) found.Add(asset);
            }
            return found.ToArray();
        }

        public static T GetBuiltinResource<T>(string path) where T : Object
        {
            if (!builtinFonts.TryGetValue(path, out Font font))
            {
                font = new Font(path);
                builtinFonts[path] = font;
            }
            return font as T;
        }

        private static List<string> FilesNamed(string path)
        {
            var files = new List<string>();
            if (string.IsNullOrEmpty(path)) return files;
            string full = Path.Combine(Root, path);
            string folder = Path.GetDirectoryName(full);
            string baseName = Path.GetFileName(full);
            if (baseName.Length == 0 || !Directory.Exists(folder)) return files;
            foreach (string file in Directory.GetFiles(folder, baseName + ".*"))
                if (Path.GetFileNameWithoutExtension(file) == baseName) files.Add(file);
            files.Sort(StringComparer.Ordinal);
            return files;
        }

        // One asset per file, kept while it is not destroyed; null for a file of no known kind.
        private static Object LoadFile(string file)
        {
            if (loaded.TryGetValue(file, out Object cached) && cached != null) return cached;
            string name = Path.GetFileNameWithoutExtension(file);
            Object asset;
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                // A .png always loads as a Sprite in this stub, so Load<Texture2D> on an image
                // yields null. Unity's Resources.Load<Texture2D> returns the imported texture.
                case ".png": asset = ReadPng(file, name); break;
                case ".wav": asset = ReadWav(file, name); break;
                case ".shader": asset = new Shader(name); break;
                default: asset = null; break;
            }
            if (asset != null) loaded[file] = asset;
            return asset;
        }

        // Size from the IHDR chunk (big-endian width and height at bytes 16 and 20); blank pixels.
        private static Sprite ReadPng(string file, string name)
        {
            byte[] data = File.ReadAllBytes(file);
            if (data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G'
                || data[12] != 'I' || data[13] != 'H' || data[14] != 'D' || data[15] != 'R')
                return null;
            int width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            int height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            var texture = new Texture2D(width, height, TextureFormat.RGBA32, false) { name = name };
            Sprite sprite = Sprite.Create(texture, new Rect(0f, 0f, width, height), new Vector2(0.5f, 0.5f), 100f);
            sprite.name = name;
            return sprite;
        }

        // samples = data chunk bytes / (channels * bytes per sample), from the RIFF chunks.
        private static AudioClip ReadWav(string file, string name)
        {
            byte[] data = File.ReadAllBytes(file);
            if (data.Length < 12 || System.Text.Encoding.ASCII.GetString(data, 0, 4) != "RIFF"
                || System.Text.Encoding.ASCII.GetString(data, 8, 4) != "WAVE")
                return null;
            int channels = 0, bitsPerSample = 0, dataBytes = -1;
            int pos = 12;
            while (pos + 8 <= data.Length)
            {
                string id = System.Text.Encoding.ASCII.GetString(data, pos, 4);
                int size = BitConverter.ToInt32(data, pos + 4);
                if (size < 0) break;
                if (id == "fmt " && pos + 24 <= data.Length)
                {
                    channels = BitConverter.ToUInt16(data, pos + 10);
                    bitsPerSample = BitConverter.ToUInt16(data, pos + 22);
                }
                else if (id == "data")
                {
                    dataBytes = Math.Min(size, data.Length - pos - 8);
                }
                pos += 8 + size + (size & 1);
            }
            int frameBytes = channels * ((bitsPerSample + 7) / 8);
            if (frameBytes <= 0 || dataBytes < 0) return null;
            return new AudioClip(name, dataBytes / frameBytes);
        }
    }
}

namespace UnityEngine.Rendering.Universal
{
    public class Light2D : MonoBehaviour
    {
        public enum LightType { Parametric, Freeform, Sprite, Point, Global }

        public LightType lightType { get; set; } = LightType.Point;
        public int blendStyleIndex { get; set; }
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float pointLightInnerRadius { get; set; }
        public float pointLightOuterRadius { get; set; } = 1f;
        public float pointLightInnerAngle { get; set; } = 360f;
        public float pointLightOuterAngle { get; set; } = 360f;
    }
}
