// Extracted game sounds played through winmm waveOut. A background thread
// streams 16-bit stereo to the default output device, mixing every active
// clip with volume, pitch and listener-relative panning applied here in code.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using RoR2;
using UnityEngine;

namespace UltrakillV1.Modules
{
    /// <summary>
    /// All state is static and shared between two threads. Play, SetVoice, Stop and UpdateSpatial
    /// run on the game side, and MixLoop runs on its own thread. Voices and every voice field are
    /// touched only under VoiceLock. Clips can be loaded before Start, but HasClip and Play answer
    /// as if no sound exists until Start succeeds.
    /// </summary>
    internal static class V1AudioMixer
    {
        /// <summary>
        /// The only output rate. Clips at any other rate are resampled on load, so at pitch 1 a
        /// voice advances exactly one clip frame per output frame.
        /// </summary>
        public const int SampleRate = 44100;
        /// <summary>
        /// 1024 frames at 44100 Hz is about 23.2 ms per buffer. With four buffers, at most about 93
        /// ms of audio sits queued ahead of playback.
        /// </summary>
        private const int BufferFrames = 1024;
        private const int BufferCount = 4;
        /// <summary>
        /// When this cap is reached, Play drops the oldest non-looping voice. If every voice loops,
        /// the new sound is refused instead.
        /// </summary>
        private const int MaxVoices = 48;
        /// <summary>
        /// Within 4 m a voice plays at full gain with no panning. From 4 m to 70 m it fades on a
        /// squared curve.
        /// </summary>
        private const float FullVolumeDistance = 4f;
        private const float SilentDistance = 70f;

        /// <summary>
        /// Names match case-insensitively. LoadClips names a clip by its file name without
        /// extension and overwrites an existing entry, while LoadClip refuses a name already taken.
        /// </summary>
        private static readonly Dictionary<string, Clip> Clips = new Dictionary<string, Clip>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Play appends, so index order is age order; the voice stealing in Play relies on this.
        /// </summary>
        private static readonly List<Voice> Voices = new List<Voice>();
        private static readonly object VoiceLock = new object();
        /// <summary>
        /// Ids start at 1 because 0 is the "no voice" result that SetVoice and Stop ignore.
        /// </summary>
        private static int _nextVoiceId = 1;

        /// <summary>
        /// These unmanaged header and sample blocks are allocated in Start and freed in Shutdown.
        /// The mixer thread refills them while winmm reads them.
        /// </summary>
        private static IntPtr _device = IntPtr.Zero;
        private static IntPtr[] _headers;
        private static IntPtr[] _buffers;
        private static Thread _thread;
        /// <summary>
        /// Volatile so the mixer thread sees Shutdown clear it and leaves its loop.
        /// </summary>
        private static volatile bool _running;
        /// <summary>
        /// Interleaved stereo floats that the voices are summed into, then converted into
        /// _outBuffer as shorts. Both are used only by the mixer thread.
        /// </summary>
        private static float[] _mixBuffer;
        private static short[] _outBuffer;
        private static float _globalVolume = 1f; // master * sfx * mod volume, refreshed twice a second
        /// <summary>
        /// The unscaled time after which UpdateSpatial rereads the volume settings.
        /// </summary>
        private static float _nextVolumePoll;

        public static bool Running { get { return _running; } }

        public static bool HasClip(string name)
        {
            return _running && name != null && Clips.ContainsKey(name);
        }

        /// <summary>
        /// Unreadable files are logged and skipped. The return value is the total number of loaded
        /// clips, earlier loads included, not the number read from this folder; a missing folder
        /// returns 0 even when clips are already loaded.
        /// </summary>
        public static int LoadClips(string folder)
        {
            if (!Directory.Exists(folder)) return 0;
            foreach (var file in Directory.GetFiles(folder, "*.wav"))
            {
                try
                {
                    var clip = ReadWav(File.ReadAllBytes(file));
                    if (clip != null) Clips[Path.GetFileNameWithoutExtension(file)] = clip;
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogWarning("[UltrakillV1] Could not read " + file + ": " + e.Message);
                }
            }
            return Clips.Count;
        }

