/*
 * Builds a settings window that loads the shared MainWindow.Config and URL into its controls and
 * writes each edit straight back into them. The constructor fills the combo boxes and text boxes
 * first and only then attaches the change handlers. Numeric boxes are capped as the user types,
 * and the frame-rate cap depends on the chosen encoder. The mux choice switches between showing
 * the file-format list and the URL bar.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ScreenCapture;
using System.Text.RegularExpressions;

namespace SCRecorder
{
    /// <summary>
    /// SettingPanel.xaml 的交互逻辑
    /// </summary>
    public partial class SettingPanel : Window
    {
        /// <summary>
        /// These caps are applied by the text handlers, which rewrite any larger value in its box.
        /// The frame-rate cap of 60 is used only for encoder indices 0 and 2.
        /// </summary>
        private const int MAX_FRAME_RATE = 60;
        private const int MAX_BITRATE = 10000000;
        private const int MAX_GOPSIZE = 1000;

        public SettingPanel()
        {
            InitializeComponent();

            LoadEncodeType();
            LoadCaptureType();
            LoadMuxType();
            LoadFileType();

            frameRate.Text = MainWindow.Config.frameRate.ToString();
            bitRate.Text = MainWindow.Config.bitRate.ToString();
            gopSize.Text = MainWindow.Config.gopSize.ToString();
            recordCursor.IsChecked = MainWindow.Config.enableCursor != 0;
            url.Text = MainWindow.GetUrl();
            // Handlers are attached only after the controls hold their initial values. If they
            // were attached earlier, setting SelectedIndex and Text above would write back to
            // Config and run the clamping during load.
            frameRate.TextChanged += OnFrameRateChanged;
            bitRate.TextChanged += OnBitRateChanged;
            gopSize.TextChanged += OnGopSizeChanged;
            url.TextChanged += OnUrlChanged;
            encodeTypeIndex.SelectionChanged += OnEncodeTypeChanged;
            captureTypeIndex.SelectionChanged += OnCaptureTypeChanged;

            muxTypeIndex.SelectionChanged += OnMuxTypeChanged;
            fileTypeIndex.SelectionChanged += OnFileTypeChanged;
            recordCursor.Checked += (s, e) => { MainWindow.Config.enableCursor = 1; };
            recordCursor.Unchecked += (s, e) => { MainWindow.Config.enableCursor = 0; };
        }

        private void LoadEncodeType()
        {
            var list = Enum.GetValues(typeof(IScreenCapture.VideoEncodeType));
            foreach (IScreenCapture.VideoEncodeType item in list)
            {
                encodeTypeIndex.Items.Add(item);
            }

            // The combo index is the enum member's position in the list, and the stored encodeType
            // is used directly as that index.
            encodeTypeIndex.SelectedIndex = MainWindow.Config.encodeType;
        }

        private void LoadCaptureType()
        {
            var list = Enum.GetValues(typeof(IScreenCapture.VideoCaptureType));
            foreach (IScreenCapture.VideoCaptureType item in list)
            {
                // graphic_capture is listed only when GraphicCaptureSupport returns 1, so the list
                // can hold one item fewer than the enum.
                if (item == IScreenCapture.VideoCaptureType.graphic_capture)
                {
                    if (IScreenCapture.GraphicCaptureSupport() == 1)
                    {
                        captureTypeIndex.Items.Add(item);
                    }
                }
                else
                {
                    captureTypeIndex.Items.Add(item);
                }
            }

            // A stored index that no longer fits the list, for example 2 when only two items were
            // added, is reset to 0 in Config itself before it is selected.
            if (MainWindow.Config.monitorCaptureType >= captureTypeIndex.Items.Count)
            {
                MainWindow.Config.monitorCaptureType = 0;
            }

            captureTypeIndex.SelectedIndex = MainWindow.Config.monitorCaptureType;
        }

        private void LoadMuxType()
        {
            var list = Enum.GetValues(typeof(IScreenCapture.OutputType));
            foreach (IScreenCapture.OutputType item in list)
            {
                muxTypeIndex.Items.Add(item);
            }
            
            muxTypeIndex.SelectedIndex = MainWindow.Config.muxType;

            // OnMuxTypeChanged is not attached yet, so the visibility for the initial mux is set
            // here. The file-type list shows only for file output, and the URL bar shows for any
            // other output.
            fileTypeIndex.Visibility = MainWindow.Config.muxType == (int)IScreenCapture.OutputType.file ? Visibility.Visible : Visibility.Hidden;
            urlBar.Visibility = MainWindow.Config.muxType == (int)IScreenCapture.OutputType.file ? Visibility.Hidden : Visibility.Visible;
        }

        /// <summary>
        /// 文件封装格式
        /// </summary>
        public enum FileFormat
        {
            /// <summary>
            /// Config.fileType holds the position in this list, so this member order fixes the
            /// index each format gets.
            /// </summary>
            mkv,
            mp4,
            flv
        };

        private void LoadFileType()
        {
            var list = Enum.GetValues(typeof(FileFormat));
            foreach (FileFormat item in list)
            {
                fileTypeIndex.Items.Add(item);
            }

            fileTypeIndex.SelectedIndex = MainWindow.Config.fileType;
        }

        private void OnFrameRateChanged(object sender, TextChangedEventArgs e)
        {
            var textBox = (TextBox)sender;
            // Text that does not parse, such as an empty box, leaves Config unchanged.
            if (int.TryParse(textBox.Text, out int value))
            {
                // Encoder indices 0 and 2 allow up to 60, and any other encoder allows up to 30.
                // For example, typing 75 with index 1 sets the text to 30. That assignment raises
                // TextChanged again, and the nested call parses 30, stores it and stops, because
                // 30 is not above the cap.
                var max = ((encodeTypeIndex.SelectedIndex == 0 || encodeTypeIndex.SelectedIndex == 2) ? MAX_FRAME_RATE : 30);
                if (value > max)
                {
                    value = max;
                    textBox.Text = value.ToString();
                }

                MainWindow.Config.frameRate = value;
            }
        }

        private void OnBitRateChanged(object sender, TextChangedEventArgs e)
        {
            var textBox = (TextBox)sender;
            if (int.TryParse(textBox.Text, out int value))
            {
                // Setting the capped text re-enters this handler once, and that pass stores
                // MAX_BITRATE.
                if (value > MAX_BITRATE)
                {
                    value = MAX_BITRATE;
                    textBox.Text = value.ToString();
                }

                MainWindow.Config.bitRate = value;
            }
        }

        private void OnGopSizeChanged(object sender, TextChangedEventArgs e)
        {
            var textBox = (TextBox)sender;
            if (int.TryParse(textBox.Text, out int value))
            {
                if (value > MAX_GOPSIZE)
                {
                    value = MAX_GOPSIZE;
                    textBox.Text = value.ToString();
                }

                MainWindow.Config.gopSize = value;
            }
        }

        private void OnUrlChanged(object sender, TextChangedEventArgs e)
        {
            var textBox = (TextBox)sender;
            // The trimmed text is UTF-8 encoded and only its first 256 bytes are kept. A 300-byte
            // URL passes 256 bytes to SetUrl, and a 20-byte one passes all 20. The stored URL is
            // cleared before the new bytes are set.
            var value = textBox.Text.Trim();
            MainWindow.ClearUrl();
            byte[] inputData = Encoding.UTF8.GetBytes(value);
            var length = 256;
            if (inputData.Length < length)
            {
                length = inputData.Length;
            }
            byte[] data = new byte[length];
            Buffer.BlockCopy(inputData, 0, data, 0, length);
            MainWindow.SetUrl(data);
        }

        private void OnEncodeTypeChanged(object sender, SelectionChangedEventArgs e)
        {
            var comboBox = (ComboBox)sender;
            MainWindow.Config.encodeType = comboBox.SelectedIndex;

            // Any encoder other than indices 0 and 2 re-clamps the current frame rate to 30 at
            // once, as OnFrameRateChanged does, without waiting for the next edit of the box.
            if (comboBox.SelectedIndex != 0 && comboBox.SelectedIndex != 2)
            {
                if (int.TryParse(frameRate.Text, out int value))
                {
                    var max = 30;
                    if (value > max)
                    {
                        value = max;
                        frameRate.Text = value.ToString();
                    }
                }
            }
        }

        private void OnCaptureTypeChanged(object sender, SelectionChangedEventArgs e)
        {
            var comboBox = (ComboBox)sender;
            MainWindow.Config.monitorCaptureType = comboBox.SelectedIndex;
        }

        private void OnMuxTypeChanged(object sender, SelectionChangedEventArgs e)
        {
            var comboBox = (ComboBox)sender;
            MainWindow.Config.muxType = comboBox.SelectedIndex;

            fileTypeIndex.Visibility = MainWindow.Config.muxType == (int)IScreenCapture.OutputType.file ? Visibility.Visible : Visibility.Hidden;
            urlBar.Visibility = MainWindow.Config.muxType == (int)IScreenCapture.OutputType.file ? Visibility.Hidden : Visibility.Visible;
            // Reloading the URL box from MainWindow raises OnUrlChanged when the text differs,
            // which writes the value back in trimmed and truncated form.
            url.Text = MainWindow.GetUrl();
        }

        private void OnFileTypeChanged(object sender, SelectionChangedEventArgs e)
        {
            var comboBox = (ComboBox)sender;
            MainWindow.Config.fileType = comboBox.SelectedIndex;
        }

        private void OnClosed(object sender, EventArgs e)
        {
            // Detaches change handlers that the constructor attached.
            frameRate.TextChanged -= OnFrameRateChanged;
            bitRate.TextChanged -= OnBitRateChanged;
            url.TextChanged -= OnUrlChanged;
            encodeTypeIndex.SelectionChanged -= OnEncodeTypeChanged;
            captureTypeIndex.SelectionChanged -= OnCaptureTypeChanged;

            muxTypeIndex.SelectionChanged -= OnMuxTypeChanged;
            fileTypeIndex.SelectionChanged -= OnFileTypeChanged;
        }

        private void OnPreviewTextInputInt(object sender, TextCompositionEventArgs e)
        {
            // Marking the event handled drops the typed text, so any input containing a character
            // outside 0-9 is blocked. For example, "7" passes and "7." does not.
            e.Handled = Regex.IsMatch(e.Text, @"[^0-9]+");
        }
    }
}
