using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CustomEncoders;
using Lanrolin.SIP;
using NAudio.Wave;
using SIPSorceryMedia.Abstractions;
using UnityEngine;

namespace SIPSorceryMedia.Windows
{
    /// <summary>
    /// The call's audio: captures the chosen input device and hands Opus frames to the media session,
    /// and plays the decoded frames it receives on the chosen output device. Muting stops sending or playing.
    /// </summary>
    public class CustomWindowsAudioEndPoint : IAudioSource, IAudioSink
    {
        private readonly OpusAudioEncoder _encoder;
        private WaveInEvent _waveIn;
        private WaveOutEvent _waveOut;
        private BufferedWaveProvider _playback;
        private bool _micMuted;
        private bool _outputMuted;

        public event Action<uint, byte[]> OnAudioSourceEncodedSample;
        public event Action OnMicMuted;
        public event Action OnMicUnmuted;
        public event Action OnOutputMuted;
        public event Action OnOutputUnmuted;
        public event Action OnRecordingStarted;
        public event Action OnRecordingStopped;
        public event Action OnRecordingStartFailed;

        public bool MicMuted
        {
            get => _micMuted;
            set
            {
                // The matching event is raised on every set, even when the value does not change.
                _micMuted = value;
                (value ? OnMicMuted : OnMicUnmuted)?.Invoke();
            }
        }

        public bool OutputMuted
        {
            get => _outputMuted;
            set
            {
                // As with MicMuted, the event fires on every set, changed or not.
                _outputMuted = value;
                (value ? OnOutputMuted : OnOutputUnmuted)?.Invoke();
            }
        }

        public CustomWindowsAudioEndPoint(OpusAudioEncoder audioEncoder)
        {
            _encoder = audioEncoder;
        }

        public MediaEndPoints ToMediaEndPoints()
        {
            return new MediaEndPoints { AudioSource = this, AudioSink = this };
        }

        public List<AudioFormat> GetAudioSourceFormats()
        {
            return _encoder.SupportedFormats;
        }

        /// <summary>Opens the devices that SIPController's settings name (-1 is the default device).</summary>
        public Task StartAudio()
        {
            // NAudio's two-argument WaveFormat is 16-bit PCM. Here it is mono at the encoder's
            // rate, for both capture and playback.
            var format = new WaveFormat(OpusAudioEncoder.SampleRate, 1);
            try
            {
                _waveOut = new WaveOutEvent { DeviceNumber = SIPController.SettingsOutDeviceIndex };
                _playback = new BufferedWaveProvider(format);
                _waveOut.Init(_playback);
                _waveOut.Play();

                // Each capture callback carries about 20 ms. At 48 kHz mono that is 960 samples,
                // or 1920 bytes.
                _waveIn = new WaveInEvent { DeviceNumber = SIPController.SettingsInDeviceIndex, WaveFormat = format, BufferMilliseconds = 20 };
                _waveIn.DataAvailable += OnCaptured;
                _waveIn.StartRecording();
                OnRecordingStarted?.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogError($"Audio devices failed to open: {e.Message}");
                // Cleared first so that CloseAudio raises no OnRecordingStopped for a start that
                // failed.
                _waveIn = null;
                CloseAudio();
                OnRecordingStartFailed?.Invoke();
            }

            // Device failures surface only through OnRecordingStartFailed and the log, not through
            // the returned task.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Calling it again, or before StartAudio, does nothing. OnRecordingStopped fires only when
        /// capture was open.
        /// </summary>
        public void CloseAudio()
        {
            _waveOut?.Dispose();
            _waveOut = null;
            _playback = null;
            if (_waveIn != null)
            {
                _waveIn.Dispose();
                _waveIn = null;
                OnRecordingStopped?.Invoke();
            }
        }

        public void GotAudioRtp(byte[] payload)
        {
            // Read once, so a concurrent CloseAudio cannot null it between the check and
            // AddSamples.
            var playback = _playback;
            if (!_outputMuted && playback != null)
            {
                short[] pcm = _encoder.DecodeAudio(payload);
                // Two bytes per 16-bit sample, so 960 samples become 1920 bytes.
                var bytes = new byte[pcm.Length * 2];
                Buffer.BlockCopy(pcm, 0, bytes, 0, bytes.Length);
                playback.AddSamples(bytes, 0, bytes.Length);
            }
        }

        /// <summary>
        /// Raised on WaveInEvent's capture thread, not the player loop.
        /// </summary>
        private void OnCaptured(object sender, WaveInEventArgs args)
        {
            if (!_micMuted)
            {
                var pcm = new short[args.BytesRecorded / 2];
                Buffer.BlockCopy(args.Buffer, 0, pcm, 0, args.BytesRecorded);
                // The first argument is the frame's length in samples, e.g. 960 for 20 ms at 48
                // kHz.
                OnAudioSourceEncodedSample?.Invoke((uint)pcm.Length, _encoder.EncodeAudio(pcm));
            }
        }
    }
}
