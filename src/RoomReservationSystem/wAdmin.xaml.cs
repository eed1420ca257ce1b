/*
 * Registers an administrator account for the company that the owning startup window has selected.
 * The company ID is copied from the owner when the window loads. Registration checks the trimmed
 * name, hashes the password and inserts a member row with the admin flag set to 1. The window
 * stays disabled while this runs and is enabled again on every exit path.
 */
namespace RoomReservationSystem
{
    using System;
    using System.Data.SqlClient;
    using System.Windows;

    /// <summary>
    /// wAdmin.xaml の相互作用ロジック
    /// </summary>
    public partial class wAdmin : Window
    {
        /// <summary>
        /// CompanyIDプロパティのバックフィールド
        /// </summary>
        private int _CompanyID = -1;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public wAdmin()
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
            // The owner must be a wStartup, or the cast yields null and reading CompanyID throws;
            // until this runs the field holds -1.
            _CompanyID = (Owner as wStartup).CompanyID;
        }

        /// <summary>
        /// 登録ボタンイベントハンドラ
        /// </summary>
        /// <param name="sender">オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void btnRegist_Click(object sender, RoutedEventArgs e)
        {
            // Disabling the window blocks a second click during the insert, so each return path
            // must enable it again.
            this.IsEnabled = false;
            // A name of only spaces trims to length 0 and is rejected; the password is not checked
            // here.
            if (txtAdminName.Text.Trim().Length == 0)
            {
                ConstLibrary.ShowErrorMessage("管理者名が入力されていません。", "");
                this.IsEnabled = true;
                return;
            }

            String s = RoomReservationSystem.Properties.Settings.Default.ConnectionString;

            try
            {
                using (SqlConnection cnn = new SqlConnection(s))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = cnn;

                        // The table name comes from a resource string and is concatenated into the
                        // SQL, while the values go through @p1 to @p3.
                        cmd.CommandText = "INSERT INTO " + RoomReservationSystem.Properties.Resources.CONST_TBL_MEMBER + "(CompanyID, Name, Password, AdminFlag) VALUES(@p1, @p2, @p3, 1)";

                        SqlParameter sp1 = new SqlParameter("p1", _CompanyID);
                        SqlParameter sp2 = new SqlParameter("p2", txtAdminName.Text.Trim());
                        SqlParameter sp3 = new SqlParameter("p3", ConstLibrary.HashPassword(pbAdminPassword.Password));

                        cmd.Parameters.Add(sp1);
                        cmd.Parameters.Add(sp2);
                        cmd.Parameters.Add(sp3);

                        cnn.Open();
                        cmd.ExecuteNonQuery();
                        cnn.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                ConstLibrary.ShowErrorMessage(ex.Message, "");
                // The finally block still enables the window before this return, and the success
                // message is skipped.
                return;
            }
            finally
            {
                this.IsEnabled = true;
            }

            // Reached only when the insert did not throw.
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
    }
}
