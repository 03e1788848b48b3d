/*
 * The main window shares the settings and the stream address through static members, opening the
 * settings dialog modally and the streaming window without blocking.
 */
using System.Collections.Generic;
using System.Text;
using System.Windows;

namespace SCRecorder
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        public static LocalConfig Config;

        // The stream address, kept as the UTF-8 bytes that SettingPanel hands over.
        private static readonly List<byte> url = new List<byte>();

        public MainWindow()
        {
            InitializeComponent();
        }

        public static string GetUrl()
        {
            return Encoding.UTF8.GetString(url.ToArray());
        }

        public static void ClearUrl()
        {
            url.Clear();
        }

        /// <summary>
        /// Appends rather than replaces, so ClearUrl must come first; otherwise setting "a" then
        /// "b" makes GetUrl return "ab".
        /// </summary>
        public static void SetUrl(byte[] data)
        {
            url.AddRange(data);
        }

        private void OnSettingClick(object sender, RoutedEventArgs e)
        {
            new SettingPanel { Owner = this }.ShowDialog();
        }

        private void OnStreamClick(object sender, RoutedEventArgs e)
        {
            new WinScreenStream().Show();
        }
    }
}