        /// <summary>
        /// Loads one clip from .wav bytes; false if the name is already taken or the data is unreadable.
        /// </summary>
        public static bool LoadClip(string name, byte[] bytes)
        {
            if (string.IsNullOrEmpty(name) || bytes == null || Clips.ContainsKey(name)) return false;
            try
            {
                var clip = ReadWav(bytes);
                // ReadWav returns null for data that is not RIFF, has no data chunk or uses an
                // unsupported format. That case returns false without a log line; only thrown
                // exceptions are logged.
                if (clip == null) return false;
                Clips[name] = clip;
                return true;
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning("[UltrakillV1] Could not read bundled sound " + name + ": " + e.Message);
                return false;
            }
        }

        public static int ClipCount { get { return Clips.Count; } }

        /// <summary>
        /// Returns true at once if already running. If the device fails to open, it returns false
        /// and leaves _running false, so Play keeps returning 0.
        /// </summary>
        public static bool Start()
        {
            if (_running) return true;

            // 16-bit stereo gives 4 bytes per frame (nBlockAlign), and 44100 × 4 = 176400 bytes
            // per second.
            var format = new WaveFormatEx
            {
                wFormatTag = 1, // PCM
                nChannels = 2,
                nSamplesPerSec = (uint)SampleRate,
                wBitsPerSample = 16,
                nBlockAlign = 4,
                nAvgBytesPerSec = (uint)(SampleRate * 4),
                cbSize = 0
            };
            // WAVE_MAPPER picks the default output. Passing no callback means buffer completion is
            // found by polling WHDR_DONE in MixLoop.
            int result = waveOutOpen(out _device, WAVE_MAPPER, ref format, IntPtr.Zero, IntPtr.Zero, 0);
            if (result != 0)
            {
                UnityEngine.Debug.LogWarning("[UltrakillV1] waveOutOpen failed with code " + result + "; extracted sounds disabled.");
                return false;
            }

            int headerSize = Marshal.SizeOf(typeof(WaveHdr));
            _headers = new IntPtr[BufferCount];
            _buffers = new IntPtr[BufferCount];
            for (int i = 0; i < BufferCount; i++)
            {
                // Each buffer holds 1024 frames × 2 channels × 2 bytes = 4096 bytes.
                _buffers[i] = Marshal.AllocHGlobal(BufferFrames * 2 * 2);
                _headers[i] = Marshal.AllocHGlobal(headerSize);
                var hdr = new WaveHdr { lpData = _buffers[i], dwBufferLength = (uint)(BufferFrames * 2 * 2) };
                // The header is copied into unmanaged memory so that winmm and MixLoop read and
                // write the same dwFlags. It must be prepared before its first waveOutWrite.
                Marshal.StructureToPtr(hdr, _headers[i], false);
                waveOutPrepareHeader(_device, _headers[i], (uint)headerSize);
            }
            _mixBuffer = new float[BufferFrames * 2];
            _outBuffer = new short[BufferFrames * 2];

            // Set before the thread starts so that MixLoop's first check of _running passes.
            _running = true;
            // A background thread, so it does not keep the process alive on exit.
            _thread = new Thread(MixLoop) { IsBackground = true, Name = "UltrakillV1 Audio", Priority = System.Threading.ThreadPriority.AboveNormal };
            _thread.Start();
            return true;
        }

        public static void Shutdown()
        {
            if (!_running) return;
            // Clearing the flag ends MixLoop. The thread is joined before the device is reset and
            // memory is freed, because MixLoop writes into those blocks.
            _running = false;
            if (_thread != null) _thread.Join(500);
            // Resetting hands back all queued buffers, which must happen before their headers can
            // be unprepared and freed.
            waveOutReset(_device);
            int headerSize = Marshal.SizeOf(typeof(WaveHdr));
            for (int i = 0; i < BufferCount; i++)
            {
                waveOutUnprepareHeader(_device, _headers[i], (uint)headerSize);
                Marshal.FreeHGlobal(_headers[i]);
                Marshal.FreeHGlobal(_buffers[i]);
            }
            waveOutClose(_device);
        }

