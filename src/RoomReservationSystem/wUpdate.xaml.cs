/*
 * A window for editing or deleting one existing room reservation. On load it reads the reservation
 * row passed in through Tag. It fills the room list from the database for that row's company and
 * copies the row's values into the date, time, duration, color and password fields. Update
 * validates the input, runs the caller check, rejects overlaps with other reservations in the same
 * room and then rewrites the row. Delete runs only the caller check and removes the row. _id and
 * _CompanyID, set during load, are used as keys by every later query.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Data;
using System.Data.SqlClient;

namespace RoomReservationSystem
{
    /// <summary>
    /// wUpdate.xaml の相互作用ロジック
    /// </summary>
    public partial class wUpdate : Window
    {
        /// <summary>
        /// Rooms of the reservation's company (ID, RoomName), used as the room combo box's item
        /// source, so it must live as long as the window.
        /// </summary>
        private DataTable _dt = new DataTable();
        /// <summary>
        /// Both keys stay -1 if the room query in Window_Loaded fails, because that method returns
        /// before assigning them.
        /// </summary>
        private int _id = -1;
        private int _CompanyID = -1;

        public wUpdate()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Tag must hold a ReservationData before the window loads, otherwise the cast throws; its
        /// _dr is read by column name throughout.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ReservationData d = (ReservationData)Tag;

            //部屋コンボボックスへの値設定
            cbColor.ItemsSource = typeof(Colors).GetProperties();
            string ls_conn = RoomReservationSystem.Properties.Settings.Default.ConnectionString;
            SqlDataAdapter sda = new SqlDataAdapter();

            try
            {
                using (SqlConnection conn = new SqlConnection(ls_conn))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = conn;
                        // Only visible rooms of the same company are offered, ordered by ID.
                        cmd.CommandText = "SELECT ID, RoomName FROM " + Properties.Resources.CONST_TBL_ROOM + " WHERE CompanyID = @p1 AND Visible = 1 ORDER BY ID";

                        SqlParameter p1 = new SqlParameter("p1", d._dr["CompanyID"].ToString());

                        cmd.Parameters.Add(p1);

                        sda.SelectCommand = cmd;
                        // Fill opens and closes the connection itself, so no explicit Open is
                        // needed here.
                        sda.Fill(_dt);
                    }
                }
            }
            catch (Exception ex)
            {
                // Returning here skips all field population, leaving the form empty.
                ConstLibrary.ShowErrorMessage(ex.Message, "");
                return;
            }



            cbRoomName.ItemsSource = _dt.DefaultView;
            cbRoomName.DisplayMemberPath = "RoomName";          // 表示する値
            // With this path SelectedValue yields the room ID, which btnUpdate_Click parses as the
            // new RoomID.
            cbRoomName.SelectedValuePath = "ID";                // コンボボックスから取得する値


            _CompanyID = int.Parse(d._dr["CompanyID"].ToString());
            _id = int.Parse(d._dr["ID"].ToString());
            txtLeader.Text = d._dr["LeaderName"].ToString();
            pbDelete.Password = d._dr["DeletePassword"].ToString();

            string[] str;
            // Stored times have seconds, so only hour and minute are kept; "09:30:00" becomes
            // "09:30". A value without a colon would make str[1] throw.
            str = d._dr["ReservationTime"].ToString().Split(':');
            txtTime.Text = str[0] + ":" + str[1];
            str = d._dr["TimeSpan"].ToString().Split(':');
            txtTimeSpan.Text = str[0] + ":" + str[1];
            // txtDate, which btnUpdate_Click uses as the date, is only written by
            // calReservation_SelectedDatesChanged.
            calReservationDate.SelectedDate = DateTime.Parse(d._dr["ReservationDate"].ToString());
            cbColor.Text = d._dr["ColorName"].ToString();
            cbRoomName.SelectedValue = d._dr["RoomID"].ToString();

            // Color items are PropertyInfo objects whose ToString reads like
            // "System.Windows.Media.Color Red", so the second space-separated part is the color
            // name compared with ColorName; if none matches, the selection from setting Text above
            // is kept.
            for (int i = 0; i < cbColor.Items.Count; i++)
            {
                str = cbColor.Items[i].ToString().Split(' ');
                if (str[1] == d._dr["ColorName"].ToString())
                {
                    cbColor.SelectedIndex = i;
                    break;
                }
            }

        }
        private void calReservation_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            if (calReservationDate.SelectedDate != null)
            {
                // In this format "/" is replaced by the current culture's date separator, so the
                // text depends on the machine's culture.
                txtDate.Text = calReservationDate.SelectedDate.Value.ToString("yyyy/MM/dd");
            }
        }
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            // Disabling the window blocks repeat clicks while the checks and queries run; early
            // returns re-enable it by hand, and the finally block covers every path inside the
            // try.
            IsEnabled = false;

            //入力データチェック
            if (CheckUserInputData() == false) {
                IsEnabled = true;
                return;
            }

            //入力ユーザチェック
            if (CheckUser() == false)
            {
                IsEnabled = true;
                return;
            }


            // Parsing is safe here because CheckUserInputData has already rejected an empty room
            // selection.
            int li_RoomID = int.Parse(cbRoomName.SelectedValue.ToString());


            string ls_conn = RoomReservationSystem.Properties.Settings.Default.ConnectionString;

            try
            {
                // DB接続・処理
                using (SqlConnection conn = new SqlConnection(ls_conn))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        SqlDataAdapter sda = new SqlDataAdapter();
                        DataTable dt = new DataTable();
                        // Start moment as date text, a space and "HH:mm", compared in SQL with
                        // each stored date and time joined the same way.
                        string ls_RevTime = txtDate.Text + " " + txtTime.Text;

                        //予約時間の重複チェック
                        cmd.Connection = conn;
                        // Two rows overlap when each starts before the other ends. The first
                        // condition checks that the new start is before the existing end, and the
                        // second that the existing start is before the new end. Example: existing
                        // 10:00 for 1:00 and new 10:30 for 0:30 give 30 < 60 and -30 < 30, so it
                        // is a conflict; a new start of 11:00 gives 60 < 60, false, so
                        // back-to-back bookings pass. ID <> @p5 keeps the reservation from
                        // clashing with itself.
                        cmd.CommandText = @"SELECT * FROM " + Properties.Resources.CONST_TBL_RESERVATION_LIST +
                                          @" WHERE DATEDIFF(mi, CAST(ReservationDate AS nvarchar) + ' ' + CAST(ReservationTime AS nvarchar),@p1)" +
                                          @"  < DATEPART(hour,TimeSpan) * 60 + DATEPART(minute, TimeSpan)" +
                                          @" AND DATEDIFF(mi, @p1, CAST(ReservationDate AS nvarchar) + ' ' + CAST(ReservationTime AS nvarchar))" +
                                          @" < DATEPART(hour,@p2) * 60 + DATEPART(minute, @p2)" +
                                          @" AND CompanyID = @p3 AND RoomID = @p4 AND ID <> @p5";

                        SqlParameter p1 = new SqlParameter("p1", ls_RevTime);
                        SqlParameter p2 = new SqlParameter("p2", txtTimeSpan.Text);

                        SqlParameter p3 = new SqlParameter("p3", _CompanyID);
                        SqlParameter p4 = new SqlParameter("p4", li_RoomID);
                        SqlParameter p5 = new SqlParameter("p5", _id);

                        cmd.Parameters.Add(p1);
                        cmd.Parameters.Add(p2);
                        cmd.Parameters.Add(p3);
                        cmd.Parameters.Add(p4);
                        cmd.Parameters.Add(p5);

                        sda.SelectCommand = cmd;
                        sda.Fill(dt);
                        if (dt.Rows.Count > 0)
                        {
                            ConstLibrary.ShowErrorMessage("予約時間が重なっている件数が、" + dt.Rows.Count.ToString() + "件あります。", "");
                            // This return still passes through finally, which re-enables the
                            // window.
                            return;
                        }

                        //修正処理
                        cmd.Connection = conn;
                        cmd.CommandText = @"UPDATE " + Properties.Resources.CONST_TBL_RESERVATION_LIST +
                                          @" SET RoomID = @p1, ReservationDate = @p2, ReservationTime = @p3, TimeSpan = @p4, ColorName = @p5" +
                                          @" WHERE ID = @p6";

                        p1 = new SqlParameter("p1", li_RoomID);
                        p2 = new SqlParameter("p2", txtDate.Text);
                        p3 = new SqlParameter("p3", txtTime.Text);
                        p4 = new SqlParameter("p4", txtTimeSpan.Text);

                        // Same split as in Window_Loaded, so the stored ColorName is the bare
                        // color property name.
                        string[] str = cbColor.SelectedValue.ToString().Split(' ');
                        p5 = new SqlParameter("p5", str[1]);

                        // Only room, date, time, duration and color are rewritten; leader name and
                        // passwords are left as stored.
                        SqlParameter p6 = new SqlParameter("p6", _id);

                        cmd.Parameters.Clear();
                        cmd.Parameters.Add(p1);
                        cmd.Parameters.Add(p2);
                        cmd.Parameters.Add(p3);
                        cmd.Parameters.Add(p4);
                        cmd.Parameters.Add(p5);
                        cmd.Parameters.Add(p6);

                        // DB登録処理
                        conn.Open();
                        cmd.ExecuteNonQuery();
                        conn.Close();

                        ConstLibrary.ShowInfoMessage("変更できました。", "");
                    }
                }
            }
            catch (Exception ex)
            {
                ConstLibrary.ShowErrorMessage("更新できませんでした。\n\n" + ex.Message, "");
                return;
            }
            finally
            {
                IsEnabled = true;
            }

        }

        /// <summary>
        /// Deletion is keyed only by _id and needs only CheckUser, not CheckUserInputData.
        /// </summary>
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            IsEnabled = false;

            //入力ユーザチェック
            if (CheckUser() == false)
            {
                IsEnabled = true;
                return;
            }

            string ls_conn = RoomReservationSystem.Properties.Settings.Default.ConnectionString;

            try
            {
                // DB接続・処理
                using (SqlConnection conn = new SqlConnection(ls_conn))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = conn;
                        cmd.CommandText = @"DELETE FROM " + Properties.Resources.CONST_TBL_RESERVATION_LIST + @" WHERE ID = @p1";

                        SqlParameter p1 = new SqlParameter("p1", _id);
                        cmd.Parameters.Add(p1);


                        // DB削除処理
                        conn.Open();
                        cmd.ExecuteNonQuery();
                        conn.Close();

                        ConstLibrary.ShowInfoMessage("削除されました。", "");
                    }
                }
            }
            catch (Exception ex)
            {
                ConstLibrary.ShowErrorMessage("削除できませんでした。\n\n" + ex.Message, "");
                return;
            }
            finally
            {
                IsEnabled = true;

            }

            // Reached only after a successful delete, because the catch block returns; the window
            // closes so the removed reservation is no longer shown.
            Close();

        }

        /// <summary>
        /// Times must have the form "H:M" with hour 0–23 and minute 0–59. Parts after a second
        /// colon are ignored, so "9:5:99" passes as 9:05. The duration must also not be 0:00, which
        /// caps a booking at 23:59. The date itself is not checked here.
        /// </summary>
        private bool CheckUserInputData()
        {

            //部屋名チェック
            if (cbRoomName.SelectedIndex == -1)
            {
                ConstLibrary.ShowErrorMessage("部屋名が選択されていません。", "");
                return false;
            }

            //色チェック
            if (cbColor.SelectedIndex == -1)
            {
                ConstLibrary.ShowErrorMessage("色が選択されていません。", "");
                return false;
            }


            //開始時間チェック
            int li_H = -1;
            int li_M = -1;

            if (txtTime.Text.Length == 0)
            {
                ConstLibrary.ShowErrorMessage("開始時間が無効な値です。", "");
                return false;
            }
            string[] ary = txtTime.Text.Split(':');
            // A text without a colon gives a single part and is rejected before ary[1] is read.
            if (ary.Length < 2 || ! int.TryParse(ary[0], out li_H)) 
            {
                ConstLibrary.ShowErrorMessage("開始時間が無効な値です。", "");
                return false;
            }
            if (li_H < 0 || li_H > 23)
            {
                ConstLibrary.ShowErrorMessage("開始時間が無効な値です。", "");
                return false;
            }

            if (! int.TryParse(ary[1], out li_M)) 
            {
                ConstLibrary.ShowErrorMessage("開始時間が無効な値です。", "");
                return false;
            }
            if (li_M < 0 || li_M > 59)
            {
                ConstLibrary.ShowErrorMessage("開始時間が無効な値です。", "");
                return false;
            }




            //予約時間チェック
            if (txtTimeSpan.Text.Length == 0)
            {
                ConstLibrary.ShowErrorMessage("予約時間が無効な値です。", "");
                return false;
            }
            ary = txtTimeSpan.Text.Split(':');
            if (ary.Length < 2 || !int.TryParse(ary[0], out li_H))
            {
                ConstLibrary.ShowErrorMessage("予約時間が無効な値です。", "");
                return false;
            }
            if (li_H < 0 || li_H > 23)
            {
                ConstLibrary.ShowErrorMessage("予約時間が無効な値です。", "");
                return false;
            }

            if (!int.TryParse(ary[1], out li_M))
            {
                ConstLibrary.ShowErrorMessage("予約時間が無効な値です。", "");
                return false;
            }
            if (li_M < 0 || li_M > 59)
            {
                ConstLibrary.ShowErrorMessage("予約時間が無効な値です。", "");
                return false;
            }

            // A zero duration would match no overlap and create an empty booking, so it is refused
            // separately.
            if (li_H == 0 && li_M == 0)
            {
                ConstLibrary.ShowErrorMessage("予約時間が0分です。", "");
                return false;
            }



            return true;
        }
        /// <summary>
        /// With no admin name entered, the password box filled from the row's DeletePassword must
        /// equal the confirmation box, so a user proves ownership by retyping that password. With
        /// an admin name, the entered admin password is checked against that member's stored
        /// password within the same company.
        /// </summary>
        private bool CheckUser()
        {
            string ls_conn = RoomReservationSystem.Properties.Settings.Default.ConnectionString;

            if (txtAdmin.Text.Trim().Length == 0)
            {
                // Example: the stored password "abc" loaded into pbDelete with "abc" typed in
                // pbConfirm passes; a blank confirmation fails unless the stored password is also
                // blank.
                if (pbDelete.Password != pbConfirm.Password)
                {
                    ConstLibrary.ShowErrorMessage("登録パスワードと確認パスワードが一致しませんでした。", "");
                    return false;
                }
            }
            else
            {
                SqlDataAdapter sda = new SqlDataAdapter();
                DataTable dt = new DataTable();
                try
                {
                    using (SqlConnection conn = new SqlConnection(ls_conn))
                    {
                        using (SqlCommand cmd = new SqlCommand())
                        {
                            cmd.Connection = conn;
                            // Only members flagged as admin in the reservation's own company are
                            // fetched; an unknown name yields an empty table.
                            cmd.CommandText = @"SELECT Password FROM " + Properties.Resources.CONST_TBL_MEMBER + @" WHERE CompanyID = @p1 AND Name = @p2 AND AdminFlag = 1";

                            SqlParameter p1 = new SqlParameter("p1", _CompanyID);
                            SqlParameter p2 = new SqlParameter("p2", txtAdmin.Text);

                            cmd.Parameters.Add(p1);
                            cmd.Parameters.Add(p2);

                            sda.SelectCommand = cmd;
                            sda.Fill(dt);
                        }
                    }
                    // Both a wrong name and a wrong password lead to the same message.
                    if (ConstLibrary.VerifyPassword(pbAdminPassword.Password, dt) == false)
                    { 
                        ConstLibrary.ShowErrorMessage("管理者名または管理者パスワードが違います。","");
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    // A database error counts as a failed check, so the update or delete does not
                    // proceed.
                    ConstLibrary.ShowErrorMessage(ex.Message,"");
                    return false;
                }

            }

            return true;
        }
    }
}
