// Stand-in for ScreenCapture.IScreenCapture, the wrapper of a native screen-capture and
// video-encoding library (a device and an encoder) that can't be had here. It captures no
// screen and encodes nothing: it keeps the settings it is given, reports them through the log
// callback, and while recording hands the encode callback zero-filled video packets of
// bitrate / 8 / framerate bytes, framerate times a second.
using System;
using System.Collections.Generic;
using System.Threading;

namespace ScreenCapture
{
    public static class IScreenCapture
    {
        public enum LogLevel { debug, info, warning, error }

        public enum MediaType { video, audio }

        // 0 hardware, 1 software, 2 a second hardware encoder.
        public enum VideoEncodeType { nvenc, x264, qsv }

        // graphic_capture stays last: SettingPanel leaves it out where it is unsupported.
        public enum VideoCaptureType { gdi_capture, dxgi_capture, graphic_capture }

        public enum OutputType { file, stream }

        public struct RecordInfo
        {
            public int monitorIndex, framerate, bitrate, disableAudio, disableVideo, disableMicrophone, venctype, width, height, monitorCaptureType;
        }

        public struct RecordInfoEx
        {
            public int acodecGlobalHeader, vcodecGlobalHeader, mux, videoFilter, gopSize, maxBFrames, combineADTS;
        }

        private static Action<LogLevel, string> log;
        private static Action prepare;
        private static Action<MediaType, byte[]> encode;
        private static RecordInfo recordInfo;
        private static RecordInfoEx encoderInfo;
        private static readonly List<int> microphones = new List<int>();
        private static int systemAudioDisabled;
        private static int cursorEnabled;
        private static Timer timer;

        public static void Initialize(Action<LogLevel, string> logCallback) => log = logCallback;

        // Windows.Graphics.Capture came with Windows 10 build 18362.
        public static int GraphicCaptureSupport() => OperatingSystem.IsWindowsVersionAtLeast(10, 0, 18362) ? 1 : 0;

        public static void SetPrepareCallback(Action callback) => prepare = callback;

        public static void SetEncodeCallback(Action<MediaType, byte[]> callback) => encode = callback;

        public static void SetEncoderInfo(RecordInfoEx info) => encoderInfo = info;

        public static void ClearMicrophone() => microphones.Clear();

        public static void AddMicrophone(int index) => microphones.Add(index);

        public static void DisableSystemAudio(int disable) => systemAudioDisabled = disable;

        public static void EnableCursor(int enable) => cursorEnabled = enable;

        public static void PrepareRecord(RecordInfo info)
        {
            recordInfo = info;
            log?.Invoke(LogLevel.info, $"prepare: {info.width}x{info.height}, {info.framerate} fps, {info.bitrate} bps, " +
                $"encoder {(VideoEncodeType)info.venctype}, capture {(VideoCaptureType)info.monitorCaptureType}, " +
                $"gop {encoderInfo.gopSize}, mux {encoderInfo.mux}, cursor {cursorEnabled}, " +
                $"microphones [{string.Join(", ", microphones)}], system audio disabled {systemAudioDisabled}");
            prepare?.Invoke();
        }

        public static void StartRecord()
        {
            if (recordInfo.disableVideo != 0)
            {
                return;
            }

            var size = recordInfo.bitrate / 8 / recordInfo.framerate;
            // A thread-pool timer, so it does not keep the process alive.
            timer = new Timer(_ => encode?.Invoke(MediaType.video, new byte[size]), null, 0, 1000 / recordInfo.framerate);
        }

        public static void StopRecord() => timer?.Dispose();
    }
}
