// Stand-in for the Unity engine: textures, sprites, audio, renderers, colliders, cameras, physics and resources.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4, PVRTC_RGBA4 = 33 }
    public enum TextAnchor { UpperLeft, MiddleCenter = 4 }
    public enum FontStyle { Normal }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    /// <summary>Decodes PNG and JPEG with StbImageSharp and encodes with StbImageWriteSharp.</summary>
    public class Texture2D : Texture
    {
        byte[] m_rgba;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }
        /// <summary>
        /// The format and mipChain arguments are ignored and the buffer is always four bytes per
        /// pixel, whereas Unity allocates in the requested format.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            m_rgba = new byte[width * height * 4];
        }

        public bool LoadImage(byte[] data)
        {
            try
            {
                var image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
                width = image.Width;
                height = image.Height;
                m_rgba = image.Data;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public byte[] EncodeToJPG(int quality = 75)
        {
            using (var ms = new MemoryStream())
            {
                new ImageWriter().WriteJpg(m_rgba, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms, quality);
                return ms.ToArray();
            }
        }

        public byte[] EncodeToPNG()
        {
            using (var ms = new MemoryStream())
            {
                new ImageWriter().WritePng(m_rgba, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms);
                return ms.ToArray();
            }
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        /// <summary>
        /// The pivot argument is ignored here, while Unity keeps it as the sprite's pivot.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect, name = texture.name };
        }
    }

    public class Font : Object { }
    public class TextAsset : Object { public string text { get; set; } }
    public class ScriptableObject : Object { }
    public class RuntimeAnimatorController : Object { }

    /// <summary>A clip's length comes from its WAV header or its MP3 frames (NLayer).</summary>
    public class AudioClip : Object
    {
        public float length { get; private set; }
        /// <summary>
        /// Always reports success without loading anything, whereas Unity loads the clip's audio
        /// data.
        /// </summary>
        public bool LoadAudioData() { return true; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, length = (float)lengthSamples / frequency };
        }

        public static AudioClip FromBytes(string name, byte[] data)
        {
            return new AudioClip { name = name, length = IsWav(data) ? WavLength(data) : Mp3Length(data) };
        }

        static bool IsWav(byte[] d) { return d.Length > 12 && d[0] == 'R' && d[1] == 'I' && d[2] == 'F' && d[3] == 'F'; }

        static float WavLength(byte[] d)
        {
            int byteRate = 0, pos = 12;
            while (pos + 8 <= d.Length)
            {
                string id = System.Text.Encoding.ASCII.GetString(d, pos, 4);
                int size = BitConverter.ToInt32(d, pos + 4);
                if (id == "fmt ") byteRate = BitConverter.ToInt32(d, pos + 16);
                if (id == "data") return byteRate > 0 ? (float)Math.Min(size, d.Length - pos - 8) / byteRate : 0;
                pos += 8 + size + (size & 1);
            }
            throw new InvalidDataException("WAV file has no data chunk");
        }

        static float Mp3Length(byte[] d)
        {
            using (var mp3 = new NLayer.MpegFile(new MemoryStream(d)))
                return (float)mp3.Duration.TotalSeconds;
        }
    }

    /// <summary>Plays by the game clock: it is playing until the clip's length has passed.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        float m_startedAt = -1, m_pausedAt = -1, m_seek;
        public AudioClip lastOneShot { get; private set; }

        public bool isPlaying { get { return clip != null && m_startedAt >= 0 && m_pausedAt < 0 && Time.time - m_startedAt < clip.length; } }
        /// <summary>Set while not playing, the position the next Play starts from.</summary>
        public float time
        {
            get { return m_startedAt < 0 ? 0 : Math.Min((m_pausedAt >= 0 ? m_pausedAt : Time.time) - m_startedAt, clip != null ? clip.length : 0); }
            set { if (isPlaying) m_startedAt = Time.time - value; else m_seek = value; }
        }
        public void Play() { PlayScheduled(0); }
        /// <summary>As in Unity, dspTime is an absolute time (here the game clock); a past time plays at once.</summary>
        public void PlayScheduled(double dspTime) { m_startedAt = Math.Max(Time.time, (float)dspTime) - m_seek; m_seek = 0; m_pausedAt = -1; }
        public void Stop() { m_startedAt = -1; m_pausedAt = -1; }
        public void Pause() { if (isPlaying) m_pausedAt = Time.time; }
        /// <summary>
        /// Only records the clip and plays nothing, unlike Unity, which plays it.
        /// </summary>
        public void PlayOneShot(AudioClip oneShot) { lastOneShot = oneShot; }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material material = new Material();
    }

    public class Material : Object { public Texture mainTexture; }
    public class MeshRenderer : Renderer { }
    public class SpriteRenderer : Renderer { public Sprite sprite; public Color color = Color.white; }
    public class Mesh : Object { public Vector2[] uv = new Vector2[0]; }
    public class MeshFilter : Component { public Mesh mesh = new Mesh(); }

    public class Collider : Component
    {
        public bool enabled = true;
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        /// <summary>
        /// The box is scaled on each axis but rotation is ignored, so a rotated collider's bounds
        /// differ from Unity's, which enclose the rotated box.
        /// </summary>
        public override Bounds bounds { get { return new Bounds(transform.position + Vector3.Scale(transform.lossyScale, center), Vector3.Scale(transform.lossyScale, size)); } }
    }

    public struct Bounds
    {
        public Vector3 center, size;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }
        public Vector3 min { get { return center - size * 0.5f; } }
        public Vector3 max { get { return center + size * 0.5f; } }

        public bool IntersectRay(Ray ray, out float distance)
        {
            float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
            float[] o = { ray.origin.x, ray.origin.y, ray.origin.z }, dir = { ray.direction.x, ray.direction.y, ray.direction.z };
            float[] lo = { min.x, min.y, min.z }, hi = { max.x, max.y, max.z };
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(dir[i]) < 1e-9) { if (o[i] < lo[i] || o[i] > hi[i]) { distance = 0; return false; } continue; }
                float t1 = (lo[i] - o[i]) / dir[i], t2 = (hi[i] - o[i]) / dir[i];
                tMin = Math.Max(tMin, Math.Min(t1, t2));
                tMax = Math.Min(tMax, Math.Max(t1, t2));
            }
            distance = tMin;
            return tMax >= Math.Max(tMin, 0);
        }
    }

    public struct RaycastHit
    {
        public Collider collider;
        public float distance;
        public Vector3 point;
    }

    /// <summary>An orthographic camera looking along +z: one screen pixel is one world unit, centred on the camera.</summary>
    public class Camera : Behaviour
    {
        /// <summary>
        /// Returns the first active, enabled camera whatever its tag, whereas Unity's main is the
        /// first enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main { get { return FindObjectsOfType<Camera>().FirstOrDefault(); } }

        public Ray ScreenPointToRay(Vector3 pos)
        {
            var p = transform.position;
            return new Ray(new Vector3(p.x + pos.x - Screen.width / 2f, p.y + pos.y - Screen.height / 2f, p.z), Vector3.forward);
        }

        public Vector3 WorldToScreenPoint(Vector3 world)
        {
            var p = transform.position;
            return new Vector3(world.x - p.x + Screen.width / 2f, world.y - p.y + Screen.height / 2f, world.z - p.z);
        }
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default(RaycastHit);
            bool found = false;
            foreach (var col in Object.FindObjectsOfType<Collider>())
            {
                // A ray starting inside a box still hits it here, with a negative distance,
                // whereas Unity ignores colliders a ray starts inside.
                if (!col.enabled || !col.bounds.IntersectRay(ray, out float d) || d > maxDistance) continue;
                if (found && d >= hitInfo.distance) continue;
                hitInfo = new RaycastHit { collider = col, distance = d, point = ray.origin + ray.direction * d };
                found = true;
            }
            return found;
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    /// <summary>Assets under a "Resources" path; the host registers them by path.</summary>
    public static class Resources
    {
        static readonly Dictionary<string, Object> s_assets = new Dictionary<string, Object>();

        public static void Register(string path, Object asset) { s_assets[path] = asset; }

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        public static Object Load(string path, Type type)
        {
            return s_assets.TryGetValue(path, out var asset) && type.IsInstanceOfType(asset) ? asset : null;
        }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object
        {
            // Loads at once and returns a request that is already done, whereas Unity's request
            // completes later.
            return new ResourceRequest { asset = Load<T>(path), isDone = true, progress = 1 };
        }

        /// <summary>
        /// Unloads nothing and only returns a finished operation.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true, progress = 1 }; }
    }
}
