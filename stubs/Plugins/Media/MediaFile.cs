// Part of the media stand-ins (MediaPlayerCtrl, VideoPlayerHelper, Everyplay): opens a video by path, file:// or
// http(s) URL (through the Unity stand-in's WWW, so STUB_HOSTS applies) and reads its length and frame size from the
// MP4/QuickTime header (moov/mvhd, trak/tkhd); Everyplay writes its recordings with the same header.
using System;
using System.IO;
using System.Text;
using UnityEngine;

namespace UnityStub
{
    internal sealed class MediaFile
    {
        private WWW _www;

        public bool Done { get; private set; }
        public string Error { get; private set; }
        /// <summary>Length in seconds.</summary>
        public float Length { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }

        /// <summary>Starts opening the video (a relative path is under StreamingAssets). Poll until Done.</summary>
        public static MediaFile Open(string pathOrUrl)
        {
            var m = new MediaFile();
            pathOrUrl = pathOrUrl ?? "";
            if (pathOrUrl.Length > 0 && !pathOrUrl.Contains("://") && !Path.IsPathRooted(pathOrUrl))
                pathOrUrl = Path.Combine(Application.streamingAssetsPath, pathOrUrl);
            if (pathOrUrl.Contains("://")) m._www = new WWW(pathOrUrl);
            else if (!File.Exists(pathOrUrl)) m.Finish(null, "file not found: " + pathOrUrl);
            else using (FileStream s = File.OpenRead(pathOrUrl)) m.Finish(s, null);
            return m;
        }

        public bool Poll()
        {
            if (!Done && _www != null && _www.isDone)
            {
                if (!string.IsNullOrEmpty(_www.error)) Finish(null, _www.error);
                else using (var s = new MemoryStream(_www.bytes)) Finish(s, null);
                _www.Dispose();
                _www = null;
            }
            return Done;
        }

        private void Finish(Stream s, string error)
        {
            Done = true;
            Error = error;
            if (s == null) return;
            float length = -1;
            int w = 0, h = 0;
            try
            {
                Walk(new BinaryReader(s), 0, s.Length, ref length, ref w, ref h);
            }
            catch (EndOfStreamException)
            {
            }
            if (length < 0) Error = "unsupported media format (no MP4 movie header)";
            Length = Math.Max(0, length);
            Width = w;
            Height = h;
        }

        private static void Walk(BinaryReader r, long start, long end, ref float length, ref int w, ref int h)
        {
            long pos = start;
            while (pos + 8 <= end)
            {
                r.BaseStream.Position = pos;
                long size = U32(r);
                string type = Encoding.ASCII.GetString(r.ReadBytes(4));
                long header = 8;
                if (size == 1) { size = (long)U64(r); header = 16; }
                else if (size == 0) size = end - pos;
                if (size < header || pos + size > end) return;
                if (type == "moov" || type == "trak") Walk(r, pos + header, pos + size, ref length, ref w, ref h);
                else if (type == "mvhd")
                {
                    int version = r.ReadByte();
                    r.ReadBytes(3 + (version == 1 ? 16 : 8));
                    uint scale = U32(r);
                    ulong duration = version == 1 ? U64(r) : U32(r);
                    if (scale > 0) length = (float)((double)duration / scale);
                }
                else if (type == "tkhd" && w == 0)
                {
                    int version = r.ReadByte();
                    r.ReadBytes(3 + (version == 1 ? 32 : 20) + 8 + 8 + 36);
                    w = (int)(U32(r) >> 16);
                    h = (int)(U32(r) >> 16);
                }
                pos += size;
            }
        }

        private static uint U32(BinaryReader r)
        {
            byte[] b = r.ReadBytes(4);
            if (b.Length < 4) throw new EndOfStreamException();
            return (uint)(b[0] << 24 | b[1] << 16 | b[2] << 8 | b[3]);
        }

        private static ulong U64(BinaryReader r) => (ulong)U32(r) << 32 | U32(r);

        /// <summary>Writes an MP4 header (ftyp, moov with mvhd and one video track's tkhd) for a video of this length and size.</summary>
        internal static void WriteHeader(string path, float seconds, int width, int height)
        {
            const uint scale = 1000;
            uint duration = (uint)Math.Round(seconds * scale);
            var ms = new MemoryStream();
            void Be(uint v) { ms.WriteByte((byte)(v >> 24)); ms.WriteByte((byte)(v >> 16)); ms.WriteByte((byte)(v >> 8)); ms.WriteByte((byte)v); }
            void Box(uint size, string type) { Be(size); ms.Write(Encoding.ASCII.GetBytes(type), 0, 4); }
            void Zeros(int n) { ms.Write(new byte[n], 0, n); }
            void Matrix() { Be(0x10000); Zeros(12); Be(0x10000); Zeros(12); Be(0x40000000); }
            Box(20, "ftyp"); ms.Write(Encoding.ASCII.GetBytes("isom"), 0, 4); Be(0x200); ms.Write(Encoding.ASCII.GetBytes("isom"), 0, 4);
            Box(8 + 108 + 100, "moov");
            Box(108, "mvhd"); Be(0); Be(0); Be(0); Be(scale); Be(duration); Be(0x10000); Be(0x01000000); Zeros(8); Matrix(); Zeros(24); Be(2);
            Box(100, "trak");
            Box(92, "tkhd"); Be(3); Be(0); Be(0); Be(1); Be(0); Be(duration); Zeros(8); Be(0); Be(0); Matrix();
            Be((uint)width << 16); Be((uint)height << 16);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, ms.ToArray());
        }
    }
}
