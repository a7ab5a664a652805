// Stand-in for Unity 4's assets and simple components: Resources (views from the view index, text files,
// else blank placeholders), TextAsset, Texture/Texture2D (pixels in memory, real PNG bytes), AudioClip,
// AudioSource, ParticleSystem, Animation, Collider/BoxCollider and an orthographic Camera. Nothing is drawn
// or played; the state the scripts read back is kept.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using UnityEngine.StandIn;

namespace UnityEngine {
	public static class Resources {
		internal static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
		public static Object Load(string path) { return Load(path, typeof(Object)); }
		// Nothing is held apart from the loaded objects, so there is nothing to free.
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { done = true }; }
		// The same path gives the same object; a component type gives that component of the loaded GameObject.
		public static Object Load(string path, Type systemTypeInstance) {
			Object o;
			bool comp = typeof(Component).IsAssignableFrom(systemTypeInstance);
			if (!cache.TryGetValue(path, out o) || o == null || !(systemTypeInstance.IsInstanceOfType(o) || comp && o is GameObject))
				cache[path] = o = ViewIndex.LoadAsset(path, systemTypeInstance);
			return comp ? ((GameObject)o).GetComponent(systemTypeInstance) : o;
		}
	}

	public class TextAsset : Object {
		readonly byte[] data;
		internal TextAsset(string file) { data = File.ReadAllBytes(file); name = Path.GetFileNameWithoutExtension(file); }
		public byte[] bytes { get { return data; } }
		public string text { get { return new StreamReader(new MemoryStream(data), Encoding.UTF8).ReadToEnd(); } }
	}

	public class Texture : Object {
		internal int w, h;
		public int width { get { return w; } }
		public int height { get { return h; } }
		public FilterMode filterMode;
	}

	public class Texture2D : Texture {
		Color[] px;
		Texture2D() : this(0, 0) { }
		public Texture2D(int width, int height) { Resize(width, height); }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) { }
		void Resize(int width, int height) { w = Math.Max(0, width); h = Math.Max(0, height); px = new Color[w * h]; }
		Color GetPixel(int x, int y) { return x >= 0 && y >= 0 && x < w && y < h ? px[y * w + x] : new Color(); }
		public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < w && y < h) px[y * w + x] = color; }
		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight) {
			var r = new Color[blockWidth * blockHeight];
			for (int j = 0; j < blockHeight; j++) for (int i = 0; i < blockWidth; i++) r[j * blockWidth + i] = GetPixel(x + i, y + j);
			return r;
		}
		public void SetPixels(Color[] colors) { Array.Copy(colors, px, Math.Min(colors.Length, px.Length)); }
		public void Apply() { }

		// A PNG of the pixels: 8-bit RGBA, one zlib stream (deflate with its header and Adler-32).
		public byte[] EncodeToPNG() {
			int W = Math.Max(w, 1), H = Math.Max(h, 1);
			var raw = new MemoryStream();
			for (int y = H - 1; y >= 0; y--) {
				raw.WriteByte(0);
				for (int x = 0; x < W; x++) { Color32 c = GetPixel(x, y); raw.Write(new[] { c.r, c.g, c.b, c.a }, 0, 4); }
			}
			byte[] data = raw.ToArray();
			var z = new MemoryStream();
			z.WriteByte(0x78);
			z.WriteByte(0x9C);
			using (var d = new DeflateStream(z, CompressionMode.Compress, true)) d.Write(data, 0, data.Length);
			uint a = 1, b = 0;
			foreach (byte x in data) { a = (a + x) % 65521; b = (b + a) % 65521; }
			Be(z, b << 16 | a);
			var hdr = new MemoryStream();
			Be(hdr, (uint)W);
			Be(hdr, (uint)H);
			hdr.Write(new byte[] { 8, 6, 0, 0, 0 }, 0, 5);
			var png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			Chunk(png, "IHDR", hdr.ToArray());
			Chunk(png, "IDAT", z.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}
		static void Be(Stream s, uint v) { s.Write(new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v }, 0, 4); }
		static void Chunk(Stream s, string type, byte[] d) {
			Be(s, (uint)d.Length);
			var td = new MemoryStream();
			td.Write(Encoding.ASCII.GetBytes(type), 0, 4);
			td.Write(d, 0, d.Length);
			uint c = 0xFFFFFFFF;
			foreach (byte x in td.ToArray()) { c ^= x; for (int k = 0; k < 8; k++) c = (c >> 1) ^ (0xEDB88320u & (0u - (c & 1u))); }
			td.WriteTo(s);
			Be(s, ~c);
		}

		// Reads the size of a PNG; the pixels stay blank. Other data is refused.
		public bool LoadImage(byte[] data) {
			if (data == null || data.Length < 24 || data[0] != 137 || data[1] != 80) return false;
			Func<int, int> be = i => data[i] << 24 | data[i + 1] << 16 | data[i + 2] << 8 | data[i + 3];
			Resize(be(16), be(20));
			return true;
		}
	}

	public sealed class AudioClip : Object {
		internal float len;
		internal AudioClip() { }
		public float length { get { return len; } }
	}

	public class AudioSource : Behaviour {
		public AudioClip clip;
		public float volume = 1f;
		public bool loop;
		double end = -1;
		public bool isPlaying { get { return Frames.now < end; } }
		public void Play() { end = clip == null ? -1 : loop ? double.MaxValue : Frames.now + clip.length; }
		public void PlayOneShot(AudioClip clip, float volumeScale = 1f) { }
	}

	public class ParticleSystem : Component {
		public void Play(bool withChildren = true) { }
		public void Stop() { }
		public void Emit(int count) { }
	}

	// Clips are not held: playing and stopping one changes nothing the scripts read back.
	public class Animation : Behaviour {
		public WrapMode wrapMode;
		public bool Play(string animation) { return true; }
		public void Stop(string name) { }
	}

	public class Collider : Component {
		public bool enabled = true;
	}

	public class BoxCollider : Collider {
		public Vector3 center, size = Vector3.one;
	}

	// Orthographic, looking along +z: the screen spans orthographicSize world units up and down from the camera.
	public class Camera : Behaviour {
		public float orthographicSize = 1f, nearClipPlane = 0.3f;
		public static Camera main {
			get {
				Camera any = null;
				foreach (Camera c in Frames.FindAll(typeof(Camera))) {
					if (!c.enabled) continue;
					if (c.tag == "MainCamera") return c;
					if (any == null) any = c;
				}
				return any ?? new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
			}
		}
		public float aspect { get { return (float)Screen.width / Screen.height; } }
		public Vector3 WorldToScreenPoint(Vector3 p) {
			Vector3 c = transform.position;
			return new Vector3(((p.x - c.x) / (orthographicSize * aspect) + 1f) * Screen.width / 2f, ((p.y - c.y) / orthographicSize + 1f) * Screen.height / 2f, p.z - c.z);
		}
		public Vector3 ScreenToWorldPoint(Vector3 s) {
			Vector3 c = transform.position;
			return new Vector3(c.x + (s.x * 2f / Screen.width - 1f) * orthographicSize * aspect, c.y + (s.y * 2f / Screen.height - 1f) * orthographicSize, c.z + s.z);
		}
		public Vector3 ScreenToViewportPoint(Vector3 s) { return new Vector3(s.x / Screen.width, s.y / Screen.height, s.z); }
		public Vector3 ViewportToWorldPoint(Vector3 v) { return ScreenToWorldPoint(new Vector3(v.x * Screen.width, v.y * Screen.height, v.z)); }
		public Ray ScreenPointToRay(Vector3 s) { return new Ray(ScreenToWorldPoint(new Vector3(s.x, s.y, nearClipPlane)), Vector3.forward); }
	}
}
