// Stand-in for Unity's AudioClip: a named clip whose length is read from its WAV file's header.
using System.IO;
using System.Text;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        float seconds;

        AudioClip() { }

        public float length => seconds;

        /// <summary>
        /// Only RIFF WAVE files get a length here, computed as data bytes over byte rate; any other
        /// file or read error leaves length at 0.
        /// </summary>
        internal override void LoadResource(string filePath)
        {
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath)) return;
            try
            {
                using var file = File.OpenRead(filePath);
                var reader = new BinaryReader(file);
                if (file.Length < 12 || Tag(reader) != "RIFF") return;
                reader.ReadUInt32();
                if (Tag(reader) != "WAVE") return;
                long byteRate = 0, data = -1;
                while (file.Position + 8 <= file.Length)
                {
                    string id = Tag(reader);
                    long size = reader.ReadUInt32(), next = file.Position + size + (size & 1);
                    if (id == "fmt " && size >= 12) { reader.ReadUInt32(); reader.ReadUInt32(); byteRate = reader.ReadUInt32(); }
                    else if (id == "data") data = System.Math.Min(size, file.Length - file.Position);
                    file.Position = System.Math.Min(next, file.Length);
                }
                if (byteRate > 0 && data >= 0) seconds = (float)(data / (double)byteRate);
            }
            catch (IOException) { }
        }

        static string Tag(BinaryReader reader) => Encoding.ASCII.GetString(reader.ReadBytes(4));
    }
}
