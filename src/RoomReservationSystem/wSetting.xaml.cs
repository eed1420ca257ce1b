/*
 * Window for editing the stored database connection string and optionally adding a company record.
 * On load it shows the saved connection string. On register it saves the trimmed string to user
 * settings, then, if a company name was typed, inserts that name through a new connection opened
 * with the string just saved.
 */
namespace RoomReservationSystem
{
    using System;
    using System.Data.SqlClient;
    using System.Windows;

    /// <summary>
    /// wSetting.xaml の相互作用ロジック
    /// </summary>
    public partial class wSetting : Window
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public wSetting()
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
            // The text box starts with the currently saved value, so the user edits it rather than
            // retyping it.
            txtConnectionString.Text = RoomReservationSystem.Properties.Settings.Default.ConnectionString;
        }

        /// <summary>
        /// 登録ボタンイベントハンドラ
        /// </summary>
        /// <param name="sender">オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void btnRegist_Click(object sender, RoutedEventArgs e)
        {
            // The window is disabled while the work runs so it cannot be clicked again, and every
            // exit path below turns it back on.
            this.IsEnabled = false;
            String s = txtConnectionString.Text.Trim();
            // Input that is empty or only whitespace is rejected, and nothing is saved.
            if (s.Length == 0)
            {
                ConstLibrary.ShowErrorMessage("接続文字列が入力されていません。", "");
                this.IsEnabled = true;
                return;
            }

            // The settings are saved before the insert runs, so a failed insert still leaves the
            // new connection string stored.
            RoomReservationSystem.Properties.Settings.Default.ConnectionString = s;
            RoomReservationSystem.Properties.Settings.Default.Save();

            // The company name is optional: if it is blank, the database step is skipped and the
            // handler goes straight to the success message.
            if (txtCompanyName.Text.Trim().Length > 0)
            {
                try
                {
                    using (SqlConnection cnn = new SqlConnection(s))
                    {
                        using (SqlCommand cmd = new SqlCommand())
                        {
                            cmd.Connection = cnn;

                            cmd.CommandText = "INSERT INTO " + RoomReservationSystem.Properties.Resources.CONST_TBL_COMPANY + "(CompanyName) VALUES(@p1)";

                            // The trimmed name is sent as a parameter rather than joined into the
                            // SQL text, while the table name comes from the resources.
                            SqlParameter sp1 = new SqlParameter("p1", txtCompanyName.Text.Trim());
                            cmd.Parameters.Add(sp1);

                            cnn.Open();
                            cmd.ExecuteNonQuery();
                            cnn.Close();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // On any error the message is shown and the dialog stays open, but the
                    // connection string saved above is kept.
                    ConstLibrary.ShowErrorMessage(ex.Message, "");
                    this.IsEnabled = true;
                    return;
                }
            }

            this.IsEnabled = true;
            ConstLibrary.ShowInfoMessage("登録されました。", "");
            // Setting DialogResult to true closes the window and makes ShowDialog return true.
            this.DialogResult = true;
        }

        /// <summary>
        /// 閉じるボタンイベントハンドラ
        /// </summary>
        /// <param name="sender">オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Closing without setting DialogResult makes ShowDialog return false.
            Close();
        }
    }
}
