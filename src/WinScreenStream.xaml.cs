using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ScreenCapture;
using System.Net;
using Peldeza.Net.TCP;

namespace SCRecorder
{
    /// <summary>
    /// WinScreenStream.xaml 的交互逻辑
    /// </summary>
    public partial class WinScreenStream : Window
    {
        TCPClient client;
        LocalConfig Config;

        public WinScreenStream()
        {
            InitializeComponent();
            // The client is pumped from CompositionTarget.Rendering, once per rendered frame, on
            // the UI thread.
            CompositionTarget.Rendering += OnRenderer;
            loadConfig();
            IScreenCapture.Initialize(ScreenRecorderLog);
            IScreenCapture.SetPrepareCallback(OnPrepare);
            IScreenCapture.SetEncodeCallback(OnEncodeCallback);

            client = new TCPClient(false);
            client.onConnectSuccessedEvent += OnConnectSuccessed;
            client.AsyncConnect(IPAddress.Parse("127.0.0.1"), 6666, int.MaxValue);
        }

        void loadConfig()
        {
            // Fields not assigned below, such as disableVideo, disableSystemAudio and combineADTS,
            // keep their default value.
            Config = default(LocalConfig);
            Config.monitorIndex = 1;
            Config.frameRate = 60;
            Config.microphoneIndex = -1;
            Config.disableMicrophone = 1;
            Config.disableAudio = 1;
            Config.monitorCaptureType = 1;
            Config.encodeType = 0; // 0 硬编，1 软编
            Config.enableCursor = 1;
            Config.bitRate = 2000000;
            Config.width = 1920;
            Config.height = 1080;
            Config.acodecGlobalHeader = 0;
            Config.vcodecGlobalHeader = 0;
            Config.mux = 0; // 0 文件，1 直播
            Config.videoFilter = 1;
            Config.gopSize = 600;
            Config.maxBFrames = 0;
        }

        void OnEncodeCallback(IScreenCapture.MediaType type, byte[] buffer)
        {
            // Invoke runs the sends on the window's dispatcher thread, the same one that calls
            // client.Update, and blocks the calling thread until they finish. Each packet is a
            // 4-byte length equal to the payload plus 8, then two 4-byte zeros, then the payload.
            // A 1000-byte buffer goes out as 1008, 0, 0 and the 1000 bytes, 1012 bytes in all.
            // BitConverter writes the integers in the machine's byte order.
            this.Dispatcher.Invoke(() =>
            {
                var size = BitConverter.GetBytes(buffer.Length + 8);
                client.Send(size, 0, size.Length);
                size = BitConverter.GetBytes(0);
                client.Send(size, 0, size.Length);
                client.Send(size, 0, size.Length);
                client.Send(buffer, 0, buffer.Length);
            });
        }

        void ScreenRecorderLog(IScreenCapture.LogLevel level, string error)
        {
            Console.WriteLine(error);
        }

        void OnRenderer(object sender, EventArgs e)
        {
            client.Update();
        }

        void OnPrepare()
        {
            IScreenCapture.StartRecord();
        }

        void OnConnectSuccessed()
        {
            Start();
        }

        void Start()
        {
            IScreenCapture.RecordInfo info = new IScreenCapture.RecordInfo()
            {
                monitorIndex = Config.monitorIndex,
                framerate = Config.frameRate,
                bitrate = Config.bitRate,
                disableAudio = Config.disableAudio,
                disableVideo = Config.disableVideo,
                disableMicrophone = Config.disableMicrophone,
                venctype = Config.encodeType,
                width = Config.width,
                height = Config.height,
                monitorCaptureType = Config.monitorCaptureType,
            };

            IScreenCapture.SetEncoderInfo(new IScreenCapture.RecordInfoEx
            {
                acodecGlobalHeader = Config.acodecGlobalHeader,
                vcodecGlobalHeader = Config.vcodecGlobalHeader,
                mux = Config.mux,
                videoFilter = Config.videoFilter,
                gopSize = Config.gopSize,
                maxBFrames = Config.maxBFrames,
                combineADTS = Config.combineADTS
            });

            // Any earlier microphones are cleared before the configured index is added.
            IScreenCapture.ClearMicrophone();
            IScreenCapture.AddMicrophone(Config.microphoneIndex);

            IScreenCapture.DisableSystemAudio(Config.disableSystemAudio);
            IScreenCapture.EnableCursor(Config.enableCursor);

            // All settings above are passed before PrepareRecord, and recording itself starts only
            // when the prepare callback calls StartRecord.
            IScreenCapture.PrepareRecord(info);
        }

        void Stop()
        {
            IScreenCapture.StopRecord();
        }

        void OnClosed(object sender, EventArgs e)
        {
            Stop();
        }
    }
}
