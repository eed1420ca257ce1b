/*
 * Room maintenance dialog for the company with the highest ID in the company table. On load it
 * fills _dt with all of that company's rooms through the shared adapter _sda and binds the table
 * to the grid. The register button first checks an administrator name and password. It then
 * optionally inserts a new visible room, writes Visible flags edited in the grid back through
 * _sda.Update, and reloads the grid. So _sda and _dt must hold the loaded rooms before the
 * register button is used.
 */
namespace RoomReservationSystem
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// wRoom.xaml の相互作用ロジック
    /// </summary>
    public partial class wRoom : Window
    {
        /// <summary>
        /// CompanyIDプロパティのバックフィールド
        /// </summary>
        private int _CompanyID = -1;

        /// <summary>
        /// _sdaプロパティのバックフィールド
        /// </summary>
        private SqlDataAdapter _sda = new SqlDataAdapter();

        /// <summary>
        /// dtプロパティのバックフィールド
        /// </summary>
        private DataTable _dt = new DataTable();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public wRoom()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 登録ボタンイベントハンドラ
        /// </summary>
        /// <param name="sender">オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void btnRegist_Click(object sender, RoutedEventArgs e)
        {
            // The window stays disabled while working. Each return path in this method re-enables
            // it, the last one through finally.
            this.IsEnabled = false;
            if (CheckUser() == false)
            {
                this.IsEnabled = true;
                return;
            }


            String s = RoomReservationSystem.Properties.Settings.Default.ConnectionString;
            // A blank room name skips the insert but still runs the update and reload, so the
            // button also saves Visible edits on their own.
            if (txtRoomName.Text.Trim().Length > 0)
            {
                try
                {
                    using (SqlConnection cnn = new SqlConnection(s))
                    {
                        using (SqlCommand cmd = new SqlCommand())
                        {
                            cmd.Connection = cnn;

                            SqlParameter sp1 = new SqlParameter("p1", _CompanyID);
                            SqlParameter sp2 = new SqlParameter("p2", txtRoomName.Text.Trim());

                            cmd.CommandText = "INSERT INTO " + RoomReservationSystem.Properties.Resources.CONST_TBL_ROOM + "(CompanyID, RoomName, Visible) VALUES(@p1, @p2, 1)";

                            cmd.Parameters.Clear();
                            cmd.Parameters.Add(sp1);
                            cmd.Parameters.Add(sp2);

                            // ExecuteNonQuery needs an open connection, while the adapter calls
                            // below open their own.
                            cnn.Open();
                            cmd.ExecuteNonQuery();
                            cnn.Close();
                        }
                    }
                }
                catch (Exception ex)
                {
                    ConstLibrary.ShowErrorMessage(ex.Message, "");
                    this.IsEnabled = true;
                    // A failed insert stops before the update, so grid edits are not saved either.
                    return;
                }
            }

            try
            {
                using (SqlConnection cnn = new SqlConnection(s))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = cnn;

                        cmd.CommandText = "UPDATE " + RoomReservationSystem.Properties.Resources.CONST_TBL_ROOM + " SET Visible = @p4 WHERE ID = @p5";

                        cmd.Parameters.Clear();
                        // These parameters take their values from each row's Visible and ID source
                        // columns rather than a fixed value, so one command serves every row.
                        SqlParameter sp4 = new SqlParameter("p4", SqlDbType.Bit, 1, "Visible");
                        SqlParameter sp5 = new SqlParameter("p5", SqlDbType.Int, 4, "ID");

                        cmd.Parameters.Add(sp4);
                        cmd.Parameters.Add(sp5);

                        _sda.UpdateCommand = cmd;
                        // Update runs the UPDATE once per modified row in _dt and does nothing for
                        // unchanged rows. It runs on a new connection, so the room inserted above
                        // is already stored even if this step fails.
                        _sda.Update(_dt);
                        // Cleared so that this command, reused next as the select, no longer stays
                        // attached as the adapter's update command.
                        _sda.UpdateCommand = null;


                        // Fill appends rows, so without this clear every room would appear twice.
                        // The grid is unbound during the reload and rebound afterwards, so a newly
                        // inserted room shows.
                        _dt.Rows.Clear();
                        dgRoom.ItemsSource = null;
                        // All rooms are loaded here, hidden ones too, so their Visible flag can be
                        // switched back on.
                        cmd.CommandText = "SELECT * FROM " + RoomReservationSystem.Properties.Resources.CONST_TBL_ROOM + " WHERE CompanyID = @p3";
                        cmd.Parameters.Clear();
                        SqlParameter sp3 = new SqlParameter("p3", _CompanyID);
                        cmd.Parameters.Add(sp3);
                        _sda.SelectCommand = cmd;
                        _sda.Fill(_dt);
                        dgRoom.ItemsSource = _dt.DefaultView;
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

            // Reached only when the update and reload succeed, because the catch returns first.
            ConstLibrary.ShowInfoMessage("登録されました。", "");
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
        /// ウインドウ読み込みイベントハンドラ
        /// </summary>
        /// <param name="sender">オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            String s = RoomReservationSystem.Properties.Settings.Default.ConnectionString;

            try
            {
                using (SqlConnection cnn = new SqlConnection(s))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        SqlDataAdapter sda = new SqlDataAdapter();
                        DataTable dt = new DataTable();
                        cmd.Connection = cnn;

                        // The company used is simply the one with the largest ID.
                        cmd.CommandText = "SELECT ID FROM " + RoomReservationSystem.Properties.Resources.CONST_TBL_COMPANY + " WHERE ID IN (SELECT MAX(ID) FROM " + RoomReservationSystem.Properties.Resources.CONST_TBL_COMPANY + ")";

                        sda.SelectCommand = cmd;
                        sda.Fill(dt);
                        if (dt.Rows.Count > 0)
                        {
                            _CompanyID = int.Parse(dt.Rows[0][0].ToString());
                        }
                        else
                        {
                            // With no company row, the grid stays unbound and _CompanyID stays -1.
                            ConstLibrary.ShowErrorMessage("設定より会社名を登録してください。", "");
                            return;
                        }

                        dt.Rows.Clear();
                        dt.Columns.Clear();

                        cmd.CommandText = "SELECT * FROM " + RoomReservationSystem.Properties.Resources.CONST_TBL_ROOM + " WHERE CompanyID = @p1";
                        SqlParameter sp = new SqlParameter("p1", _CompanyID);
                        cmd.Parameters.Add(sp);

                        _sda.SelectCommand = cmd;
                        // The room query runs through the field adapter, which keeps it as
                        // SelectCommand. btnRegist_Click replaces it when it reloads.
                        _sda.Fill(_dt);

                        dgRoom.ItemsSource = _dt.DefaultView;

                    }
                }
            }
            catch (Exception ex)
            {
                ConstLibrary.ShowErrorMessage(ex.Message, "");
            }

        }

        /// <summary>
        /// CheckUserメソッド
        /// </summary>
        /// <returns>true:OK false:NG</returns>
        private Boolean CheckUser()
        {
            String s = RoomReservationSystem.Properties.Settings.Default.ConnectionString;

            if (txtAdminName.Text.Trim().Length == 0)
            {
                ConstLibrary.ShowErrorMessage("管理者名が入力されていません。", "");
                return false;
            }

            SqlDataAdapter sda = new SqlDataAdapter();
            DataTable dt = new DataTable();

            try
            {
                using (SqlConnection cnn = new SqlConnection(s))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = cnn;

                        // Only members of this company flagged AdminFlag = 1 with exactly the
                        // typed name are fetched. The name is sent untrimmed, although the
                        // emptiness check above trims it.
                        cmd.CommandText = "SELECT Password FROM " + RoomReservationSystem.Properties.Resources.CONST_TBL_MEMBER + " WHERE CompanyID = @p1 AND Name = @p2 AND AdminFlag = 1";

                        SqlParameter sp1 = new SqlParameter("p1", _CompanyID);
                        SqlParameter sp2 = new SqlParameter("p2", txtAdminName.Text);

                        cmd.Parameters.Add(sp1);
                        cmd.Parameters.Add(sp2);
                        sda.SelectCommand = cmd;
                        sda.Fill(dt);
                    }
                }

                // ConstLibrary.VerifyPassword receives the entered password and the fetched
                // Password rows and decides the result. An unknown name gives it an empty table.
                if (ConstLibrary.VerifyPassword(pbAdminPassword.Password, dt) == false)
                {
                    ConstLibrary.ShowErrorMessage("管理者名または管理者パスワードが違います。", "");
                    return false;
                }
            }
            catch (Exception ex)
            {
                ConstLibrary.ShowErrorMessage(ex.Message, "");
                // Any database error is reported and counts as a failed check.
                return false;
            }

            return true;
        }
    }
}