        /// <summary>
        /// Pitch multiplies playback speed; 1 plays the clip as authored.
        /// </summary>
        public static int Play(string clipName, GameObject source, float volume, bool loop, float pitch = 1f)
        {
            Clip clip;
            // Returns 0, the no-voice id, when the mixer is stopped or the name is unknown.
            if (!_running || !Clips.TryGetValue(clipName, out clip)) return 0;

            var voice = new Voice
            {
                Id = _nextVoiceId++,
                Clip = clip,
                Loop = loop,
                Volume = volume,
                Pitch = Mathf.Max(0f, pitch),
                Source = source
            };
            // Current gains start at the targets so the first buffer plays at full level instead
            // of ramping up from silence.
            ComputeTargetGains(voice, FindListener());
            voice.GainL = voice.TargetL;
            voice.GainR = voice.TargetR;

            lock (VoiceLock)
            {
                if (Voices.Count >= MaxVoices)
                {
                    // Steal the oldest non-looping voice.
                    int steal = Voices.FindIndex(v => !v.Loop);
                    // Every voice loops, so nothing is stolen and the new sound is dropped.
                    if (steal < 0) return 0;
                    Voices.RemoveAt(steal);
                }
                Voices.Add(voice);
            }
            return voice.Id;
        }

        /// <summary>
        /// Pitch applies from the next mixed buffer. Volume feeds only into the gain targets, so it
        /// is heard after the next UpdateSpatial.
        /// </summary>
        public static void SetVoice(int voiceId, float volume, float pitch)
        {
            if (voiceId == 0) return;
            lock (VoiceLock)
            {
                foreach (var voice in Voices)
                {
                    if (voice.Id != voiceId) continue;
                    voice.Volume = volume;
                    voice.Pitch = Mathf.Max(0f, pitch);
                    return;
                }
            }
        }

        /// <summary>
        /// Only marks the voice; the mixer ramps it to silence over one buffer (about 23 ms) and
        /// then removes it. An unknown id is ignored.
        /// </summary>
        public static void Stop(int voiceId)
        {
            if (voiceId == 0) return;
            lock (VoiceLock)
            {
                foreach (var voice in Voices)
                {
                    if (voice.Id == voiceId) { voice.Stopping = true; return; }
                }
            }
        }

        /// <summary>
        /// Recomputes pan/gain against the current listener (the view transform).
        /// </summary>
        public static void UpdateSpatial()
        {
            // Meant to be called every frame from the game side, since it reads Unity's Time.
            if (!_running) return;
            if (Time.unscaledTime >= _nextVolumePoll)
            {
                _nextVolumePoll = Time.unscaledTime + 0.5f;
                // Volumes are polled every 0.5 s of real time, so they still update while the game
                // is paused.
                _globalVolume = ReadVolumeConVar("volume_master") * ReadVolumeConVar("volume_sfx") * ModConfig.SoundVolume.Value;
            }
            var listener = FindListener();
            lock (VoiceLock)
            {
                foreach (var voice in Voices)
                {
                    if (voice.Stopping)
                    {
                        voice.TargetL = voice.TargetR = 0f;
                        continue;
                    }
                    // A looping voice whose source object has been destroyed would play forever,
                    // so it is stopped. A non-looping one keeps playing, centred and without
                    // distance fade.
                    if (voice.Loop && voice.Source == null)
                    {
                        voice.Stopping = true;
                    }
                    ComputeTargetGains(voice, listener);
                }
            }
        }

        private static float ReadVolumeConVar(string name)
        {
            var convar = RoR2.Console.instance != null ? RoR2.Console.instance.FindConVar(name) : null;
            // The convars are read as 0–100. For example, "50" gives 0.5 and "150" clamps to 1. A
            // missing console, a missing convar or text that will not parse all count as full
            // volume.
            if (convar != null && float.TryParse(convar.GetString(), NumberStyles.Float, CultureInfo.InvariantCulture, out float value))
                return Mathf.Clamp01(value / 100f);
            return 1f;
        }

        private static Transform FindListener()
        {
            return V1Vfx.ViewTransform();
        }

