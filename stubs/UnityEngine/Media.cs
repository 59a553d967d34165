// Stand-in for Unity's audio, particles, trails, textures and Resources: plain state, blank placeholders for art and sound.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public class AudioClip : Object
	{
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public bool loop;
		public float pitch = 1f;
		public float time;
		public float volume = 1f;
		bool playing;

		public bool isPlaying
		{
			get { return playing; }
		}

		public void Play()
		{
			// Only sets a flag here, so nothing is heard and time never advances. isPlaying stays
			// true until Pause or Stop, whereas Unity clears it when a clip that doesn't loop
			// ends.
			playing = true;
		}

		public void Pause()
		{
			playing = false;
		}

		public void Stop()
		{
			playing = false;
			time = 0f;
		}
	}

	public class AudioLowPassFilter : Behaviour
	{
		public float cutoffFrequency = 5000f;
	}

	public class ParticleSystem : Component
	{
		public Color startColor = Color.white;
		public float duration = 1f;
		public bool loop;
		float playStarted = -1f;

		// A system that isn't looping stops once it has run its duration.
		public bool isPlaying
		{
			get { return playStarted >= 0f && (loop || Time.time - playStarted < duration); }
		}

		public void Play()
		{
			playStarted = Time.time;
		}

		public void Stop()
		{
			playStarted = -1f;
		}
	}

	public class TrailRenderer : Component
	{
		public float time = 1f;
	}

	public class Texture : Object
	{
		public int width;
		public int height;
	}

	public enum TextureFormat
	{
		RGB24 = 3
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}

		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height)
		{
		}

		// There is no frame buffer: the pixels read stay blank.
		public void ReadPixels(Rect source, int destX, int destY)
		{
		}

		/// <summary>
		/// Does nothing here, whereas Unity uploads the changed pixels to the graphics card.
		/// </summary>
		public void Apply()
		{
		}

		// A blank RGB image as PNG.
		public byte[] EncodeToPNG()
		{
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
			MemoryStream header = new MemoryStream();
			header.Write(BigEndian(width));
			header.Write(BigEndian(height));
			header.Write(new byte[] { 8, 2, 0, 0, 0 });
			Chunk(png, "IHDR", header.ToArray());
			MemoryStream pixels = new MemoryStream();
			using (ZLibStream z = new ZLibStream(pixels, CompressionLevel.Optimal, true))
			{
				z.Write(new byte[height * (1 + width * 3)]);
			}
			Chunk(png, "IDAT", pixels.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		static byte[] BigEndian(int value)
		{
			return new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
		}

		static void Chunk(Stream png, string type, byte[] data)
		{
			byte[] typed = new byte[4 + data.Length];
			for (int i = 0; i < 4; i++)
			{
				typed[i] = (byte)type[i];
			}
			Array.Copy(data, 0, typed, 4, data.Length);
			png.Write(BigEndian(data.Length));
			png.Write(typed);
			uint crc = 0xFFFFFFFF;
			foreach (byte b in typed)
			{
				crc ^= b;
				for (int k = 0; k < 8; k++)
				{
					crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
				}
			}
			png.Write(BigEndian((int)~crc));
		}
	}

	public static class Resources
	{
		// Art and sound are not here: a blank clip of that name.
		public static Object Load(string path)
		{
			// Never null here, whatever the path, whereas Unity returns null when no asset is at
			// that path.
			return new AudioClip { name = path };
		}

		public static void UnloadAsset(Object assetToUnload)
		{
		}

		public static void UnloadUnusedAssets()
		{
		}
	}
}
