/*
 * Builds the one-day view of room reservations for a company. On load it reads the date and
 * company from the owning startup window, queries the visible rooms and the reservations that
 * touch that date, and stacks one TimeBar per room on the canvas. The same reservation table also
 * feeds the list grid. Closing the new-reservation dialog, or editing through a bar, calls Reload,
 * which runs the whole load again and redraws from scratch.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Windows;

namespace RoomReservationSystem
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        public List<TimeBar> tb = new List<TimeBar>();
        public SqlDataAdapter sda = new SqlDataAdapter();
        private DataTable _dt = new DataTable();
        /// <summary>
        /// Stays -1 until Window_Loaded has run.
        /// </summary>
        private int _CompanyID = -1;
        private DateTime _date = DateTime.Today;

        public MainWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Clearing first lets Reload reuse this method without old rows or shapes piling up
            // under the new ones.
            _dt.Clear();
            cvsRoot.Children.Clear();
            dgList.ItemsSource = null;

            DataTable dt_room = new DataTable();
            TimeBar _timebar = null;

            // Owner must be a wStartup; otherwise the cast yields null and this line throws.
            _date = (Owner as wStartup).Date;

            int CompanyID = (Owner as wStartup).CompanyID;
            _CompanyID = CompanyID;
            try
            {
                using (SqlConnection cn = new SqlConnection(Properties.Settings.Default.ConnectionString))
                {
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = cn;
                        
                        // 会社IDを指定した部屋情報を取得する
                        cmd.CommandText = "SELECT * FROM " + Properties.Resources.CONST_TBL_ROOM + " WHERE CompanyID = @p1 AND Visible = 1";
                        SqlParameter prm1 = new SqlParameter("p1", CompanyID);
                        cmd.Parameters.Add(prm1);
                        sda.SelectCommand = cmd;
                        sda.Fill(dt_room);

                        // 会社IDと日付を指定し、情報を取得する
                        cmd.CommandText = "SELECT TRL.ID, TRL.CompanyID, LeaderName, DeletePassword, RoomID, " 
                            + "CONVERT(nvarchar, ReservationDate, 111) AS ReservationDate, ReservationTime, TimeSpan, ColorName, TR.RoomName FROM "
                            + Properties.Resources.CONST_TBL_RESERVATION_LIST + " AS TRL RIGHT OUTER JOIN " + Properties.Resources.CONST_TBL_ROOM + " AS TR ON TRL.RoomID = TR.ID "
                            + "WHERE TRL.CompanyID = @p1 AND TR.CompanyID = @p1 AND TR.Visible = 1 "
                            + " AND ("
                            + " ReservationDate = @p2 "
                            + " OR (ReservationDate = @p3 AND DATEDIFF(mi, CAST(@p3 AS nvarchar) + ' ' + CAST(ReservationTime AS nvarchar), CAST(@p2 AS nvarchar) + ' 00:00:00') < DATEPART(hour,TimeSpan) * 60 + DATEPART(minute, TimeSpan))"
                            + ") "
                            + " ORDER BY RoomID, ReservationTime";
                        // The second query reuses this command, so @p1 stays bound. @p2 is the
                        // selected date and @p3 the day before, both as yyyy/MM/dd text. A
                        // previous-day row is kept when the minutes from its start to midnight are
                        // fewer than its duration: a 22:00 start with a 03:00 span gives 120 <
                        // 180, so that row is included.
                        SqlParameter prm2 = new SqlParameter("p2", _date.ToString("yyyy/MM/dd"));
                        SqlParameter prm3 = new SqlParameter("p3", _date.AddDays(-1).ToString("yyyy/MM/dd"));
                        cmd.Parameters.Add(prm2);
                        cmd.Parameters.Add(prm3);
                        sda.SelectCommand = cmd;
                        sda.Fill(_dt);
                    }

                }
            }
            catch (Exception ex)
            {
                // On a database error nothing is drawn and the grid stays empty.
                ConstLibrary.ShowErrorMessage(ex.Message, "");
                return;
            }

            // キャンバスの大きさを決める
            cvsRoot.Height = dt_room.Rows.Count * ConstLibrary.TOTAL_BAR_HEIGHT;

            // Each room gets a 100 px band, matching the canvas height of rooms × 100, and its bar
            // starts 50 px down, so index 2 has its bar top at 250.
            for (int i = 0; i < dt_room.Rows.Count; i++)
            {
                // バーを作る
                _timebar = new TimeBar(this, i * ConstLibrary.TOTAL_BAR_HEIGHT + ConstLibrary.TOP_RECTANGLE);
                _timebar.RoomID = int.Parse(dt_room.Rows[i]["ID"].ToString());
                _timebar.RoomName = dt_room.Rows[i]["RoomName"].ToString();

                tb.Add(_timebar);

                

                // Rows are filtered by room so each bar draws only its own reservations; a room
                // with no rows keeps an empty bar.
                _timebar.Data = _dt.Select("RoomID = " + _timebar.RoomID.ToString());
                if (_timebar.Data.Length > 0)
                {
                    _timebar.Update();
                }
            }

            // The grid shows every fetched row, including those from the previous day.
            dgList.ItemsSource = _dt.DefaultView;
        }


        public DateTime Date
        {
            get
            {
                return this._date;
            }
        }

        /// <summary>
        /// 会社IDを取得する。
        /// </summary>
        public int CompanyID
        {
            get
            {
                return this._CompanyID;
            }
        }

        private void btnNew_Click(object sender, RoutedEventArgs e)
        {
            wNew wn = new wNew();
            wn.Owner = this;
            wn.ShowDialog();
            // ShowDialog blocks until the dialog closes, so the reload picks up whatever the
            // dialog saved.
            Reload(this, e);
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Public so that TimeBar can trigger a full rebuild after a reservation is edited.
        /// </summary>
        public void Reload(object sender, RoutedEventArgs e)
        {
            Window_Loaded(this, e);
        }
    }
}