        private static void ComputeTargetGains(Voice voice, Transform listener)
        {
            // A time scale of 0 (a paused game) gives every voice a zero target, silencing it
            // within one buffer.
            float gain = voice.Volume * _globalVolume * (Time.timeScale > 0f ? 1f : 0f);
            float pan = 0f;
            if (listener != null && voice.Source != null)
            {
                Vector3 delta = voice.Source.transform.position - listener.position;
                float distance = delta.magnitude;
                if (distance > FullVolumeDistance)
                {
                    // Worked example at 37 m: fade = (37 − 4) / 66 = 0.5, so gain is multiplied by
                    // 0.25. At 70 m or farther the gain is 0.
                    float fade = Mathf.Clamp01((distance - FullVolumeDistance) / (SilentDistance - FullVolumeDistance));
                    gain *= (1f - fade) * (1f - fade);
                    // side is the cosine between the listener's right and the direction to the
                    // source, from −1 to 1. Scaling by 0.8 keeps a sound from going fully to one
                    // channel.
                    float side = Vector3.Dot(listener.right, delta / distance);
                    pan = side * 0.8f;
                }
            }
            // Constant-power pan law.
            float angle = (pan + 1f) * Mathf.PI * 0.25f;
            // Pan 0 gives an angle of π/4, so each channel gets 0.7071 × 1.4142 ≈ 1, which is
            // unity. Pan 0.8 gives 0.45π, so L ≈ 0.22 and R ≈ 1.40.
            voice.TargetL = gain * Mathf.Cos(angle) * 1.4142f;
            voice.TargetR = gain * Mathf.Sin(angle) * 1.4142f;
        }

        // ---- mixer thread ------------------------------------------------

        private static void MixLoop()
        {
            // dwFlags is read and written at its byte offset in the unmanaged header, because
            // winmm updates it there.
            int flagsOffset = (int)Marshal.OffsetOf(typeof(WaveHdr), "dwFlags");
            int headerSize = Marshal.SizeOf(typeof(WaveHdr));
            var queued = new bool[BufferCount];

            while (_running)
            {
                bool wroteAny = false;
                for (int i = 0; i < BufferCount; i++)
                {
                    int flags = Marshal.ReadInt32(_headers[i], flagsOffset);
                    // A buffer is refilled only if it has never been queued or winmm has marked it
                    // done. All four are filled back to back on the first pass.
                    if (queued[i] && (flags & WHDR_DONE) == 0) continue;

                    MixInto(_buffers[i]);
                    // DONE is cleared before the write so the buffer is not refilled again until
                    // winmm finishes playing it.
                    Marshal.WriteInt32(_headers[i], flagsOffset, flags & ~WHDR_DONE);
                    waveOutWrite(_device, _headers[i], (uint)headerSize);
                    queued[i] = true;
                    wroteAny = true;
                }
                // Sleeps 2 ms when every buffer is still queued, instead of spinning.
                if (!wroteAny) Thread.Sleep(2);
            }
        }

        /// <summary>
        /// Holds VoiceLock for the whole mix, so game-side calls can wait up to one mix.
        /// </summary>
        private static void MixInto(IntPtr buffer)
        {
            Array.Clear(_mixBuffer, 0, _mixBuffer.Length);
            // Gains ramp linearly from their last value to the target across one buffer, so
            // changes and stops don't click.
            const float ramp = BufferFrames;

            lock (VoiceLock)
            {
                // Walks backwards so that RemoveAt on the current index does not skip the next
                // voice.
                for (int v = Voices.Count - 1; v >= 0; v--)
                {
                    var voice = Voices[v];
                    var clip = voice.Clip;
                    float gainL = voice.GainL, gainR = voice.GainR;
                    float targetL = voice.Stopping ? 0f : voice.TargetL;
                    float targetR = voice.Stopping ? 0f : voice.TargetR;
                    bool finished = false;

                    for (int f = 0; f < BufferFrames; f++)
                    {
                        // Wrapping with -= instead of setting 0 keeps the fractional position of a
                        // looping voice. A finished one-shot leaves the rest of this buffer silent
                        // for that voice.
                        if (voice.Position >= clip.Frames)
                        {
                            if (!voice.Loop) { finished = true; break; }
                            voice.Position -= clip.Frames;
                        }

                        float t = f / ramp;
                        float curL = gainL + (targetL - gainL) * t;
                        float curR = gainR + (targetR - gainR) * t;

                        // Linear interpolation fractional read: pitch shifts playback speed.
                        int i0 = (int)voice.Position;
                        float frac = (float)(voice.Position - i0);
                        // Reads between two frames. At the last frame, a loop reads frame 0 next,
                        // while a one-shot repeats the last frame.
                        int i1 = i0 + 1 < clip.Frames ? i0 + 1 : (voice.Loop ? 0 : i0);

                        int p0 = i0 * clip.Channels, p1 = i1 * clip.Channels;
                        float l0 = clip.Samples[p0], l1 = clip.Samples[p1];
                        // A mono clip feeds the same sample to both channels.
                        float r0 = clip.Channels > 1 ? clip.Samples[p0 + 1] : l0;
                        float r1 = clip.Channels > 1 ? clip.Samples[p1 + 1] : l1;
                        float left = l0 + (l1 - l0) * frac;
                        float right = r0 + (r1 - r0) * frac;

                        _mixBuffer[f * 2] += left * curL;
                        _mixBuffer[f * 2 + 1] += right * curR;
                        // Pitch 2 advances two clip frames per output frame, which is an octave up
                        // and half the length. Pitch 0 holds the position.
                        voice.Position += voice.Pitch;
                    }

                    // The next buffer starts from where this ramp ended.
                    voice.GainL = targetL;
                    voice.GainR = targetR;
                    if (finished || voice.Stopping) Voices.RemoveAt(v);
                }
            }

            for (int i = 0; i < _mixBuffer.Length; i++)
            {
                float s = _mixBuffer[i];
                // The summed voices are hard-clipped to [−1, 1] before being scaled to 16-bit.
                if (s > 1f) s = 1f; else if (s < -1f) s = -1f;
                _outBuffer[i] = (short)(s * 32767f);
            }
            // 2048 shorts fill the 4096-byte unmanaged buffer exactly.
            Marshal.Copy(_outBuffer, 0, buffer, _outBuffer.Length);
        }

