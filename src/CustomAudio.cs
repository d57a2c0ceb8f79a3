/*
 * Loads one embedded WAV into memory a frame after startup and keeps it for later playback.
 * LoadNetBreakSound gets the bytes through CustomIcons.ReadResource and hands them to ParseWav.
 * Only when both steps succeed is the result stored in _netBreakClip, the one piece of state
 * PlayNetBreakSound reads. Until that coroutine has finished, or after it has failed, playing the
 * sound does nothing.
 */
using System.Collections;
using UnityEngine;

namespace CalreTo
{
    // Loads the embedded net-break WAV into an AudioClip and plays it.
    public static class CustomAudio
    {
        private const string NetBreakResource = "BelmeLixFishing-net-break.wav";

        private static AudioClip _netBreakClip;

        // Run as a coroutine from Plugin.Awake.
        public static IEnumerator LoadNetBreakSound()
        {
            // Waits one frame first, so startup is not held up by the parsing.
            yield return null;

            byte[] bytes = CustomIcons.ReadResource(NetBreakResource);
            if (bytes == null)
            {
                Plugin.Log.LogWarning("[NetBreak] embedded resource not found: " + NetBreakResource);
                yield break;
            }

            AudioClip clip = ParseWav(bytes, "BelmeLixFishing-net-break");
            if (clip == null)
            {
                Plugin.Log.LogWarning("[NetBreak] not a readable 16-bit PCM WAV: " + NetBreakResource);
                yield break;
            }
            _netBreakClip = clip;
        }

        public static void PlayNetBreakSound(Vector3 position)
        {
            // Nothing to play until the coroutine has loaded the clip.
            if (_netBreakClip == null)
            {
                return;
            }
            AudioSource.PlayClipAtPoint(_netBreakClip, position);
        }

        // Reads a RIFF/WAVE file holding 16-bit PCM; null for anything else.
        private static AudioClip ParseWav(byte[] bytes, string name)
        {
            if (bytes.Length < 12 || ReadTag(bytes, 0) != "RIFF" || ReadTag(bytes, 8) != "WAVE")
            {
                return null;
            }

            int channels = 0;
            int frequency = 0;
            int bitsPerSample = 0;
            // -1 means no data chunk has been seen yet; the check after the loop rejects the file
            // in that case.
            int dataStart = -1;
            int dataLength = 0;

            int pos = 12;
            // Walks the chunks that follow the 12-byte RIFF header. Each chunk is a 4-byte id,
            // then a 4-byte size, then its body. The loop stops once fewer than 8 bytes remain for
            // the next header.
            while (pos + 8 <= bytes.Length)
            {
                string id = ReadTag(bytes, pos);
                int size = System.BitConverter.ToInt32(bytes, pos + 4);
                int body = pos + 8;
                if (id == "fmt " && size >= 16)
                {
                    int format = System.BitConverter.ToInt16(bytes, body);
                    if (format != 1)
                    {
                        return null; // Only plain PCM.
                    }
                    channels = System.BitConverter.ToInt16(bytes, body + 2);
                    frequency = System.BitConverter.ToInt32(bytes, body + 4);
                    // The fmt body holds the format at offset 0, the channel count at 2 and the
                    // sample rate at 4. The byte rate and block align come next, so the bits per
                    // sample sit at 14.
                    bitsPerSample = System.BitConverter.ToInt16(bytes, body + 14);
                }
                else if (id == "data")
                {
                    dataStart = body;
                    dataLength = size;
                }

                // Chunks are padded to an even length.
                pos = body + size + (size & 1);
            }

            if (channels <= 0 || frequency <= 0 || bitsPerSample != 16 || dataStart < 0)
            {
                return null;
            }

            // Two bytes make one sample, and the sample count is then split across the channels.
            // For example, a stereo data chunk of 1001 bytes gives 500 samples and 250 per
            // channel; the odd byte is dropped.
            int sampleCount = dataLength / 2;
            int samplesPerChannel = sampleCount / channels;
            if (samplesPerChannel <= 0)
            {
                return null;
            }

            // The samples stay interleaved by channel, in the order in which AudioClip.SetData
            // takes them.
            float[] samples = new float[samplesPerChannel * channels];
            for (int i = 0; i < samples.Length; i++)
            {
                short value = System.BitConverter.ToInt16(bytes, dataStart + i * 2);
                // Dividing by 32768 maps the 16-bit range -32768..32767 onto -1 up to just under
                // 1.
                samples[i] = value / 32768f;
            }

            // The length given here is in frames per channel, not in total samples. Passing false
            // for streaming makes the whole clip exist in memory before SetData fills it.
            AudioClip clip = AudioClip.Create(name, samplesPerChannel, channels, frequency, false);
            clip.SetData(samples, 0);
            return clip;
        }

        private static string ReadTag(byte[] bytes, int offset)
        {
            return System.Text.Encoding.ASCII.GetString(bytes, offset, 4);
        }
    }
}
