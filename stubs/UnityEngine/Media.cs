// Stands for Unity's audio, particles, rendering, textures, WWW, GUILayout and Playables. Here nothing
// is heard or drawn: an AudioSource "plays" for its clip's length (a blank clip's is a second); a Texture2D keeps its size and PNG
// bytes (EncodeToPNG writes a real blank PNG when it has none); WWW does a real GET (http/https with
// HttpClient, file:// from disk) and is done when the answer is in (a frame that asks gives it up to a
// frame of real time); a PlayableDirector advances its time each frame and stops at its asset's duration.
using System;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        /// <summary>A blank clip lasts a second.</summary>
        public float length { get; internal set; } = 1;
    }

    public static class AudioListener
    {
        public static float volume { get; set; } = 1;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float pitch { get; set; } = 1;
        public float volume { get; set; } = 1;
        public float time { get; set; }
        public bool isPlaying { get; private set; }

        public void Play()
        {
            time = 0;
            isPlaying = clip != null;
        }

        public void Pause() => isPlaying = false;
        public void Stop() => isPlaying = false;
        public void PlayOneShot(AudioClip clip) { }

        void Update()
        {
            if (!isPlaying) return;
            time += Time.deltaTime * Math.Abs(pitch);
            if (time < clip.length) return;
            if (loop) time = clip.length > 0 ? time % clip.length : 0;
            else isPlaying = false;
        }
    }

    public class ParticleSystem : Component
    {
        public void Play() { }
    }

    public abstract class Renderer : Component
    {
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, name = texture.name };
    }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        byte[] png;

        Texture2D() { }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>A texture from image bytes: PNG keeps its size and bytes; other data gives Unity's 8x8 placeholder.</summary>
        internal static Texture2D FromBytes(byte[] data)
        {
            bool isPng = data.Length > 24 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G';
            if (!isPng) return new Texture2D(8, 8);
            return new Texture2D(BigEndian(data, 16), BigEndian(data, 20)) { png = data };
        }

        static int BigEndian(byte[] b, int i) => b[i] << 24 | b[i + 1] << 16 | b[i + 2] << 8 | b[i + 3];

        public byte[] EncodeToPNG()
        {
            if (png != null) return png;
            var raw = new MemoryStream();
            using (var z = new ZLibStream(raw, CompressionLevel.Optimal, true))
            {
                var row = new byte[1 + width * 4];
                for (int y = 0; y < height; y++) z.Write(row, 0, row.Length);
            }
            var ihdr = new byte[13];
            Put(ihdr, 0, width);
            Put(ihdr, 4, height);
            ihdr[8] = 8;
            ihdr[9] = 6;
            var file = new MemoryStream();
            file.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            Chunk(file, "IHDR", ihdr);
            Chunk(file, "IDAT", raw.ToArray());
            Chunk(file, "IEND", new byte[0]);
            return file.ToArray();
        }

        static void Put(byte[] b, int i, int v)
        {
            b[i] = (byte)(v >> 24);
            b[i + 1] = (byte)(v >> 16);
            b[i + 2] = (byte)(v >> 8);
            b[i + 3] = (byte)v;
        }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var head = new byte[8];
            Put(head, 0, data.Length);
            for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
            s.Write(head, 0, 8);
            s.Write(data, 0, data.Length);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < 8 + data.Length; i++)
            {
                crc ^= i < 8 ? head[i] : data[i - 8];
                for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320 & (uint)-(int)(crc & 1));
            }
            var tail = new byte[4];
            Put(tail, 0, (int)~crc);
            s.Write(tail, 0, 4);
        }
    }

    /// <summary>A GET of the url, started at once; isDone turns true when the answer (or the error) is in.</summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient client = new HttpClient();
        readonly Task<byte[]> download;

        public WWW(string url)
        {
            var uri = new Uri(url);
            download = uri.IsFile ? File.ReadAllBytesAsync(uri.LocalPath) : client.GetByteArrayAsync(uri);
        }

        /// <summary>Asked while the answer is not in, it waits for it up to a frame of real time (FrameLoop.Step), as a frame on a device takes that long.</summary>
        public bool isDone => download.IsCompleted || ((IAsyncResult)download).AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(FrameLoop.Step));
        public override bool keepWaiting => !isDone;
        public string error => download.IsFaulted ? download.Exception.InnerException.Message : null;
        public byte[] bytes => download.IsCompletedSuccessfully ? download.Result : new byte[0];
        public Texture2D texture => Texture2D.FromBytes(bytes);
        public void Dispose() { }
    }

    public static class GUILayout
    {
        public static void Space(float pixels) { }
    }
}

namespace UnityEngine.Playables
{
    public enum PlayState { Paused, Playing }

    public class PlayableAsset : ScriptableObject
    {
        public virtual double duration => 0;
    }

    /// <summary>Plays its asset on the frame loop: time advances by Time.deltaTime; at the end it stops.</summary>
    public class PlayableDirector : Behaviour
    {
        public PlayableAsset playableAsset { get; set; } = ScriptableObject.CreateInstance<PlayableAsset>();
        public double duration => playableAsset == null ? 0 : playableAsset.duration;
        public double time { get; set; }
        public PlayState state { get; private set; }

        public void Play() => state = PlayState.Playing;

        public void Stop()
        {
            state = PlayState.Paused;
            time = 0;
        }

        void Update()
        {
            if (state != PlayState.Playing) return;
            if (time >= duration) Stop();
            else time += Time.deltaTime;
        }
    }
}