        private static Clip ReadWav(byte[] bytes)
        {
            // Only the "RIFF" tag is checked. Chunk scanning starts at byte 12, past the tag, the
            // size and the form type.
            if (bytes.Length < 12 || bytes[0] != 'R' || bytes[1] != 'I' || bytes[2] != 'F' || bytes[3] != 'F')
                return null;
            int format = 0, channels = 0, rate = 0, bits = 0, dataOffset = -1, dataLength = 0;
            int offset = 12;
            while (offset + 8 <= bytes.Length)
            {
                string id = System.Text.Encoding.ASCII.GetString(bytes, offset, 4);
                int size = BitConverter.ToInt32(bytes, offset + 4);
                int body = offset + 8;
                if (id == "fmt ")
                {
                    format = BitConverter.ToInt16(bytes, body);
                    channels = BitConverter.ToInt16(bytes, body + 2);
                    rate = BitConverter.ToInt32(bytes, body + 4);
                    // Offsets in the fmt body: format tag 0, channels 2, rate 4, bits per sample
                    // 14.
                    bits = BitConverter.ToInt16(bytes, body + 14);
                }
                else if (id == "data")
                {
                    dataOffset = body;
                    // The data length is clamped to the bytes actually present, so a truncated
                    // file still loads what it holds.
                    dataLength = Math.Min(size, bytes.Length - body);
                }
                // RIFF chunks are padded to an even size, so an odd size skips one extra byte.
                offset = body + size + (size & 1);
            }
            if (dataOffset < 0 || channels < 1) return null;
            bool pcm = format == 1 && bits == 16;
            bool flt = format == 3 && bits == 32;
            // Only 16-bit integer PCM (format 1) and 32-bit float (format 3) are accepted.
            if (!pcm && !flt) return null;

            int srcChannels = channels;
            // Files with more than two channels keep only the first two, since each frame is read
            // at f × srcChannels.
            int dstChannels = Math.Min(channels, 2);
            int bytesPerSample = bits / 8;
            // Example: 88200 bytes of 16-bit stereo is 88200 / 4 = 22050 frames.
            int srcFrames = dataLength / (bytesPerSample * srcChannels);
            var samples = new float[srcFrames * dstChannels];
            for (int f = 0; f < srcFrames; f++)
            {
                for (int c = 0; c < dstChannels; c++)
                {
                    int pos = dataOffset + (f * srcChannels + c) * bytesPerSample;
                    samples[f * dstChannels + c] = pcm
                        ? BitConverter.ToInt16(bytes, pos) / 32768f
                        : BitConverter.ToSingle(bytes, pos);
                }
            }

            var clip = new Clip { Samples = samples, Channels = dstChannels, Frames = samples.Length / dstChannels };
            // Example: a 22050 Hz clip of 1000 frames becomes 2000 frames at 44100 Hz.
            if (rate != SampleRate) clip = Resample(samples, dstChannels, rate);
            return clip;
        }

