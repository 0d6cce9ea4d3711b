// Stand-in for the Plugin.SimpleAudioPlayer package: plays by printing how many bytes were loaded.
using System;
using System.IO;

namespace Plugin.SimpleAudioPlayer
{
    public static class CrossSimpleAudioPlayer
    {
        public static ISimpleAudioPlayer Current { get; } = new SimpleAudioPlayerImplementation();
    }

    public interface ISimpleAudioPlayer
    {
        bool Load(Stream audioStream);

        void Play();
    }

    public class SimpleAudioPlayerImplementation : ISimpleAudioPlayer
    {
        byte[] audio = new byte[0];

        /// <summary>
        /// Reads the whole sound.
        /// </summary>
        public bool Load(Stream audioStream)
        {
            using (var buffer = new MemoryStream())
            {
                audioStream.CopyTo(buffer);
                this.audio = buffer.ToArray();
            }

            return true;
        }

        /// <summary>
        /// Prints <c>play: n bytes</c>.
        /// </summary>
        public void Play()
        {
            Console.WriteLine($"play: {this.audio.Length} bytes");
        }
    }
}
