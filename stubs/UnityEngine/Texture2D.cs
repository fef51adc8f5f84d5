// Stand-in for UnityEngine.Texture2D: there is no renderer, so ReadPixels reads black and
// EncodeToPNG writes a valid blank PNG of the texture's size.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine {
    public enum TextureFormat {
        Alpha8 = 1,
        ARGB4444 = 2,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
        RGB565 = 7
    }

    public class Texture : Object {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture {
        public TextureFormat format { get; private set; }
        public int mipmapCount { get; private set; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat format, bool mipmap) {
            this.width = width;
            this.height = height;
            this.format = format;
            mipmapCount = mipmap ? 1 + (int)Math.Floor(Math.Log(Math.Max(1, Math.Max(width, height)), 2)) : 1;
        }

        // Nothing is rendered: the pixels stay black.
        public void ReadPixels(Rect source, int destX, int destY) { }
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps) { }
        /// <summary>
        /// Apply does nothing here, whereas Unity uploads the texture's pixel data to the GPU.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        /// <summary>
        /// makeNoLongerReadable is ignored, so EncodeToPNG still works afterwards; in Unity a
        /// texture made unreadable can no longer be encoded.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

        public byte[] EncodeToPNG() {
            bool alpha = format == TextureFormat.RGBA32 || format == TextureFormat.ARGB32 || format == TextureFormat.ARGB4444 || format == TextureFormat.Alpha8;
            int channels = alpha ? 4 : 3;
            var ms = new MemoryStream();
            ms.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
            var ihdr = new byte[13];
            PutInt(ihdr, 0, width);
            PutInt(ihdr, 4, height);
            ihdr[8] = 8;
            ihdr[9] = (byte)(alpha ? 6 : 2);
            WriteChunk(ms, "IHDR", ihdr);
            var raw = new MemoryStream();
            using (var z = new ZLibStream(raw, CompressionLevel.Optimal, true)) {
                var row = new byte[1 + width * channels];
                if (alpha) {
                    for (int x = 0; x < width; x++) row[1 + x * 4 + 3] = 255;
                }
                for (int y = 0; y < height; y++) z.Write(row, 0, row.Length);
            }
            WriteChunk(ms, "IDAT", raw.ToArray());
            WriteChunk(ms, "IEND", new byte[0]);
            return ms.ToArray();
        }

        static void PutInt(byte[] b, int at, int v) {
            b[at] = (byte)(v >> 24);
            b[at + 1] = (byte)(v >> 16);
            b[at + 2] = (byte)(v >> 8);
            b[at + 3] = (byte)v;
        }

        static void WriteChunk(Stream s, string type, byte[] data) {
            var head = new byte[8];
            PutInt(head, 0, data.Length);
            for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
            s.Write(head, 0, 8);
            s.Write(data, 0, data.Length);
            uint crc = Crc(0xFFFFFFFFu, head, 4, 4);
            crc = Crc(crc, data, 0, data.Length) ^ 0xFFFFFFFFu;
            var tail = new byte[4];
            PutInt(tail, 0, (int)crc);
            s.Write(tail, 0, 4);
        }

        static uint[] crcTable;

        static uint Crc(uint crc, byte[] data, int start, int count) {
            if (crcTable == null) {
                crcTable = new uint[256];
                for (uint n = 0; n < 256; n++) {
                    uint c = n;
                    for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    crcTable[n] = c;
                }
            }
            for (int i = start; i < start + count; i++) crc = crcTable[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
            return crc;
        }
    }
}
