/*
 * Draws one room's 24-hour timeline on the main window's canvas and places a colored rectangle for
 * each reservation that falls on the displayed date. The constructor adds the bar, the room-name
 * label and the hour grid once. Update is called after Data is set and replaces only the
 * reservation rectangles. Minutes map to pixels at BAR_WIDTH / 1440, which is 0.5 px per minute.
 * Clicking a rectangle opens the edit dialog for its row and then asks the window to rebuild every
 * bar.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Input;

namespace RoomReservationSystem
{

    public class TimeBar
    {
        private MainWindow ownerWin;

        private List<Line> lineHour = new List<Line>();
        private List<Label> lblHour = new List<Label>();
        private Label lblRoomName = new Label();
        private DataRow[] _data;
        private Rectangle _rectBar;

        private int _id = -1;
        private string _RoomName = "";
        /// <summary>
        /// Copied from the window at construction; Update compares reservation dates against it.
        /// </summary>
        public DateTime _date = DateTime.Today;
        /// <summary>
        /// Tracks the rectangles this bar added, so Update can remove exactly those from the shared
        /// canvas.
        /// </summary>
        private List<Rectangle> _rectData = new List<Rectangle>();

        public TimeBar(MainWindow w,Double top)
        {
            ownerWin = w;

            _date = w.Date;
            _rectBar = new Rectangle();
            _rectBar.Fill = Brushes.LightYellow;
            _rectBar.Height = ConstLibrary.BAR_HEIGHT;
            _rectBar.Width = ConstLibrary.BAR_WIDTH;
            _rectBar.Stroke = Brushes.Black;



            ownerWin.cvsRoot.Children.Add(_rectBar);
            _rectBar.Margin = new Thickness(ConstLibrary.LEFT_RECTANGLE, top, 0, 0);

            lblRoomName.Foreground = Brushes.Blue;
            lblRoomName.Content = "";
            ownerWin.cvsRoot.Children.Add(lblRoomName);
            lblRoomName.SetValue(Canvas.LeftProperty, ConstLibrary.LEFT_ROOM_NAME);
            lblRoomName.SetValue(Canvas.TopProperty, top + ConstLibrary.HOUR_LABEL_ADJUST);

            // The 25 lines mark hours 0 through 24, so the last one lands on the bar's right edge
            // at 70 + 24 × 30 = 790.
            for (int i = 0; i < 25; i++)
            {
                lineHour.Add(new Line());
                lblHour.Add(new Label());
            }
            DoubleCollection dash = new DoubleCollection();
            dash.Add(3);
            dash.Add(1.5);
            Label _lbl = null;
            for (int i = 0; i < 25; i++)
            {
                // Even hours get a taller line that starts 30 px above the bar, plus a label; hour
                // 4 sits at x = 190, with its label at 175 so it is centered. Odd hours only span
                // the bar.
                if (i % 2 == 0)
                {
                    lineHour[i].Y1 = top - ConstLibrary.GAP_LINE;
                    lineHour[i].Y2 = lineHour[i].Y1 + ConstLibrary.HEIGHT_LINE;

                    _lbl = lblHour[i];
                    _lbl.Content = i.ToString() + "時";
                    ownerWin.cvsRoot.Children.Add(_lbl);
                    _lbl.SetValue(Canvas.TopProperty, top - ConstLibrary.TOP_RECTANGLE);
                    _lbl.SetValue(Canvas.LeftProperty, ConstLibrary.LEFT_RECTANGLE + i * ConstLibrary.GAP_LINE - 15.0);
                }
                else
                {
                    lineHour[i].Y1 = top;
                    lineHour[i].Y2 = lineHour[i].Y1 + ConstLibrary.BAR_HEIGHT;
                }
                lineHour[i].X1 = ConstLibrary.LEFT_RECTANGLE + i * ConstLibrary.GAP_LINE;
                lineHour[i].X2 = lineHour[i].X1;


                lineHour[i].StrokeDashArray = dash;
                lineHour[i].Stroke = Brushes.Gray;

                ownerWin.cvsRoot.Children.Add(lineHour[i]);
            }
        }

        /// <summary>
        /// 再描画する。
        /// </summary>
        public void Update()
        {
            // 既に描写している部分を削除する
            for (int i = 0; i < _rectData.Count; i++)
            {
                // Removal has to happen before the list is cleared, or the old rectangles would
                // stay on the canvas.
                ownerWin.cvsRoot.Children.Remove(_rectData[i]);
            }
            _rectData.Clear();
            

            Rectangle r = null;
            double l = 0;

            // 部屋データを検索する

            try
            {
                DateTime reserveDate,reserveTime,timeSpan;
                int startMinute = 0,differenceSpanMinute = 0;
                bool _check = false;
                
                ReservationData _rd = null;
                // Data must be set before this is called; a null array throws here and is reported
                // by the catch below.
                for (int i = 0; i < _data.Length; i++)
                {
                    _check = false;

                    reserveDate = DateTime.Parse(_data[i]["ReservationDate"].ToString());
                    // Time-only values parse onto today's date, so the spans below measure them
                    // against today's 23:59 and midnight.
                    reserveTime = DateTime.Parse(_data[i]["ReservationTime"].ToString());
                    timeSpan = DateTime.Parse(_data[i]["TimeSpan"].ToString());

                    // A row from the day before is drawn only if its duration is longer than the
                    // minutes left before 23:59. For a 22:00 start lasting 03:00, ts is 119 and
                    // ts2 is 180, so the rectangle starts at 0 and covers 61 minutes, 30.5 px
                    // wide.
                    if (reserveDate.Date == _date.AddDays(-1).Date)
                    {
                        // 前日の場合
                        TimeSpan ts = DateTime.Parse(DateTime.Today.Date.ToShortDateString() + " 23:59:00") - reserveTime;
                        TimeSpan ts2 = timeSpan - DateTime.Parse(DateTime.Today.Date.ToShortDateString() + " 00:00:00");

                        if (ts.TotalMinutes < ts2.TotalMinutes)
                        {
                            _check = true;
                            startMinute = 0;
                            differenceSpanMinute = (int)(ts2.TotalMinutes - ts.TotalMinutes);
                        }
                        else
                        {
                            // A previous-day row that ends before midnight leaves _check false and
                            // gets no rectangle.
                            startMinute = -1;
                            differenceSpanMinute = -1;
                        }
                    }
                    else if (reserveDate.Date == _date.Date)
                    {
                        _check = true;
                        TimeSpan ts = DateTime.Parse(DateTime.Today.Date.ToShortDateString() + " 23:59:00") - reserveTime;
                        TimeSpan ts2 = timeSpan - DateTime.Parse(DateTime.Today.Date.ToShortDateString() + " 00:00:00");

                        // A same-day booking that runs past 23:59 is clipped: a 23:00 start
                        // lasting 02:00 gives a start of 1380 and a width of 59 minutes.
                        if (ts.TotalMinutes < ts2.TotalMinutes)
                        {
                            startMinute = reserveTime.Hour * 60 + reserveTime.Minute;
                            differenceSpanMinute = (int)ts.TotalMinutes;
                        }
                        else
                        {
                            // -1 marks the ordinary case; the start and length are filled in from
                            // the row further down.
                            startMinute = -1;
                            differenceSpanMinute = -1;
                        }
                        
                    }
                    

                    // Rows dated neither this day nor the day before also skip drawing.
                    if(_check){

                        // 描写するための矩形（四角）を生成
                        r = new Rectangle();
                        r.Focusable = true;
                        r.MouseLeftButtonDown += Rectangle_MouseLeftButtonDown;

                        _rd = new ReservationData();
                        _rd._dr = _data[i];

                        // The tag carries the row to the click handler and on to the edit dialog.
                        r.Tag = _rd;

                        r.Height = this._rectBar.Height;

                        // スタート地点の計算を行う
                        double startHour;

                        // 前日含めた予約時間を求める
                        if (startMinute < 0)
                        {
                            // In the ordinary case a 10:00 start becomes 600 minutes, placed 300
                            // px into the bar.
                            startMinute = reserveTime.Hour * 60 + reserveTime.Minute;
                        }
                        else
                        {
                            if (reserveDate.Date != _date.Date)
                                startMinute = 0;
                        }
                        
                        startHour = ConstLibrary.BAR_WIDTH * startMinute / (60.0 * 24);

                        r.Margin = new System.Windows.Thickness(this._rectBar.Margin.Left + startHour, this._rectBar.Margin.Top, 0.0, 0.0);
                        
                        if (differenceSpanMinute < 0)
                        {
                            differenceSpanMinute = timeSpan.Hour * 60 + timeSpan.Minute;
                        }

                        // A 01:30 span gives 90 minutes, which is 45 px wide.
                        l = ConstLibrary.BAR_WIDTH * differenceSpanMinute / (60.0 * 24);

                        r.Width = l;
                        
                        SolidColorBrush b = new SolidColorBrush();
                        // A ColorName that is not a Colors name throws, and the catch then stops
                        // drawing the remaining rows.
                        b.Color = ConstLibrary.GetColor(_data[i]["ColorName"].ToString());
                        
                        r.Fill = b;
                        ownerWin.cvsRoot.Children.Add(r);
                        _rectData.Add(r);
                    }
                }
            }
            catch (Exception ex)
            {
                // Rectangles added before the failure stay on the canvas.
                ConstLibrary.ShowErrorMessage(ex.Message, "");
            }
        }

        private void Rectangle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Rectangle r = (Rectangle)sender;

            ReservationData rd = (ReservationData)r.Tag;
            wUpdate wn = new wUpdate();
            wn.Tag = rd;
            // The dialog is modal, so the reload runs after it closes; the reload rebuilds all
            // bars, replacing this one.
            wn.ShowDialog();

            this.ownerWin.Reload(sender, new RoutedEventArgs());
        }

        

        public int RoomID
        {
            get
            {
                return this._id;
            }
            set
            {
                // 部屋が削除された時は、マイナスの値が入ってくる
                if (value >= 0)
                    _id = value;
            }
        }

        public string RoomName
        {
            get
            {
                return this._RoomName;
            }
            set
            {
                this._RoomName = value;

                // 部屋名が7文字以上であれば強制的に改行する
                if (value.Length > 7)
                {
                    // An 8-character name is split into its first 7 characters, a line break, then
                    // the rest.
                    lblRoomName.Content = value.Substring(0, 7) + "\n" + value.Substring(7);
                }
                else
                {
                    lblRoomName.Content = value;
                }
            }
        }

        /// <summary>
        /// 日付を取得する。
        /// </summary>
        public DateTime Date
        {
            get
            {
                return _date;
            }
        }

        /// <summary>
        /// Holds this room's rows only, as filtered by the window; Update reads ReservationDate,
        /// ReservationTime, TimeSpan and ColorName from them.
        /// </summary>
        public DataRow[] Data
        {
            get
            {
                return this._data;
            }
            set
            {
                this._data = value;
            }
        }
    }

    /// <summary>
    /// Wraps a row so it can travel in a rectangle's Tag to the edit dialog.
    /// </summary>
    public class ReservationData
    {
        public DataRow _dr;
    }
}
