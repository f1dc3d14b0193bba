// Stand-in for UnityEngine's Texture, Texture2D, RenderTexture and MovieTexture (the engine is not here): Texture2D keeps real pixels
// (set, read, encoded to PNG); a RenderTexture is only its size, since nothing is drawn into it; a MovieTexture only knows it plays.
using System;
using System.IO;
using System.IO.Compression;
using System.Collections.Generic;

namespace UnityEngine {
	public enum TextureFormat {
		Alpha8 = 1,
		RGB24 = 3,
		RGBA32 = 4,
		ARGB32 = 5
	}

	public enum FilterMode {
		Point = 0,
		Bilinear = 1,
		Trilinear = 2
	}

	public enum TextureWrapMode {
		Repeat = 0,
		Clamp = 1
	}

	public class Texture : Object {
		public FilterMode filterMode = FilterMode.Bilinear;
		public TextureWrapMode wrapMode = TextureWrapMode.Repeat;

		public virtual int width {
			get { return 0; }
		}

		public virtual int height {
			get { return 0; }
		}
	}

	public class Texture2D : Texture {
		int widthValue;
		int heightValue;
		TextureFormat formatValue;
		// Row by row from the bottom left, as Unity orders a texture's pixels. A new texture is clear (transparent black).
		Color32[] pixels;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) {
		}

		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height, format, mipmap, false) {
		}

		public Texture2D(int width, int height, TextureFormat format, bool mipmap, bool linear) {
			if (width < 0 || height < 0) throw new ArgumentException("Texture dimensions must not be negative");
			widthValue = width;
			heightValue = height;
			formatValue = format;
			pixels = new Color32[width * height];
		}

		public override int width {
			get { return widthValue; }
		}

		public override int height {
			get { return heightValue; }
		}

		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight) {
			CheckBlock(x, y, blockWidth, blockHeight);
			var block = new Color[blockWidth * blockHeight];
			for (int row = 0; row < blockHeight; row++) {
				int source = (y + row) * widthValue + x;
				for (int column = 0; column < blockWidth; column++) block[row * blockWidth + column] = pixels[source + column];
			}
			return block;
		}

		public Color32[] GetPixels32() {
			return (Color32[])pixels.Clone();
		}

		public void SetPixels(Color[] colors) {
			CheckLength(colors.Length);
			for (int i = 0; i < pixels.Length; i++) pixels[i] = Store(colors[i]);
		}

		public void SetPixels32(Color32[] colors) {
			SetPixels32(colors, 0);
		}

		// Only level 0 is kept (there are no mipmaps to fill).
		public void SetPixels32(Color32[] colors, int miplevel) {
			if (miplevel != 0) return;
			CheckLength(colors.Length);
			for (int i = 0; i < pixels.Length; i++) pixels[i] = Store(colors[i]);
		}

		// Copies a block of the active RenderTexture to (destX, destY). Nothing is drawn into render textures, so the block is clear.
		public void ReadPixels(Rect source, int destX, int destY) {
			int w = (int)source.width, h = (int)source.height;
			for (int row = 0; row < h; row++) {
				for (int column = 0; column < w; column++) {
					int x = destX + column, y = destY + row;
					if (x >= 0 && y >= 0 && x < widthValue && y < heightValue) pixels[y * widthValue + x] = new Color32(0, 0, 0, 0);
				}
			}
		}

		// Sends the pixels to the graphics card in Unity; here they are already where they are read from.
		public void Apply() {
		}

		public void Apply(bool updateMipmaps) {
		}

		// An 8-bit RGBA PNG of the pixels.
		public byte[] EncodeToPNG() {
			var png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			var header = new MemoryStream();
			WriteInt(header, widthValue);
			WriteInt(header, heightValue);
			header.Write(new byte[] { 8, 6, 0, 0, 0 }, 0, 5);
			WriteChunk(png, "IHDR", header.ToArray());
			var raw = new MemoryStream();
			for (int row = heightValue - 1; row >= 0; row--) {
				raw.WriteByte(0);
				for (int column = 0; column < widthValue; column++) {
					Color32 c = pixels[row * widthValue + column];
					raw.WriteByte(c.r);
					raw.WriteByte(c.g);
					raw.WriteByte(c.b);
					raw.WriteByte(c.a);
				}
			}
			WriteChunk(png, "IDAT", Zlib(raw.ToArray()));
			WriteChunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		Color32 Store(Color32 c) {
			if (formatValue == TextureFormat.Alpha8) return new Color32(255, 255, 255, c.a);
			if (formatValue == TextureFormat.RGB24) return new Color32(c.r, c.g, c.b, 255);
			return c;
		}

		void CheckBlock(int x, int y, int w, int h) {
			if (x < 0 || y < 0 || w < 0 || h < 0 || x + w > widthValue || y + h > heightValue) {
				throw new UnityException("Texture rectangle is out of bounds (" + x + "," + y + "," + w + "," + h + ") of " + widthValue + "x" + heightValue);
			}
		}

		void CheckLength(int length) {
			if (length < pixels.Length) throw new ArgumentException("Array size must be at least width*height");
		}

		static void WriteInt(Stream s, int value) {
			s.WriteByte((byte)(value >> 24));
			s.WriteByte((byte)(value >> 16));
			s.WriteByte((byte)(value >> 8));
			s.WriteByte((byte)value);
		}

		static void WriteChunk(Stream png, string type, byte[] data) {
			WriteInt(png, data.Length);
			byte[] typeBytes = System.Text.Encoding.ASCII.GetBytes(type);
			png.Write(typeBytes, 0, 4);
			png.Write(data, 0, data.Length);
			uint crc = Crc32.Update(Crc32.Update(0xFFFFFFFFu, typeBytes), data) ^ 0xFFFFFFFFu;
			WriteInt(png, (int)crc);
		}

		// A zlib stream: header, raw deflate, Adler-32 of the data.
		static byte[] Zlib(byte[] data) {
			var output = new MemoryStream();
			output.WriteByte(0x78);
			output.WriteByte(0x9C);
			using (var deflate = new DeflateStream(output, CompressionMode.Compress, true)) {
				deflate.Write(data, 0, data.Length);
			}
			uint a = 1, b = 0;
			foreach (byte d in data) {
				a = (a + d) % 65521;
				b = (b + a) % 65521;
			}
			WriteInt(output, (int)((b << 16) | a));
			return output.ToArray();
		}
	}

	public class RenderTexture : Texture {
		static List<RenderTexture> temporaryPool = new List<RenderTexture>();

		int widthValue;
		int heightValue;
		int depthValue;

		// The render texture that ReadPixels reads from (null: the screen).
		public static RenderTexture active;

		public RenderTexture(int width, int height, int depth) {
			widthValue = width;
			heightValue = height;
			depthValue = depth;
		}

		public override int width {
			get { return widthValue; }
		}

		public override int height {
			get { return heightValue; }
		}

		// Bits of the depth buffer.
		public int depth {
			get { return depthValue; }
		}

		public static RenderTexture GetTemporary(int width, int height) {
			return GetTemporary(width, height, 0);
		}

		// A released one of this size when there is one, else a new one.
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer) {
			RenderTexture found = temporaryPool.Find(t => t.widthValue == width && t.heightValue == height && t.depthValue == depthBuffer && !t.isDestroyed);
			if (found != null) {
				temporaryPool.Remove(found);
				return found;
			}
			return new RenderTexture(width, height, depthBuffer);
		}

		public static void ReleaseTemporary(RenderTexture temp) {
			if (temp != null && !temporaryPool.Contains(temp)) temporaryPool.Add(temp);
		}
	}

	public class MovieTexture : Texture {
		[NonSerialized] bool playing;

		public bool isPlaying {
			get { return playing; }
		}

		public void Play() {
			playing = true;
		}

		public void Stop() {
			playing = false;
		}
	}

	static class Crc32 {
		static readonly uint[] table = MakeTable();

		static uint[] MakeTable() {
			var t = new uint[256];
			for (uint n = 0; n < 256; n++) {
				uint c = n;
				for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
				t[n] = c;
			}
			return t;
		}

		public static uint Update(uint crc, byte[] data) {
			foreach (byte b in data) crc = table[(crc ^ b) & 0xFF] ^ (crc >> 8);
			return crc;
		}
	}
}
