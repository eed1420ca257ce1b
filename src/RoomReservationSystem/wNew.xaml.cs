/*
 * Dialog for booking a room. On load it takes the company ID and date from its owning MainWindow.
 * It lists that company's visible rooms in one combo box and all named Colors properties in
 * another. The calendar writes the chosen day into txtDate, and the color combo shows a preview of
 * the chosen color. The insert button validates the room, leader name, color, start time and
 * duration, then asks the database for existing bookings of that room that overlap the new slot,
 * and inserts a row only if there are none.
 */
namespace RoomReservationSystem
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    /// <summary>
    /// wNew.xaml の相互作用ロジック
    /// </summary>
    public partial class wNew : Window
    {
        /// <summary>
        /// dtプロパティのバックフィールド
        /// </summary>
        private DataTable _dt = new DataTable();

        /// <summary>
        /// CompanyIDプロパティのバックフィールド
        /// </summary>
        private int _CompanyID = -1;

        /// <summary>
        /// Dateプロパティのバックフィールド
        /// </summary>
        private DateTime _date = DateTime.Today;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public wNew()
        {
            InitializeComponent();
        }

        /// <summary>
        /// ウインドウが読み込まれたときのイベントハンドラ
        /// </summary>
        /// <param name="sender">オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SqlDataAdapter sda = new SqlDataAdapter();
            // The dialog has to be opened with a MainWindow as Owner, since CompanyID and Date are
            // read from it right away.
            MainWindow MainWindow = (MainWindow)Owner;
            _CompanyID = MainWindow.CompanyID;
            _date = MainWindow.Date;
            calReservationDate.SelectedDate = _date;
            String s = RoomReservationSystem.Properties.Settings.Default.ConnectionString;

            try
            {
                using (SqlConnection cnn = new SqlConnection(s))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = cnn;

                        // Only this company's rooms flagged Visible are offered, and ordering by
                        // ID keeps the list order stable each time the dialog opens.
                        cmd.CommandText = "SELECT ID, RoomName FROM " + RoomReservationSystem.Properties.Resources.CONST_TBL_ROOM + " WHERE CompanyID = @p1 AND Visible = 1 ORDER BY ID";

                        SqlParameter sp = new SqlParameter("p1", _CompanyID);
                        cmd.Parameters.Add(sp);

                        sda.SelectCommand = cmd;
                        // Fill opens and closes the connection itself, so no explicit Open is
                        // needed here.
                        sda.Fill(_dt);
                    }
                }
            }
            catch (Exception ex)
            {
                // On failure the return skips binding the room combo and also loading the color
                // list.
                ConstLibrary.ShowErrorMessage(ex.Message, "");
                return;
            }

            cbRoomName.ItemsSource = _dt.DefaultView;
            cbRoomName.DisplayMemberPath = "RoomName";
            // SelectedValue yields the room's ID column, which btnInsert_Click parses as an int.
            cbRoomName.SelectedValuePath = "ID";

            // Each item is the PropertyInfo of a static Colors property. Its ToString gives the
            // type and the property name separated by a space, e.g. "System.Windows.Media.Color
            // Red", which is why the handlers split on ' ' and take element 1.
            cbColor.ItemsSource = typeof(Colors).GetProperties();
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

        /// <summary>
        /// 登録ボタンイベントハンドラ
        /// </summary>
        /// <param name="sender">オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void btnInsert_Click(object sender, RoutedEventArgs e)
        {
            // The window stays disabled while the insert runs, so the button can't be pressed
            // twice. Every validation branch below re-enables it before returning.
            this.IsEnabled = false;
            if (cbRoomName.SelectedIndex == -1)
            {
                ConstLibrary.ShowErrorMessage("部屋が選択されていません。", "");
                this.IsEnabled = true;
                return;
            }

            if (txtLeader.Text.Trim().Length == 0)
            {
                ConstLibrary.ShowErrorMessage("代表者名が入力されていません。", "");
                this.IsEnabled = true;
                return;
            }


            if (cbColor.SelectedIndex == -1)
            {
                ConstLibrary.ShowErrorMessage("色が選択されていません。", "");
                this.IsEnabled = true;
                return;
            }

            int h = -1;
            int m = -1;

            if (txtTime.Text.Length == 0)
            {
                ConstLibrary.ShowErrorMessage("開始時間が無効な値です。", "");
                this.IsEnabled = true;
                return;
            }

            // A non-empty text split on ':' yields at least one element, so index 0 exists. Parts
            // after the second are ignored, so "9:30:15" is read as hour 9, minute 30.
            String[] strTimeArray = txtTime.Text.Split(':');

            if (int.TryParse(strTimeArray[0], out h) == false)
            {
                ConstLibrary.ShowErrorMessage("開始時間が無効な値です。", "");
                this.IsEnabled = true;
                return;
            }

            if (h < 0 || h > 23)
            {
                ConstLibrary.ShowErrorMessage("開始時間が無効な値です。", "");
                this.IsEnabled = true;
                return;
            }

            // The length check comes first, so text without a colon such as "9" is rejected
            // instead of indexing past the end of the array.
            if (strTimeArray.Length < 2 || int.TryParse(strTimeArray[1], out m) == false)
            {
                ConstLibrary.ShowErrorMessage("開始時間が無効な値です。", "");
                this.IsEnabled = true;
                return;
            }

            if (m < 0 || m > 59)
            {
                ConstLibrary.ShowErrorMessage("開始時間が無効な値です。", "");
                this.IsEnabled = true;
                return;
            }

            if (txtTimeSpan.Text.Length == 0)
            {
                ConstLibrary.ShowErrorMessage("予約時間が無効な値です。", "");
                this.IsEnabled = true;
                return;
            }

            // The duration uses the same hour:minute form, capped at 23:59. From here on, h and m
            // are reused and hold the duration.
            String[] strTimeSpanArray = txtTimeSpan.Text.Split(':');

            if (int.TryParse(strTimeSpanArray[0], out h) == false)
            {
                ConstLibrary.ShowErrorMessage("予約時間が無効な値です。", "");
                this.IsEnabled = true;
                return;
            }

            if (h < 0 || h > 23)
            {
                ConstLibrary.ShowErrorMessage("予約時間が無効な値です。", "");
                this.IsEnabled = true;
                return;
            }

            if (strTimeSpanArray.Length < 2 || int.TryParse(strTimeSpanArray[1], out m) == false)
            {
                ConstLibrary.ShowErrorMessage("予約時間が無効な値です。", "");
                this.IsEnabled = true;
                return;
            }

            if (m < 0 || m > 59)
            {
                ConstLibrary.ShowErrorMessage("予約時間が無効な値です。", "");
                this.IsEnabled = true;
                return;
            }

            // "0:00" passes the range checks but would book nothing, so it is refused. By the same
            // rule "1:30" means 90 minutes.
            if (h == 0 && m == 0)
            {
                ConstLibrary.ShowErrorMessage("予約時間が0分です。", "");
                this.IsEnabled = true;
                return;
            }




            SqlDataAdapter sda = new SqlDataAdapter();
            DataTable dt = new DataTable();
            String s = RoomReservationSystem.Properties.Settings.Default.ConnectionString;
            // The start is sent as text that joins the calendar's date string and the typed time
            // for SQL Server to convert. A value it cannot convert raises an exception that the
            // catch below reports.
            String sDateTime = txtDate.Text + " " + txtTime.Text;
            // The SelectedIndex check above guarantees a selection here, and SelectedValue is the
            // room's ID column.
            int selectedValue = int.Parse(cbRoomName.SelectedValue.ToString());


            try
            {
                using (SqlConnection cnn = new SqlConnection(s))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = cnn;
                        // A row conflicts when the new start falls less than the existing duration
                        // after the existing start, and the existing start falls less than the new
                        // duration after the new start. Example: existing 10:00 for 1:00 and new
                        // 10:30 for 0:30 gives 30 < 60 and -30 < 30, a conflict. A new start at
                        // 11:00 gives 60 < 60, false, so back-to-back bookings are allowed.
                        cmd.CommandText = "SELECT * FROM " + RoomReservationSystem.Properties.Resources.CONST_TBL_RESERVATION_LIST + " WHERE DATEDIFF(mi, CAST(ReservationDate AS nvarchar) + ' ' + CAST(ReservationTime AS nvarchar),@p1)  < DATEPART(hour,TimeSpan) * 60 + DATEPART(minute, TimeSpan) AND DATEDIFF(mi, @p1, CAST(ReservationDate AS nvarchar) + ' ' + CAST(ReservationTime AS nvarchar)) < DATEPART(hour,@p2) * 60 + DATEPART(minute, @p2) AND CompanyID = @p3 AND RoomID = @p4";

                        SqlParameter sp1 = new SqlParameter("p1", sDateTime);
                        SqlParameter sp2 = new SqlParameter("p2", txtTimeSpan.Text);
                        SqlParameter sp3 = new SqlParameter("p3", _CompanyID);
                        SqlParameter sp4 = new SqlParameter("p4", selectedValue);

                        cmd.Parameters.Add(sp1);
                        cmd.Parameters.Add(sp2);
                        cmd.Parameters.Add(sp3);
                        cmd.Parameters.Add(sp4);

                        sda.SelectCommand = cmd;
                        sda.Fill(dt);

                        if (dt.Rows.Count > 0)
                        {
                            ConstLibrary.ShowErrorMessage("予約時間が重なっている件数が、" + dt.Rows.Count.ToString() + "件あります。", "");
                            // Returning inside the try still runs the finally block, which
                            // re-enables the window.
                            return;
                        }

                        // The same command is reused. Its parameters are cleared below because the
                        // names p1 to p4 now carry different values.
                        cmd.CommandText = "INSERT INTO " + RoomReservationSystem.Properties.Resources.CONST_TBL_RESERVATION_LIST + "(CompanyID, LeaderName, DeletePassword, RoomID, ReservationDate, ReservationTime, TimeSpan, ColorName) VALUES(@p1,@p2,@p3,@p4,@p5,@p6,@p7,@p8)";
                        sp1 = new SqlParameter("p1", _CompanyID);
                        sp2 = new SqlParameter("p2", txtLeader.Text.Trim());
                        sp3 = new SqlParameter("p3", pbDelete.Password);
                        sp4 = new SqlParameter("p4", selectedValue);
                        SqlParameter sp5 = new SqlParameter("p5", txtDate.Text);
                        SqlParameter sp6 = new SqlParameter("p6", txtTime.Text);
                        SqlParameter sp7 = new SqlParameter("p7", txtTimeSpan.Text);
                        // The color name is element 1 of the PropertyInfo text, the same value the
                        // preview uses.
                        String[] Values = cbColor.SelectedValue.ToString().Split(' ');
                        SqlParameter sp8 = new SqlParameter("p8", Values[1]);

                        cmd.Parameters.Clear();
                        cmd.Parameters.Add(sp1);
                        cmd.Parameters.Add(sp2);
                        cmd.Parameters.Add(sp3);
                        cmd.Parameters.Add(sp4);
                        cmd.Parameters.Add(sp5);
                        cmd.Parameters.Add(sp6);
                        cmd.Parameters.Add(sp7);
                        cmd.Parameters.Add(sp8);
                        // Unlike Fill, ExecuteNonQuery needs an open connection, hence the
                        // explicit Open.
                        cnn.Open();
                        cmd.ExecuteNonQuery();
                        cnn.Close();

                        ConstLibrary.ShowInfoMessage("部屋は予約されました。", "");
                    }
                }
            }
            catch (Exception ex)
            {
                ConstLibrary.ShowErrorMessage(ex.Message, "");
                return;
            }
            finally
            {
                this.IsEnabled = true;
            }
        }

        private void cbColor_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (cbColor.SelectedIndex != -1)
            {
                String[] Values = cbColor.SelectedValue.ToString().Split(' ');
                // Values[1] is the Colors property name, which ConstLibrary.GetColor turns into
                // the Color for the preview label.
                lblSelectedColor.Background = new SolidColorBrush(ConstLibrary.GetColor(Values[1]));
            }
        }

        private void calReservation_SelectedDatesChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {

            if (calReservationDate.SelectedDate != null)
            {
                // This text is what the overlap check and the insert send as the date. In a custom
                // format string, '/' is replaced by the current culture's date separator.
                txtDate.Text = calReservationDate.SelectedDate.Value.ToString("yyyy/MM/dd");
            }
        }
    }
}
