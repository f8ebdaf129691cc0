// Stands in for the Unity engine: UnityEngine.Texture2D. It keeps its size, pixels set on it and the
// bytes it was loaded from; PNG and JPEG headers give the size (the pixels of a loaded image are not
// decoded: they read as clear). Nothing is drawn.
namespace UnityEngine
{
	public class Texture2D : Texture
	{
		byte[] m_Data;

		public Texture2D(int width, int height) { m_Width = width; m_Height = height; }


		public bool LoadImage(byte[] data)
		{
			if (data == null || data.Length == 0) return false;
			m_Data = data;
			int w, h;
			if (ImageSize(data, out w, out h)) { m_Width = w; m_Height = h; m_Pixels = null; return true; }
			return false;
		}

		Color[] m_Pixels;

		Color[] Pixels { get { return m_Pixels ?? (m_Pixels = new Color[m_Width * m_Height]); } }

		public Color[] GetPixels() { return (Color[])Pixels.Clone(); }
		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
		{
			Color[] all = Pixels;
			Color[] block = new Color[blockWidth * blockHeight];
			for (int j = 0; j < blockHeight; j++)
				for (int i = 0; i < blockWidth; i++)
				{
					int sx = x + i, sy = y + j;
					if (sx >= 0 && sx < m_Width && sy >= 0 && sy < m_Height) block[j * blockWidth + i] = all[sy * m_Width + sx];
				}
			return block;
		}
		public void SetPixels(Color[] colors)
		{
			Color[] all = Pixels;
			System.Array.Copy(colors, all, System.Math.Min(colors.Length, all.Length));
		}

		public void Apply() { }

		public byte[] EncodeToPNG() { return m_Data; }

		// Reads the size from a PNG's IHDR or a JPEG's start-of-frame marker.
		internal static bool ImageSize(byte[] d, out int width, out int height)
		{
			width = height = 0;
			if (d.Length >= 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
			{
				width = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
				height = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
				return true;
			}
			if (d.Length >= 4 && d[0] == 0xFF && d[1] == 0xD8)
			{
				int i = 2;
				while (i + 9 < d.Length)
				{
					if (d[i] != 0xFF) { i++; continue; }
					byte marker = d[i + 1];
					int len = (d[i + 2] << 8) | d[i + 3];
					if (marker >= 0xC0 && marker <= 0xC3)
					{
						height = (d[i + 5] << 8) | d[i + 6];
						width = (d[i + 7] << 8) | d[i + 8];
						return true;
					}
					i += 2 + len;
				}
			}
			return false;
		}
	}
}
