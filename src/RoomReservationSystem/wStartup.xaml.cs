/*
 * Start menu that opens the reservation, administration, room, settings and info windows.
 * GetCompanyID reads the connection string from settings and looks up the company with the highest
 * ID. It enables the admin, room and reservation buttons only when such a company is found, and it
 * runs on load and again after the settings dialog. The chosen calendar date, the company ID and
 * whether the last connection attempt worked are kept in fields and exposed as properties.
 */
namespace RoomReservationSystem
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// wStartup.xaml の相互作用ロジック
    /// </summary>
    public partial class wStartup : Window
    {
        /// <summary>
        /// Dateプロパティのバックフィールド
        /// </summary>
        private DateTime _date = DateTime.Today;

        /// <summary>
        /// CompanyIDプロパティのバックフィールド
        /// </summary>
        private int _CompanyID = -1;

        /// <summary>
        /// ValidConnectionString プロパティのバックフィールド
        /// </summary>
        private Boolean _ValidConnectionString = false;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public wStartup()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 予約ボタンイベントハンドラ
        /// </summary>
        /// <param name="sender">オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void btnReservation_Click(object sender, RoutedEventArgs e)
        {
            MainWindow MainWindow = new MainWindow();

            // The menu becomes Owner of the reservation window.
            MainWindow.Owner = this;
            MainWindow.ShowDialog();
        }

        /// <summary>
        /// 管理ボタンイベントハンドラ
        /// </summary>
        /// <param name="sender">オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void btnAdmin_Click(object sender, RoutedEventArgs e)
        {
            wAdmin wAdmin = new wAdmin();
            wAdmin.Owner = this;
            wAdmin.ShowDialog();
        }

        /// <summary>
        /// 設定ボタンイベントハンドラ
        /// </summary>
        /// <param name="sender">オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void btnCompany_Click(object sender, RoutedEventArgs e)
        {
            wSetting wSetting = new wSetting();
            wSetting.Owner = this;
            Boolean? c = wSetting.ShowDialog();
            // GetCompanyID is retried when the settings dialog returned true or the last
            // connection worked. Otherwise the buttons are left as they are.
            if ((c != null && c == true) || this.ValidConnectionString == true)
            {
                // The buttons are set here too, because GetCompanyID returns false on a failed
                // connection without changing them.
                if (GetCompanyID() == true)
                {
                    btnAdmin.IsEnabled = true;
                    btnRoom.IsEnabled = true;
                    btnReservation.IsEnabled = true;
                }
                else
                {
                    btnAdmin.IsEnabled = false;
                    btnRoom.IsEnabled = false;
                    btnReservation.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// ウインドウロードイベントハンドラ
        /// </summary>
        /// <param name="sender">オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The result is ignored. On load, the buttons change only when the query itself
            // completes.
            GetCompanyID();
        }

        /// <summary>
        /// 部屋ボタンイベントハンドラ
        /// </summary>
        /// <param name="sender">オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void btnRoom_Click(object sender, RoutedEventArgs e)
        {
            wRoom wRoom = new wRoom();
            // Opened without an Owner, unlike the reservation and admin windows.
            wRoom.ShowDialog();
        }

        private void calReservationDate_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            if (calReservationDate.SelectedDate != null)
            {
                // Stored in _date and readable through Date. A cleared selection keeps the
                // previous day.
                _date = calReservationDate.SelectedDate.Value;
            }
        }

        /// <summary>
        /// CompanyIDを設定するメソッド
        /// </summary>
        /// <returns>true:OK false:NG</returns>
        private Boolean GetCompanyID()
        {

            String s;

            // The indexer returns an object. The string is then checked for blank text, so an
            // unset connection skips the query entirely.
            s = Properties.Settings.Default["ConnectionString"].ToString();
            if (s != null && s.Trim().Length > 0)
            {
                SqlDataAdapter sda = new SqlDataAdapter();
                DataTable dt = new DataTable();

                try
                {
                    using (SqlConnection cnn = new SqlConnection(s))
                    {
                        using (SqlCommand cmd = new SqlCommand())
                        {
                            cmd.CommandText = "SELECT ID FROM " + RoomReservationSystem.Properties.Resources.CONST_TBL_COMPANY + " WHERE ID IN (SELECT MAX(ID) FROM " + RoomReservationSystem.Properties.Resources.CONST_TBL_COMPANY + " )";
                            cmd.Connection = cnn;

                            sda.SelectCommand = cmd;
                            // Fill opens the connection itself.
                            sda.Fill(dt);

                            if (dt.Rows.Count > 0)
                            {
                                _CompanyID = int.Parse(dt.Rows[0]["ID"].ToString());

                                btnAdmin.IsEnabled = true;
                                btnRoom.IsEnabled = true;
                                btnReservation.IsEnabled = true;
                            }
                            else
                            {
                                // Reset to -1 so that the return value below reports no company.
                                _CompanyID = -1;
                                btnAdmin.IsEnabled = false;
                                btnRoom.IsEnabled = false;
                                btnReservation.IsEnabled = false;
                            }

                            // Marks the connection as usable even when no company row exists.
                            // btnCompany_Click relies on this to retry after the settings change.
                            this.ValidConnectionString = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The failure also clears ValidConnectionString, so a later settings dialog
                    // closed without true will not retry.
                    ConstLibrary.ShowErrorMessage("SQL Serverへの接続情報がおかしくないかご確認ください。\n\n" + ex.Message, "");
                    this.ValidConnectionString = false;
                    return false;
                }
            }

            // With a blank connection string no query runs, and the result reflects whatever
            // _CompanyID held before (-1 initially).
            return _CompanyID != -1;
        }

        /// <summary>
        /// Dateプロパティのゲッター
        /// </summary>
        public DateTime Date
        {
            get
            {
                return _date;
            }
        }

        /// <summary>
        /// CompanyIDプロパティのゲッター
        /// </summary>
        public int CompanyID
        {
            get
            {
                return _CompanyID;
            }
        }

        /// <summary>
        /// ValidConnectionString プロパティ
        /// </summary>
        public Boolean ValidConnectionString
        {
            get {
                return _ValidConnectionString;
            }
            set
            {
                _ValidConnectionString = value;
            }
        }

        /// <summary>
        /// 閉じるボタンイベントハンドラ
        /// </summary>
        /// <param name="sender">オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// 情報ボタンイベントハンドラ
        /// </summary>
        /// <param name="sender">オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void btnInfo_Click(object sender, RoutedEventArgs e)
        {
            wInfo wInfo = new wInfo();
            wInfo.ShowDialog();
        }
    }
}
