// Stand-in for UnityEngine.Networking's web requests, for file:// addresses only: the request
// reads the file, and DownloadHandlerAudioClip decodes a 16-bit PCM WAV into an AudioClip.
using System;
using System.IO;

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : YieldInstruction { }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError }

        internal readonly string uri;
        internal byte[] data;
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }

        internal UnityWebRequest(string uri) { this.uri = uri; }

        /// <summary>
        /// Unlike Unity, which sends the request asynchronously and sets result later, this stub
        /// reads the local file at once, so result is already Success or ConnectionError on return.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            try
            {
                data = File.ReadAllBytes(new Uri(uri).LocalPath);
                result = Result.Success;
            }
            catch (Exception e)
            {
                error = e.Message;
                result = Result.ConnectionError;
            }
            return new UnityWebRequestAsyncOperation();
        }

        public void Dispose() { }
    }

    public static class UnityWebRequestMultimedia
    {
        /// <summary>
        /// audioType is ignored in this stub, while Unity uses it to choose the decoder.
        /// </summary>
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) => new UnityWebRequest(uri);
    }

    public static class DownloadHandlerAudioClip
    {
        public static AudioClip GetContent(UnityWebRequest www)
        {
            using BinaryReader reader = new BinaryReader(new MemoryStream(www.data));
            reader.ReadBytes(12);
            int channels = 1, frequency = 44100;
            while (reader.BaseStream.Position + 8 <= reader.BaseStream.Length)
            {
                string chunk = new string(reader.ReadChars(4));
                int size = reader.ReadInt32();
                if (chunk == "fmt ")
                {
                    reader.ReadInt16();
                    channels = reader.ReadInt16();
                    frequency = reader.ReadInt32();
                    reader.ReadBytes(size - 8);
                }
                else if (chunk == "data")
                {
                    float[] samples = new float[size / 2];
                    for (int i = 0; i < samples.Length; i++) samples[i] = reader.ReadInt16() / 32768f;
                    AudioClip clip = AudioClip.Create("", samples.Length / channels, channels, frequency, false);
                    clip.SetData(samples, 0);
                    return clip;
                }
                else
                {
                    reader.ReadBytes(size);
                }
            }
            return null;
        }
    }
}