        private static Clip Resample(float[] input, int channels, int sourceRate)
        {
            int srcFrames = input.Length / channels;
            // The product is computed as a long so long clips do not overflow. Example: 48000
            // frames at 48000 Hz gives 44100 frames.
            int dstFrames = (int)((long)srcFrames * SampleRate / sourceRate);
            var output = new float[dstFrames * channels];
            double ratio = (double)sourceRate / SampleRate;
            for (int f = 0; f < dstFrames; f++)
            {
                double src = f * ratio;
                int i0 = (int)src;
                // The last source frame is reused as the upper neighbour at the end, so the read
                // never runs past the input.
                int i1 = Math.Min(i0 + 1, srcFrames - 1);
                float frac = (float)(src - i0);
                for (int c = 0; c < channels; c++)
                {
                    float s0 = input[i0 * channels + c], s1 = input[i1 * channels + c];
                    output[f * channels + c] = s0 * (1f - frac) + s1 * frac;
                }
            }
            return new Clip { Samples = output, Channels = channels, Frames = dstFrames };
        }

        /// <summary>
        /// Samples are interleaved, Channels is 1 or 2, and Frames is the sample count divided by
        /// Channels.
        /// </summary>
        private sealed class Clip
        {
            public float[] Samples;
            public int Channels;
            public int Frames;
        }

        private sealed class Voice
        {
            public int Id;
            public Clip Clip;
            public double Position; // source frames
            public bool Loop;
            public float Volume;
            public float Pitch = 1f;
            public GameObject Source;
            /// <summary>
            /// GainL and GainR are the gains applied at the start of the next buffer. TargetL and
            /// TargetR are what UpdateSpatial asks for; the mixer reaches them by the end of that
            /// buffer.
            /// </summary>
            public float GainL, GainR;
            public float TargetL, TargetR;
            /// <summary>
            /// Once set, the voice is ramped to zero in the next mix and then removed.
            /// </summary>
            public bool Stopping;
        }

        #region winmm interop

        private const uint WAVE_MAPPER = 0xFFFFFFFF;
        /// <summary>
        /// winmm sets this flag in dwFlags when it has finished playing a buffer.
        /// </summary>
        private const int WHDR_DONE = 0x00000001;

        /// <summary>
        /// Packed to 2 to match the 18-byte WAVEFORMATEX layout that winmm expects.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 2)]
        private struct WaveFormatEx
        {
            public ushort wFormatTag;
            public ushort nChannels;
            public uint nSamplesPerSec;
            public uint nAvgBytesPerSec;
            public ushort nBlockAlign;
            public ushort wBitsPerSample;
            public ushort cbSize;
        }

        /// <summary>
        /// Mirrors WAVEHDR. Pointer fields are IntPtr so the layout holds in both 32- and 64-bit
        /// processes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct WaveHdr
        {
            public IntPtr lpData;
            public uint dwBufferLength;
            public uint dwBytesRecorded;
            public IntPtr dwUser;
            public uint dwFlags;
            public uint dwLoops;
            public IntPtr lpNext;
            public IntPtr reserved;
        }

        /// <summary>
        /// Each call returns an MMRESULT, where 0 means success.
        /// </summary>
        [DllImport("winmm.dll")]
        private static extern int waveOutOpen(out IntPtr hWaveOut, uint uDeviceID, ref WaveFormatEx lpFormat, IntPtr dwCallback, IntPtr dwInstance, uint dwFlags);

        [DllImport("winmm.dll")]
        private static extern int waveOutPrepareHeader(IntPtr hWaveOut, IntPtr lpWaveOutHdr, uint uSize);

        [DllImport("winmm.dll")]
        private static extern int waveOutUnprepareHeader(IntPtr hWaveOut, IntPtr lpWaveOutHdr, uint uSize);

        [DllImport("winmm.dll")]
        private static extern int waveOutWrite(IntPtr hWaveOut, IntPtr lpWaveOutHdr, uint uSize);

        [DllImport("winmm.dll")]
        private static extern int waveOutReset(IntPtr hWaveOut);

        [DllImport("winmm.dll")]
        private static extern int waveOutClose(IntPtr hWaveOut);

        #endregion
    }
}
