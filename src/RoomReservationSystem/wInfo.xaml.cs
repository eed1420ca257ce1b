namespace RoomReservationSystem
{
    using System.Reflection;
    using System.Windows;

    /// <summary>
    /// wInfo.xaml の相互作用ロジック
    /// </summary>
    public partial class wInfo : Window
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public wInfo()
        {
            InitializeComponent();
        }

        /// <summary>
        /// ウインドウ読み込みイベントハンドラ
        /// </summary>
        /// <param name="sender">オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Reads this assembly's version number in its four-part form:
            // major.minor.build.revision.
            lblVersion.Content = "バージョン " + Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        /// <summary>
        /// 閉じるボタンイベントハンドラ
        /// </summary>
        /// <param name="sender">オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
