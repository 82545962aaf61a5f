// Stand-in for Plugin.SimpleAudioPlayer (not served here): the speaker loads a sound from a stream
// or a file name and prints what it plays.
using System;
using System.IO;

namespace Plugin.SimpleAudioPlayer
{
    public interface ISimpleAudioPlayer
    {
        double Volume { get; set; }

        bool Load(Stream audioStream);

        bool Load(string fileName);

        void Play();
    }

    public static class CrossSimpleAudioPlayer
    {
        public static ISimpleAudioPlayer Current { get; } = new SimpleAudioPlayer();
    }

    class SimpleAudioPlayer : ISimpleAudioPlayer
    {
        string loaded;

        public double Volume { get; set; } = 0.5;

        public bool Load(Stream audioStream)
        {
            if (audioStream == null)
                return false;
            var bytes = new MemoryStream();
            audioStream.CopyTo(bytes);
            loaded = $"a sound of {bytes.Length} bytes";
            return true;
        }

        /// <summary>
        /// The name is checked on the disk here, whereas the plugin looks it up among the app's
        /// bundled assets.
        /// </summary>
        public bool Load(string fileName)
        {
            loaded = fileName;
            return File.Exists(fileName);
        }

        public void Play()
        {
            if (loaded != null)
                Console.WriteLine($"[speaker] plays {loaded} at volume {Volume}");
        }
    }
}
