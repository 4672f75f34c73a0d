/*
 * Plays a text file as a horizontally scrolling caption and mirrors the playback in a second
 * caption window. fileRead splits the Shift_JIS text into plain-text runs and <...> tags for
 * color, pause and italic, and adds one TextBlock per block to Canvas_string. timeCalc then lays
 * those blocks out, derives a scroll speed in pixels per millisecond from the words-per-minute
 * value and fills a cumulative end time for each block. During play, telop_disp turns stopwatch
 * time plus offsetTime into a scroll position. It runs on each rendered frame in frameInt mode, or
 * on a 100 ms timer beside a Storyboard animation in anime mode, and hands every call on to the
 * caption window. telopPlayState, the per-block arrays and offsetTime are shared by all handlers;
 * settings come from captionSetting.txt in the constructor and are written back on closing.
 */
using emanual.Wpf.Dialogs;
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Microsoft.Win32;

namespace caption3
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Selects how playback advances. With frameInt, telop_disp runs from
        /// CompositionTarget.Rendering and sets the scroll offset itself. With anime, it runs from
        /// dispatcherTimer while a Storyboard moves Canvas.Left, and the scroll offset is set only
        /// at pause blocks. comboBox_amine index 0 maps to frameInt and index 1 to anime.
        /// </summary>
        public enum motion
        {
            frameInt,
            anime
        }
        /// <summary>
        /// Started only by Button_play_Click when playing or resuming. Its Tick handler does work
        /// only in anime mode.
        /// </summary>
        public DispatcherTimer dispatcherTimer;
        /// <summary>
        /// Timer period in milliseconds, applied again on every play and resume.
        /// </summary>
        private int dispacherTimerInterval = 100;
        /// <summary>
        /// Measures play time only. It is stopped on pause and reset whenever the scroll handler
        /// recomputes offsetTime, so elapsed time is always read as sw.ElapsedMilliseconds plus
        /// offsetTime.
        /// </summary>
        public Stopwatch sw;
        private double scrollValue;  //移動する縦方向の距離
        /// <summary>
        /// Playback state shared by all handlers: 0 is stopped, 1 is playing and 2 is paused.
        /// telop_disp acts only in state 1, and ScrollViewer_string_ScrollChanged acts only in
        /// states 0 and 2.
        /// </summary>
        public int telopPlayState;
        /// <summary>
        /// Stays true for the whole constructor. This stops checkBox_dispMode_checked, raised when
        /// the settings file checks the box, from re-reading the caption text during construction.
        /// </summary>
        private bool startUp_f = true;
        private string telopText;

        /// <summary>
        /// Scroll speed in pixels per millisecond, derived in timeCalc. It converts between play
        /// time and horizontal offset in both directions.
        /// </summary>
        double scrollms;
        bool timeCalcFlag;

        /// <summary>
        /// Delimiters used by the word count in fileRead; see the worked example there.
        /// </summary>
        public char[] reserveChar = { ' ', ',', ';', ':', '>', '<', '.', '?', '/', '(', ')', '@', '!', '\'', '\"', '[', ']' };

        /// <summary>
        /// Set by fileRead from the plain-text blocks only. charNum counts every character of those
        /// blocks, spaces and delimiters included.
        /// </summary>
        private int charNum, wordNum;
        /// <summary>
        /// Blocks in file order; each element is either a plain-text run or one whole &lt;...&gt;
        /// tag. Index i here matches pauseTime[i], stringWidth[i], stringTime[i] and
        /// Canvas_string.Children[i + 1].
        /// </summary>
        private ArrayList stringArray = new ArrayList();
        /// <summary>
        /// Pause length in seconds for block i; it is nonzero only at &lt;P&gt; tags. All three
        /// per-block arrays have 10000 entries and are indexed by block number.
        /// </summary>
        private int[] pauseTime = new int[10000];
        /// <summary>
        /// Horizontal space each block takes on the canvas. It is the measured text width, 0 for
        /// blocks whose text is a single space (every tag block), and one viewport width for pause
        /// blocks.
        /// </summary>
        private double[] stringWidth = new double[10000];
        /// <summary>
        /// Cumulative time, in milliseconds, at which block i ends, with pauses included.
        /// telop_disp moves to the next block once elapsed time reaches this value.
        /// </summary>
        private double[] stringTime = new double[10000];     //時刻を表すのでX秒形式
        /// <summary>
        /// Sum of plain-text widths only. Pause gaps and the trailing viewport are left out, so the
        /// speed computed in timeCalc depends on the text alone.
        /// </summary>
        private double totalStringWidth;
        /// <summary>
        /// Total play time including pauses. timeCalc leaves it in seconds, and every
        /// remaining-time label relies on that unit.
        /// </summary>
        private double totalStringTime;
        /// <summary>
        /// Last elapsed time seen at a non-pause block. It is not updated during a pause, which
        /// holds the scroll position still there.
        /// </summary>
        private long telop_time;
        /// <summary>
        /// Block currently being played. It is set to 0 on play and is re-derived by
        /// ScrollViewer_string_ScrollChanged from a manual scroll position.
        /// </summary>
        private int telop_index;
        /// <summary>
        /// Milliseconds of pauses already passed. It is subtracted from elapsed time so that the
        /// scroll offset reflects scrolling time only.
        /// </summary>
        private double pauseTimeMillisec;
        /// <summary>
        /// Milliseconds added to the stopwatch reading. It is zero on a fresh start and is set by
        /// ScrollViewer_string_ScrollChanged from a manual or paused scroll position.
        /// </summary>
        public double offsetTime;
        /// <summary>
        /// Style given to each new TextBlock. &lt;I&gt; and &lt;N&gt; tags change its FontStyle
        /// while fileRead runs; the font dialog copies the other properties from TextBlock_string.
        /// </summary>
        public ToolFont font = new ToolFont();
        /// <summary>
        /// True only inside ScrollViewer_string_SizeChanged. It tells timeCalc to redo the layout
        /// without rebuilding the animation.
        /// </summary>
        private bool windowSizeFlag = false;
        /// <summary>
        /// A relative name, so it resolves against the process's current directory both when read
        /// in the constructor and when written in save_setting_file.
        /// </summary>
        string settingFileName = "captionSetting.txt";
        string settingText;
        /// <summary>
        /// Holds the single DoubleAnimation built by timeCalc in anime mode. Its desired frame rate
        /// comes from TextBox_FrameRate.
        /// </summary>
        Storyboard storyboard = new Storyboard();
        /// <summary>
        /// Kept in step with comboBox_amine by its handler, by window_rendered and by the
        /// constructor. Every playback path branches on it.
        /// </summary>
        public motion motionSelect;

        DoubleAnimation animation;

        /// <summary>
        /// Second window showing the same caption. This window calls its timeCalc, fileRead and
        /// telop_disp, and drives its storyboard and scroll viewer directly.
        /// </summary>
        public captionWindow cw;

        public MainWindow()
        {
            // The timer, the stopwatch and the field-initialized storyboard all exist before
            // InitializeComponent. Handlers that use them, such as TextBox_FrameRate_TextChanged,
            // therefore find them in place if they are raised while the controls are being
            // created.
            dispatcherTimer = new DispatcherTimer(DispatcherPriority.Normal)
            {
                Interval = new TimeSpan(0, 0, 0, 0, dispacherTimerInterval)
            };
            dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
            dispatcherTimer.Stop();

            sw = new Stopwatch();

            InitializeComponent();

            // Show followed by Hide creates the caption window without leaving it on screen.
            // checkBox_windowSeparation_checked shows it later.
            cw = new captionWindow(this);
            cw.Show();
            cw.Hide();

            // TextBlock_string, defined in the window's markup, supplies the default font for the
            // caption blocks.
            font.FontFamily = TextBlock_string.FontFamily;
            font.FontSize = TextBlock_string.FontSize;
            font.FontWeight = TextBlock_string.FontWeight;
            font.FontStyle = TextBlock_string.FontStyle;
            font.FontStretch = TextBlock_string.FontStretch;

            ScrollViewer_string.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            // Rendering fires once for every frame the UI renders; the handler does work only in
            // frameInt mode.
            CompositionTarget.Rendering += CompositionTarget_Rendering;

            // Runs window_rendered once the content is first rendered, when the frame-rate
            // controls are loaded and their visibility can be set.
            ContentRendered += (s, e) => window_rendered();

            // Uses the frame rate from the markup. window_rendered applies the rate again after
            // the settings may have changed it.
            Timeline.SetDesiredFrameRate(storyboard, int.Parse(TextBox_FrameRate.Text));

            //設定ファイル読み込み
            try
            {
                // Registering CodePagesEncodingProvider makes code page 932 (Shift_JIS) available;
                // the settings file is read in that encoding.
                Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                Encoding tmpEnc;
                tmpEnc = Encoding.GetEncoding(932);
                string tmpString;

                if (File.Exists(settingFileName))
                {
                    settingText = File.ReadAllText(settingFileName, tmpEnc);
                    // Only the text from the header onward is parsed. Without the header the file
                    // is ignored and the markup defaults stay.
                    if (settingText.IndexOf("字幕テロップソフトパラメータ:") != -1)
                    {
                        tmpString = settingText.Substring(settingText.IndexOf("字幕テロップソフトパラメータ:"));
                        settingText = settingText.Remove(settingText.IndexOf("字幕テロップソフトパラメータ:"));

                        // Each pass skips past the next CRLF (the header line on the first pass),
                        // takes the text up to the comma as the key, and the text up to the
                        // following CRLF as the value. For example, "header\r\n幅,800\r\n" yields
                        // key 幅 and value 800 on the first pass. On the final pass no comma or
                        // CRLF remains, so key and value keep their previous values and the last
                        // entry is applied once more before index -1 ends the loop.
                        int index = 0;
                        string keyString = "";
                        string valueString = "";

                        while (index != -1)
                        {
                            index = tmpString.IndexOf("\r\n");
                            if (index != -1)
                            {
                                tmpString = tmpString.Substring(index + 2);
                            }
                            index = tmpString.IndexOf(",");

                            if (index != -1)
                            {
                                keyString = tmpString.Substring(0, index);
                            }
                            if (index != -1)
                            {
                                tmpString = tmpString.Substring(index + 1);
                            }

                            index = tmpString.IndexOf("\r\n");

                            if (index != -1)
                            {
                                valueString = tmpString.Substring(0, index);
                            }

                            switch (keyString)
                            {
                                case "幅":
                                    // Any Parse failure throws into the catch below, which deletes
                                    // the settings file. One bad value therefore discards all
                                    // saved settings for the next start.
                                    this.Width = double.Parse(valueString);
                                    break;
                                case "高さ":
                                    this.Height = double.Parse(valueString);
                                    break;
                                case "左":
                                    this.Left = double.Parse(valueString);
                                    break;
                                case "上":
                                    this.Top = double.Parse(valueString);
                                    break;

                                case "速さ(単語/分)ラジオボタン":
                                    // The checked radio button decides which speed box is
                                    // editable; timeCalc derives the other box from it.
                                    radioButton_veloWord.IsChecked = bool.Parse(valueString);
                                    if (radioButton_veloWord.IsChecked == true)
                                    {
                                        TextBox_veloWord.IsReadOnly = false;
                                        TextBox_veloWord.IsEnabled = true;
                                        TextBox_veloChar.IsReadOnly = true;
                                        TextBox_veloChar.IsEnabled = false;
                                    }
                                    else
                                    {
                                        TextBox_veloWord.IsReadOnly = true;
                                        TextBox_veloWord.IsEnabled = false;
                                        TextBox_veloChar.IsReadOnly = false;
                                        TextBox_veloChar.IsEnabled = true;
                                    }
                                    break;
                                case "速さ(単語/分)値":
                                    TextBox_veloWord.Text = valueString;
                                    // double.Parse accepts the text "NaN", which is replaced by
                                    // 100 here. Other non-numeric text throws and ends up in the
                                    // catch.
                                    if (double.IsNaN(double.Parse(TextBox_veloWord.Text)))
                                    {
                                        TextBox_veloWord.Text = "100";
                                    }
                                    break;

                                case "速さ(文字/分)ラジオボタン":
                                    radioButton_veloChar.IsChecked = bool.Parse(valueString);
                                    if (radioButton_veloChar.IsChecked == true)
                                    {
                                        TextBox_veloWord.IsReadOnly = true;
                                        TextBox_veloWord.IsEnabled = false;
                                        TextBox_veloChar.IsReadOnly = false;
                                        TextBox_veloChar.IsEnabled = true;
                                    }
                                    else
                                    {
                                        TextBox_veloWord.IsReadOnly = false;
                                        TextBox_veloWord.IsEnabled = true;
                                        TextBox_veloChar.IsReadOnly = true;
                                        TextBox_veloChar.IsEnabled = false;
                                    }
                                    break;
                                case "速さ(文字/分)値":
                                    TextBox_veloChar.Text = valueString;
                                    if (double.IsNaN(double.Parse(TextBox_veloChar.Text)))
                                    {
                                        TextBox_veloChar.Text = "100";
                                    }
                                    break;

                                case "動作方法":
                                    // Setting SelectedIndex raises comboBox_amine_SelectionChanged
                                    // when the index changes, which stops playback and runs
                                    // timeCalc during construction.
                                    comboBox_amine.SelectedIndex = int.Parse(valueString);
                                    break;
                                case "フレームレート":
                                    // Values below 1 become 1; timeCalc later caps the rate at 60.
                                    TextBox_FrameRate.Text = Math.Max(1, int.Parse(valueString)).ToString();
                                    break;

                                case "フォントサイズ":
                                    font.FontSize = double.Parse(valueString);
                                    break;

                                case "ダークモード":
                                    // Setting IsChecked raises the checked or unchecked handler,
                                    // and that handler applies the colors.
                                    if (int.Parse(valueString) == 1)
                                    {
                                        checkBox_dispMode.IsChecked = true;
                                    }
                                    else
                                    {
                                        checkBox_dispMode.IsChecked = false;
                                    }
                                    break;

                                case "ウインドウ分離":
                                    // Setting IsChecked raises the separation handlers, which show
                                    // or hide the caption window and resize this one.
                                    if (int.Parse(valueString) == 1)
                                    {
                                        checkBox_windowSeparation.IsChecked = true;
                                    }
                                    else
                                    {
                                        checkBox_windowSeparation.IsChecked = false;
                                    }
                                    break;
                                case "字幕ウインドウ幅":
                                    cw.Width = double.Parse(valueString);
                                    break;
                                case "字幕ウインドウ高さ":
                                    cw.Height = double.Parse(valueString);
                                    break;
                                case "字幕ウインドウ位置左":
                                    cw.Left = double.Parse(valueString);
                                    break;
                                case "字幕ウインドウ位置上":
                                    cw.Top = double.Parse(valueString);
                                    break;
                            }

                        }

                        // motionSelect is mapped from the loaded index here as well, because the
                        // SelectionChanged handler runs only when the index actually changes.
                        switch (comboBox_amine.SelectedIndex)
                        {
                            case 0:
                                motionSelect = motion.frameInt;
                                break;
                            case 1:
                                motionSelect = motion.anime;
                                break;
                        }

                    }
                }
            }
            catch
            {
                // A malformed file shows an error and is deleted. The next start then uses the
                // markup defaults, and the next close writes a new file.
                MessageBox.Show("パラメータ読み込みエラー");
                File.Delete(settingFileName);
            }

            // From here on, checking dark mode re-reads the caption file.
            startUp_f = false;
        }

    
        /// <summary>
        /// In frameInt mode telop_disp runs once per rendered frame. The scroll position therefore
        /// follows the frame rate of the UI.
        /// </summary>
        private void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            if (motionSelect == motion.frameInt)
            {
                telop_disp();
            }
        }

        /// <summary>
        /// Uses the same index-to-mode mapping as comboBox_amine_SelectionChanged but does not stop
        /// playback. The IsLoaded checks skip controls that are not yet loaded, and in anime mode
        /// the desired frame rate is applied to the storyboard again.
        /// </summary>
        private void window_rendered()
        {
            switch (comboBox_amine.SelectedIndex)
            {
                case 0:
                    motionSelect = motion.frameInt;
                    if (label_FrameRate != null && label_FrameRate.IsLoaded)
                    {
                        label_FrameRate.Visibility = Visibility.Hidden;
                    }

                    if (TextBox_FrameRate != null && TextBox_FrameRate.IsLoaded)
                    {
                        TextBox_FrameRate.Visibility = Visibility.Hidden;
                    }

                    break;

                case 1:
                    motionSelect = motion.anime;
                    if (label_FrameRate != null && label_FrameRate.IsLoaded)
                    {
                        label_FrameRate.Visibility = Visibility.Visible;
                    }

                    if (TextBox_FrameRate != null && TextBox_FrameRate.IsLoaded)
                    {
                        TextBox_FrameRate.Visibility = Visibility.Visible;
                    }
                    Timeline.SetDesiredFrameRate(storyboard, int.Parse(TextBox_FrameRate.Text));

                    break;
            }
        }

        /// <summary>
        /// In anime mode the Storyboard moves the text between ticks. Each tick only tracks block
        /// changes, pauses, the countdown and remaining time.
        /// </summary>
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            if (motionSelect == motion.anime)
            {
                telop_disp();
            }
        }
        /// <summary>
        /// Validates the speed and frame-rate inputs, positions every block on Canvas_string,
        /// computes scrollms and per-block end times, updates the labels, rebuilds the animation in
        /// anime mode and then calls cw.timeCalc. It must run after fileRead has added the
        /// TextBlocks and layout has measured them, because it reads their ActualWidth.
        /// </summary>
        public void timeCalc()
        {
            double tempWordWidth = 0;

            totalStringWidth = 0;
                                                         
            try
            {
                // Parse throws on non-numeric text, and the catch resets only the box of the
                // selected radio button. When the word box fails to parse, the character box is
                // not checked at all.
                if (double.IsNaN(double.Parse(TextBox_veloWord.Text)))
                {
                    TextBox_veloWord.Text = "100";
                }
                if (double.IsNaN(double.Parse(TextBox_veloChar.Text)))
                {
                    TextBox_veloChar.Text = "100";
                }
            }
            catch
            {
                if (radioButton_veloWord.IsChecked == true)
                {
                    TextBox_veloWord.Text = "100";
                }
                if (radioButton_veloChar.IsChecked == true)
                {
                    TextBox_veloChar.Text = "100";
                }
            }

            try
            {
                if (double.IsNaN(double.Parse(TextBox_FrameRate.Text)))
                {
                    TextBox_FrameRate.Text = "60";
                }
                // The frame rate must be a whole number; anything else falls back to 60 below.
                int.Parse(TextBox_FrameRate.Text);
            }
            catch
            {
                TextBox_FrameRate.Text = "60";
            }

            // Clamps the rate into the range 1 to 60; for example, 0 becomes 1 and 120 becomes 60.
            if (int.Parse(TextBox_FrameRate.Text) <= 0)
            {
                TextBox_FrameRate.Text = "1";
            }
            if (int.Parse(TextBox_FrameRate.Text) > 60)
            {
                TextBox_FrameRate.Text = "60";
            }

            Timeline.SetDesiredFrameRate(storyboard, int.Parse(TextBox_FrameRate.Text));

            Label_charCount.Content = charNum.ToString() + " 文字";
            Label_wordCount.Content = wordNum.ToString() + " 単語";

            if (radioButton_veloWord.IsChecked == true)
            {
                // Derives the other speed from the text's own ratio, written with two decimals.
                // For example, 100 words per minute with 500 characters in 100 words gives 500
                // characters per minute; the reverse direction divides instead.
                TextBox_veloChar.Text = (double.Parse(TextBox_veloWord.Text) * charNum / wordNum).ToString("f2");
            }
            if (radioButton_veloChar.IsChecked == true)
            {
                TextBox_veloWord.Text = (double.Parse(TextBox_veloChar.Text) * wordNum / charNum).ToString("f2");
            }

            // Child 0 of Canvas_string is kept across reads, so block i is child i + 1. Text
            // blocks are placed side by side from x = 0, a quarter of the viewport height down.
            Canvas_string.Height = ScrollViewer_string.ActualHeight;

            for (int i = 0; i < stringArray.Count; i++)
            {
                if (pauseTime[i] == 0)
                {
                    ((FrameworkElement)Canvas_string.Children[i + 1]).Margin = new System.Windows.Thickness(tempWordWidth, Canvas_string.Height / 4, 0, 0);


                    // ActualWidth comes from the last layout pass, which the DoEvents calls in
                    // fileRead allow to run. A block whose text is a single space counts as width
                    // 0.
                    double calcWidth = ((FrameworkElement)Canvas_string.Children[i + 1]).ActualWidth;
                    if (((TextBlock)Canvas_string.Children[i + 1]).Text == " ")
                    {
                        calcWidth = 0;
                    }
                    tempWordWidth += calcWidth;
                    stringWidth[i] = calcWidth;
                    totalStringWidth += calcWidth;
                }
                else
                {
                    // A pause block becomes a blank gap one viewport wide, so the text before it
                    // scrolls fully out of view before the next text arrives. The gap is not added
                    // to totalStringWidth.
                    tempWordWidth += ScrollViewer_string.ActualWidth;
                    stringWidth[i] = ScrollViewer_string.ActualWidth;
                }

            }
            Canvas_string.Height = ScrollViewer_string.ActualHeight;
            // The canvas reaches one viewport past the last block and starts one viewport in from
            // the left. The text therefore enters at the right edge and has fully left the view at
            // the end.
            Canvas_string.Width = tempWordWidth + ScrollViewer_string.ActualWidth;
            Canvas_string.Margin = new System.Windows.Thickness(ScrollViewer_string.ActualWidth, 0, 0, 0);
            Canvas_cover.Width = Canvas_string.Width + ScrollViewer_string.ActualWidth;

            if (wordNum != 0)
            {
                // Pixels per millisecond equals the text width divided by the time needed to read
                // wordNum words at the words-per-minute value. For example, 6000 px and 100 words
                // at 100 words per minute give 100 / (100 / 60000) = 60000 ms, so scrollms = 0.1.
                // The word speed is used in both radio modes because the character speed was
                // converted to it above. When wordNum is 0, the previous scrollms stays.
                scrollms = (totalStringWidth) / ((float)wordNum / (double.Parse(TextBox_veloWord.Text) / (1000 * 60)));
            }
                totalStringTime = 0;

            double tempTotalStringTime = 0;
            double tempTotalStringTimeMilli = 0;
            double tempPauseTimeMilli = 0;
            // Accumulates block end times in milliseconds. A text block takes width / scrollms,
            // plus one viewport / scrollms when a pause follows it or when it is the last block,
            // so that it can leave the view. For example, at 0.1 px/ms with a 600 px viewport, a
            // 300 px block before <P5> ends at 3000 + 6000 = 9000 ms, and the pause ends at 14000
            // ms.
            for (int i = 0; i < stringArray.Count; i++)
            {
                if (pauseTime[i] == 0)
                {
                    if (i!= stringArray.Count-1)
                    {
                        if(pauseTime[i+1] !=0)
                        {
                            if (scrollms != 0)
                            {
                                tempTotalStringTimeMilli += (stringWidth[i] / scrollms + ScrollViewer_string.ActualWidth / scrollms);
                                tempTotalStringTime += (stringWidth[i] / scrollms + ScrollViewer_string.ActualWidth / scrollms);
                            }
                        }
                        else
                        {
                            tempTotalStringTimeMilli += (stringWidth[i] / scrollms);
                            tempTotalStringTime += (stringWidth[i] / scrollms);
                        }

                    }
                    else
                    {
                        if (scrollms != 0)
                        {
                            tempTotalStringTimeMilli += ((stringWidth[i] / scrollms) + ScrollViewer_string.ActualWidth / scrollms);
                            tempTotalStringTime += ((stringWidth[i] / scrollms) + ScrollViewer_string.ActualWidth / scrollms);
                        }
                        
                    }
                }
                else
                {
                    tempTotalStringTimeMilli += (pauseTime[i] * 1000);
                    tempPauseTimeMilli += (pauseTime[i] * 1000);
                }
                stringTime[i] = tempTotalStringTimeMilli;
                totalStringTime = tempTotalStringTimeMilli;
  
            }

            // tempTotalStringTime sums scrolling time only, without pauses. displayHour holds
            // whole seconds, which are split into minutes and seconds; for example, 125.7 s is
            // shown as 2分 5秒.
            tempTotalStringTime = tempTotalStringTime / 1000;
            int displayHour = (int)tempTotalStringTime;
            int displayMinute = displayHour / 60;
            int displaySecond = displayHour % 60;
            Label_dispTime.Content = displayMinute.ToString() + "分 " + displaySecond.ToString() + "秒";
            // tempPauseTimeMilli sums the pauses only and is shown the same way.
            tempPauseTimeMilli = (int)(tempPauseTimeMilli / 1000);
            int displayPTHour = (int)tempPauseTimeMilli;
            int displayPTMinute = displayPTHour / 60;
            int displayPTSecond = displayPTHour % 60;
            Label_pauseTime.Content = displayPTMinute.ToString() + "分 " + displayPTSecond.ToString() + "秒";


            //motionがSBの時のみ 表示時間が0で計算不能の時はスルー
            if ((motionSelect == motion.anime) && (totalStringTime != 0) && (double.IsNaN(totalStringTime) == false) && (windowSizeFlag == false))
            {
             
                // Animates Canvas.Left from 0 to minus the canvas width over the scrolling time
                // alone, pauses excluded. Clearing the storyboard's children first leaves a single
                // animation, and windowSizeFlag keeps a resize from replacing it.
                animation = new DoubleAnimation();
                animation.From = 0;
                animation.To = -Canvas_string.Width;
                animation.Duration = TimeSpan.FromSeconds(tempTotalStringTime);
                storyboard.Children.Clear();
                Storyboard.SetTargetName(animation, Canvas_string.Name);
                Storyboard.SetTargetProperty(animation, new PropertyPath("(Canvas.Left)"));
                storyboard.Children.Add(animation);

            }

            // From here on totalStringTime is in seconds, which telop_disp and the stop, load and
            // font handlers expect when they show remaining time.
            totalStringTime = totalStringTime / 1000;
            int tempHour = (int)totalStringTime;
            int tempMinute = tempHour / 60;
            int tempSecond = tempHour % 60;
            Label_totalTime.Content = tempMinute.ToString() + "分 " + tempSecond.ToString() + "秒";
            Label_remainingTime.Content = tempMinute.ToString() + "分 " + tempSecond.ToString() + "秒";

            // cw is still null if this runs before the constructor has created the caption window.
            if (cw != null)
            {
                cw.timeCalc();
            }
            
        }

        //------------------------------------------テロップ表示------------------------------------------
        //

        private void telop_disp()
        {
            // テロップ再生開始からの経過時間
            try
            {
                // Elapsed play time is the stopwatch plus offsetTime, and everything below
                // compares it, in milliseconds, against stringTime. At most one block is passed
                // per call.
                long tempTime = sw.ElapsedMilliseconds + (long)offsetTime;

                // テロップ開始
                if (telopPlayState == 1)
                {
                    // Outside a pause, telop_time follows the clock. In frameInt mode the offset
                    // is (telop_time - pauseTimeMillisec) × scrollms; for example, 12000 ms
                    // elapsed with 5000 ms of pauses passed, at 0.1 px/ms, scrolls to 700 px.
                    if (pauseTime[telop_index] == 0)
                    {
                        // 非停止時刻
                        telop_time = tempTime;
                        // Begins the storyboard only when it is stopped, that is at the start or
                        // after a pause. While it is running it is left alone, so the animation
                        // keeps its own clock.
                        if ((motionSelect == motion.anime) && (storyboard.GetCurrentState(Canvas_string) == ClockState.Stopped))
                        {
                            //停止状態から表示開始の場合のみ始動
                            storyboard.Begin(Canvas_string, true);
                        }
                        // 表示時刻での文字列表示
                        if (motionSelect == motion.frameInt)
                        {
                            scrollValue = ((telop_time - pauseTimeMillisec) * scrollms);
                            ScrollViewer_string.ScrollToHorizontalOffset(scrollValue);
                        }
                    }
                    else
                    {
                        // 停止時刻
                        if (telop_index < stringArray.Count - 1)
                        {
                            // At a pause that is not the last block, a running storyboard is
                            // stopped and the view is held at the position of the frozen
                            // telop_time. The countdown is the pause block's end time minus
                            // elapsed time, shown in whole seconds and never below 0.
                            if ((motionSelect == motion.anime) && (storyboard.GetCurrentState(Canvas_string) != ClockState.Stopped))
                            {
                                // SBが動いている場合のみ停止
                                storyboard.Stop(Canvas_string);
                            }

                            scrollValue = ((telop_time - pauseTimeMillisec) * scrollms);
                            ScrollViewer_string.ScrollToHorizontalOffset(scrollValue);
                            //残り時間表示

                            double remainingTime = ((stringTime[telop_index] - sw.ElapsedMilliseconds-offsetTime)/1000);
                            if (remainingTime < 0)
                            {
                                remainingTime = 0;
                            }
                            Label_pauseCount.Content = remainingTime.ToString("f0");
                        }
                    }
                    // 文字列終了判定->テロップ終了
                    if (tempTime >= stringTime[telop_index])
                    {
                        // Once elapsed time reaches the current block's end, a finished pause adds
                        // its length to pauseTimeMillisec and the index moves on by one.
                        // Zero-width tag blocks that share an end time are therefore passed one
                        // per call.
                        if (pauseTime[telop_index] !=0 )
                        {
                            pauseTimeMillisec = pauseTimeMillisec + (pauseTime[telop_index] * 1000);
                        }
                        telop_index++;
                        // After the last block, playback stops and both the view and the play
                        // button return to their start state.
                        if (telop_index > stringArray.Count - 1)
                        {
                            sw.Stop();                     //テロップ終了
                            telopPlayState = 0;
                            dispatcherTimer.Stop();
                            if (motionSelect == motion.anime)
                            {
                                storyboard.Stop(Canvas_string);
                            }
                            ScrollViewer_string.ScrollToHorizontalOffset(0);
                            Button_play.Content = "再生";
                            Button_play.Foreground = System.Windows.Media.Brushes.Black;
                            Label_pauseCount.Content = "0";
                        }

                    }

                    //残り総表示時間
                    int tempTotalHour = (int)totalStringTime - (int)tempTime / 1000;
                    // tempTotalHour holds the remaining whole seconds, because totalStringTime is
                    // already in seconds. For example, 125 - 30500 / 1000 = 95, which is shown as
                    // 1分 35秒.
                    int tempMinute = tempTotalHour / 60;
                    int tempSecond = tempTotalHour % 60;
                    Label_remainingTime.Content = tempMinute.ToString() + "分 " + tempSecond.ToString() + "秒";
                }
            }
            catch
            {
                // Any exception while displaying shows an error. If playback was playing or
                // paused, it is stopped and the view is reset.
                MessageBox.Show("テロップ表示エラー");

                if (telopPlayState == 1 || telopPlayState == 2)
                {
                 
                    sw.Stop();
                    telopPlayState = 0;
                    Button_play.Content = "再生";
                    Button_play.Foreground = System.Windows.Media.Brushes.Black;
                    dispatcherTimer.Stop();
                    if (motionSelect == motion.anime)
                    {
                        storyboard.Stop(Canvas_string);
                    }
                    ScrollViewer_string.ScrollToHorizontalOffset(0);
                    Label_pauseCount.Content = "0";
                    
                }

            }

            // Runs after every call, even when not playing, so the caption window updates on the
            // same schedule as this one.
            cw.telop_disp();
        }

        //

        //------------------------------------------コントロールボタン------------------------------------------
        //
        private void Button_play_Click(object sender, RoutedEventArgs e)
        {
            // Starting from stopped recomputes the layout, resets the stopwatch, index, pauses and
            // offset in both windows, and starts the timer. A manual scroll while stopped sets
            // state 2, so starting from a scrolled position goes through the resume branch and
            // keeps its offsetTime.
            if (telopPlayState == 0)
            {
                timeCalc();
                sw.Reset();
                sw.Start();
                telop_index = 0;
                timeCalc();
                // The scroll handler ignores state 1, so the scroll resets below leave offsetTime
                // at 0.
                telopPlayState = 1;
                Button_play.Content = "一時停止";
                Button_play.Foreground = System.Windows.Media.Brushes.Red;
                offsetTime = 0;
                this.ScrollViewer_string.ScrollToHorizontalOffset(0);
                ScrollViewer_string.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
                cw.ScrollViewer_string.ScrollToHorizontalOffset(0);
                cw.ScrollViewer_string.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
                pauseTimeMillisec = 0;
                // The caption window's pause total and block index are reset here together with
                // this window's.
                cw.pauseTimeMillisec = 0;
                cw.telop_index = 0;
                dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, dispacherTimerInterval);
                dispatcherTimer.Start();
                Label_pauseCount.Content = "0";
                if (motionSelect == motion.anime)
                {
                    storyboard.Begin(Canvas_string, true);
                    cw.storyboard.Begin(cw.Canvas_string, true);
                }
            }
            else
            {
                // 一時停止動作 
                if (telopPlayState == 1)
                {
                    Button_play.Content = "再開";
                    Button_play.Foreground = System.Windows.Media.Brushes.Red;
                    sw.Stop();
                    telopPlayState = 2;
                    ScrollViewer_string.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
                    cw.ScrollViewer_string.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
                    dispatcherTimer.Stop();
                    if (motionSelect == motion.anime)
                    {
                        storyboard.Stop(Canvas_string);
                        cw.storyboard.Stop(cw.Canvas_string);
                    }
                    // telopPlayState is already 2 here. When this call moves the offset,
                    // ScrollViewer_string_ScrollChanged resets the stopwatch and derives
                    // offsetTime and telop_index from the position, so resuming continues from
                    // what is shown.
                    scrollValue = ((telop_time - pauseTimeMillisec) * scrollms);
                    ScrollViewer_string.ScrollToHorizontalOffset(scrollValue);
                    cw.ScrollViewer_string.ScrollToHorizontalOffset(scrollValue);
                }
                // テロップ再開
                else if (telopPlayState == 2)
                {
                    // Resuming continues the stopwatch from its current reading, with offsetTime
                    // kept from the pause or from a manual scroll. The scroll bars are hidden
                    // again while playing.
                    telopPlayState = 1;
                    ScrollViewer_string.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
                    cw.ScrollViewer_string.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
                    sw.Start();
                    Button_play.Content = "一時停止";
                    Button_play.Foreground = System.Windows.Media.Brushes.Red;
                    if (motionSelect == motion.anime)
                    {
                        storyboard.Begin(Canvas_string, true);
                        cw.storyboard.Begin(cw.Canvas_string, true);
                    }
                    
                    Label_pauseCount.Content = "0";
                    dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, dispacherTimerInterval);
                    dispatcherTimer.Start();
                }
            }
        }

        /// <summary>
        /// Stop acts only when playing or paused. It returns both views to offset 0 and restores
        /// the button.
        /// </summary>
        private void Buton_stop_Click(object sender, RoutedEventArgs e)
        {
            // テロップ終了
            if (telopPlayState == 1 || telopPlayState == 2)
            {
                sw.Stop();
                telopPlayState = 0;
                Button_play.Content = "再生";
                Button_play.Foreground = System.Windows.Media.Brushes.Black;
                ScrollViewer_string.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
                cw.ScrollViewer_string.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
                dispatcherTimer.Stop();
                if (motionSelect == motion.anime)
                {
                    storyboard.Stop(Canvas_string);
                    cw.storyboard.Stop(cw.Canvas_string);
                }
                
                ScrollViewer_string.ScrollToHorizontalOffset(0);
                cw.ScrollViewer_string.ScrollToHorizontalOffset(0);
                Label_pauseCount.Content = "0";
                // totalStringTime is in seconds after timeCalc, so this shows the full play time
                // as the remaining time.
                int tempTotalHour = (int)totalStringTime;
                int tempMinute = tempTotalHour / 60;
                int tempSecond = tempTotalHour % 60;
                Label_remainingTime.Content = tempMinute.ToString() + "分 " + tempSecond.ToString() + "秒";
            }
        }
        //
        //------------------------------------------ファイル読み込み&文字列取得------------------------------------------
        //

        private void Button_fileLoad_Click(object sender, RoutedEventArgs e)
        {

            // The window is disabled and shows a wait cursor while the file is read. It is
            // re-enabled at the end whether or not a file was chosen.
            this.IsEnabled = false;
            this.ResizeMode = ResizeMode.NoResize;
            Mouse.OverrideCursor = Cursors.Wait;

            // Playback is stopped first because fileRead rebuilds the blocks and arrays that
            // playback indexes.
            if (telopPlayState == 1 || telopPlayState == 2)
            {
                sw.Stop();
                telopPlayState = 0;
                Button_play.Content = "再生";
                Button_play.Foreground = System.Windows.Media.Brushes.Black;
                dispatcherTimer.Stop();
                if (motionSelect == motion.anime) 
                {
                    storyboard.Stop(Canvas_string);
                    cw.storyboard.Stop(cw.Canvas_string);
                }
                ScrollViewer_string.ScrollToHorizontalOffset(0);
                cw.ScrollViewer_string.ScrollToHorizontalOffset(0);
                Label_pauseCount.Content = "0";       //停止中の表示数値
            }

            // Dialogを開く
            OpenFileDialog openFile = new OpenFileDialog();

            // ファイルの種類を設定
            openFile.DefaultExt = ".txt";
            openFile.Filter = "Text files (*.txt)|*.txt";

            // Dialogを開く
            if (openFile.ShowDialog() == true)
            {
                TextBox_filename.Text = openFile.FileName;

                // A name without an extension gets ".txt" appended before reading.
                if (Path.GetExtension(TextBox_filename.Text) == "")
                {
                    TextBox_filename.Text = TextBox_filename.Text + ".txt";
                }

                //読み込み
                fileRead();
            }

            // 残り時間を表示

            int tempTotalHour = (int)totalStringTime;
            int tempMinute = tempTotalHour / 60;
            int tempSecond = tempTotalHour % 60;
            Label_remainingTime.Content = tempMinute.ToString() + "分 " + tempSecond.ToString() + "秒";

            this.IsEnabled = true;
            this.ResizeMode = ResizeMode.CanResize;
            Mouse.OverrideCursor = null;

        }

        /// <summary>
        /// Reads the chosen file, splits it into blocks, counts characters and words, creates one
        /// TextBlock per block and finishes with timeCalc. If reading fails, the previous caption
        /// stays untouched. Once reading succeeds, the earlier blocks, child TextBlocks and
        /// per-block values are all cleared, so the new file fully replaces the old caption.
        /// </summary>
        private void fileRead()
        {
            int currentStringIndex, endStringIndex, searchIndex;
            string currentColor;

            try
            {
                // Code page 932 needs CodePagesEncodingProvider registered; caption files are read
                // as Shift_JIS.
                Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                Encoding enc = Encoding.GetEncoding(932);

                if (File.Exists(TextBox_filename.Text))
                {
                    telopText = File.ReadAllText(TextBox_filename.Text, enc);
                    DoEvents();
                }
                else if (TextBox_filename.Text == "*.txt")
                {
                    // なにもしない
                    return;
                }
                else
                {
                    MessageBox.Show("ファイルがありません");
                    return;
                }

            }
            catch
            {
                MessageBox.Show("ファイル読み込みエラー");
                return;
            }

            // The caption window reads the file too, before this window parses it.
            cw.fileRead();
            // <I> and <N> change the shared font, so each read starts again from the chosen style.
            font.FontStyle = TextBlock_string.FontStyle;
            stringArray.Clear();
            // Child 0 is kept; every other child came from a previous read.
            Canvas_string.Children.RemoveRange(1, Canvas_string.Children.Count - 1);
            // The arrays are cleared over their full length, so no pause, width or time from an
            // earlier file survives.
            for (int i = 0; i < pauseTime.Length; i++)
            {
                pauseTime[i] = 0;
                stringWidth[i] = 0;
                stringTime[i] = 0;
            }


            // "\r"と"\n"を" "に変換する
            telopText = telopText.Replace('\r', ' ');
            // Each line break becomes a space, so a CRLF becomes two spaces and the lines join
            // into one running text.
            telopText = telopText.Replace('\n', ' ');


            // 文字列の区切り記号<〇〇〇〇>を元に各文字列を抽出し、stringArrayに格納する。
            //<Cxxxxxx>色指定
            //<Pnn>一時停止
            //<I>斜字 <N>斜字解除

            // 取出し位置(currentStringIndex)を初期化
            currentStringIndex = 0;

            // telopTextの残りが1文字以下になるまで取出しを続ける
            while (telopText.Length - currentStringIndex > 1)
            {

                // telopTextに対して、currentStringIndex以降で現れる最初の"<"のtelopText内部でのIndexを取得する
                searchIndex = telopText.IndexOf('<', currentStringIndex);


                // telopText内部の文字を捜索しても該当なしなら終了する

                if (searchIndex == -1)
                {
                    break;
                }

                // "<"前に文字列がある場合は、文字列を最新のcurrentStringIndexから当該"<"までを取出し、stringArrayに格納する。
                if (searchIndex > currentStringIndex)
                {
                    // Text before the next '<' becomes one block. For example, "Hello <P5>World"
                    // gives "Hello ", "<P5>" and, after the loop, "World". The loop stops when at
                    // most one character is left, and the check after it also needs more than one,
                    // so a single trailing character is not added.
                    stringArray.Add(telopText.Substring(currentStringIndex, searchIndex - currentStringIndex));
                    currentStringIndex = searchIndex;
                }

                // currentStringIndexが"<"の位置の場合、対応する">"までを取出し、stringArrayに格納する。
                else if (searchIndex == currentStringIndex)
                {
                    // ">"が見つからなければ、エラーを表示し、処理を終了する。
                    endStringIndex = telopText.IndexOf('>', currentStringIndex);
                    // With an unclosed '<' parsing stops, and the blocks read so far are kept;
                    // the unclosed tag and what follows it are dropped.
                    if (endStringIndex == -1)
                    {
                        MessageBox.Show("ファイル読み込みエラー<>不正");
                        currentStringIndex = telopText.Length;
                        break;
                    }
                    // The whole tag, brackets included, becomes one block, and scanning resumes
                    // after its '>'.
                    stringArray.Add(telopText.Substring(searchIndex, endStringIndex - searchIndex + 1));

                    currentStringIndex = endStringIndex + 1;

                }
            }


            // 格納していない文字列が残っていれば、まとめて配列に格納する。

            if (telopText.Length - currentStringIndex > 1)
            {
                stringArray.Add(telopText.Substring(currentStringIndex, telopText.Length - currentStringIndex));
            }


            charNum = 0;
            wordNum = 0;
            currentColor = "BLACK";     // 初期色は黒

            for (int i = 0; i < stringArray.Count; i++)
            {
                // Blocks without '<' are text; the split above makes every other block a complete
                // tag.
                if (((string)stringArray[i]).IndexOf('<') == -1)
                {
                    charNum = charNum + ((string)stringArray[i]).Length;

                    for (int j = 0; j < ((string)stringArray[i]).Length; j++)
                    {
                        // 区切り記号が先頭文字から1文字以上はなれている場合（単語がある場合）にwordNum++
                        searchIndex = ((string)stringArray[i]).IndexOfAny(reserveChar, j);

                        if (searchIndex > j + 1)
                        {
                            wordNum++;
                            j = searchIndex;
                        }

                        // 予約文字がないまま最後の文字まで走査した場合は、最後の単語を数える

                        if ((j == ((string)stringArray[i]).Length - 1) && (((string)stringArray[i]).IndexOfAny(reserveChar, j) == -1))
                        {
                            wordNum++;
                        }
                    }

                    // 表示WordBlock生成

                    var tempWordBlock = new TextBlock();
                    // Each text block takes the shared font as it is at this point, so an earlier
                    // <I> makes the block italic.
                    tempWordBlock.Text = (string)stringArray[i];
                    tempWordBlock.FontFamily = font.FontFamily;
                    tempWordBlock.FontSize = font.FontSize;
                    tempWordBlock.FontWeight = font.FontWeight;
                    tempWordBlock.FontStyle = font.FontStyle;
                    tempWordBlock.FontStretch = font.FontStretch;

                    // currentColor is the raw payload of the last <C...> tag, compared
                    // case-sensitively. A name outside these cases leaves Foreground unset, and a
                    // checked checkBox_dispMode selects the other brush of each pair.
                    switch (currentColor)
                    {
                        case "BLACK":
                            if (checkBox_dispMode.IsChecked == true)
                            {
                                tempWordBlock.Foreground = System.Windows.Media.Brushes.White;
                            }
                            else
                            {
                                tempWordBlock.Foreground = System.Windows.Media.Brushes.Black;
                            }
                            break;
                        case "RED":
                            if (checkBox_dispMode.IsChecked == true)
                            {
                                tempWordBlock.Foreground = System.Windows.Media.Brushes.HotPink;
                            }
                            else
                            {
                                tempWordBlock.Foreground = System.Windows.Media.Brushes.Red;
                            }
                            break;
                        case "BLUE":
                            if (checkBox_dispMode.IsChecked == true)
                            {
                                tempWordBlock.Foreground = System.Windows.Media.Brushes.Cyan;
                            }
                            else
                            {
                                tempWordBlock.Foreground = System.Windows.Media.Brushes.Blue;
                            }
                            break;
                        case "GREEN":
                            if (checkBox_dispMode.IsChecked == true)
                            {
                                tempWordBlock.Foreground = System.Windows.Media.Brushes.GreenYellow;
                            }
                            else
                            {
                                tempWordBlock.Foreground = System.Windows.Media.Brushes.Green;
                            }
                            break;
                        case "MAGENDA":
                            if (checkBox_dispMode.IsChecked == true)
                            {
                                tempWordBlock.Foreground = System.Windows.Media.Brushes.Magenta;
                            }
                            else
                            {
                                tempWordBlock.Foreground = System.Windows.Media.Brushes.Magenta;
                            }
                            break;
                    }
                    Canvas_string.Children.Add(tempWordBlock);

                    // Letting the dispatcher run layout here means each TextBlock has its
                    // ActualWidth measured by the time timeCalc reads it.
                    DoEvents();
                }
                else
                {

                    // 区切り記号<>の2文字目で色(C)、一時停止(P)、斜字(I)、斜字解除(N)を判定する

                    // ">"の位置を取得する

                    endStringIndex = ((string)stringArray[i]).IndexOf('>', 0);

                    // The character after '<' selects the tag. Any other letter is ignored, but
                    // the tag still takes a block.
                    switch (((string)stringArray[i])[1])
                    {
                        case 'C':
                            // For example, "<CRED>" sets currentColor to "RED" for all following
                            // text until the next color tag.
                            currentColor = ((string)stringArray[i]).Substring(2, endStringIndex - 2);
                            break;

                        case 'P':
                            // A pause is stored at the same index as its tag block, so
                            // stringArray, pauseTime, stringWidth and stringTime stay aligned.
                            // A payload that is not a whole number leaves no pause, like an unknown tag.
                            int.TryParse(((string)stringArray[i]).Substring(2, endStringIndex - 2), out pauseTime[i]);
                            break;
                        case 'I':
                            // Applies to all following text blocks until an <N> tag.
                            font.FontStyle = FontStyles.Italic;
                            break;

                        case 'N':
                            font.FontStyle = FontStyles.Normal;
                            break;

                    }

                    // Every tag also adds a " " TextBlock, which keeps Canvas_string.Children
                    // aligned with stringArray; timeCalc gives these blocks width 0.
                    var tempWordBlock = new TextBlock();
                    tempWordBlock.Text = " ";
                    Canvas_string.Children.Add(tempWordBlock);

                    DoEvents();
                }
            }

            // テロップ配列のなかに、値がない場合は、異常終了する。
            if (wordNum <= 0)
            {
                // With no counted word, timeCalc is skipped, and the blocks just built get no
                // layout or timing.
                MessageBox.Show("ファイル読み込みエラー \r\nファイルが空またはファイルの先頭と最後に<○○○>がない可能性があります。");
                return;
            }

            timeCalc();
        }

        private void Button_font_Click(object sender, RoutedEventArgs e)
        {
            // Stops playback, then seeds the dialog from TextBlock_string, taking the language
            // from its Tag or using "ja-jp" when the Tag is unset. On OK the choice is applied to
            // TextBlock_string, copied into font, and the whole file is re-read so every block
            // uses the new font.
            if (telopPlayState == 1 || telopPlayState == 2)
            {
                sw.Stop();
                telopPlayState = 0;
                Button_play.Content = "再生";
                Button_play.Foreground = System.Windows.Media.Brushes.Black;
                dispatcherTimer.Stop();
                storyboard.Stop(Canvas_string);
                cw.storyboard.Stop(cw.Canvas_string);
                ScrollViewer_string.ScrollToHorizontalOffset(0);
                Label_pauseCount.Content = "0";
            }
            FontDialogEx fd = new FontDialogEx();

            fd.Left = Left + 50;
            fd.Top = Top + 50;

            font.FontFamily = TextBlock_string.FontFamily;
            font.FontSize = TextBlock_string.FontSize;
            font.FontWeight = TextBlock_string.FontWeight;
            font.FontStyle = TextBlock_string.FontStyle;
            font.FontStretch = TextBlock_string.FontStretch;

            if (TextBlock_string.Tag == null)
            {
                font.FontLanguage = "ja-jp";
            }
            else
            {
                font.FontLanguage = (string)TextBlock_string.Tag;
            }

            fd.Font = font;

            fd.SampleText = "sample サンプル";

            if (fd.ShowDialog().Value)
            {
                fd.SetPropertyToTargetObject(TextBlock_string);
                TextBlock_string.Tag = fd.Font.FontLanguage;

                font.FontFamily = TextBlock_string.FontFamily;
                font.FontSize = TextBlock_string.FontSize;
                font.FontWeight = TextBlock_string.FontWeight;
                font.FontStyle = TextBlock_string.FontStyle;
                font.FontStretch = TextBlock_string.FontStretch;

                this.IsEnabled = false;
                this.ResizeMode = ResizeMode.NoResize;
                Mouse.OverrideCursor = Cursors.Wait;

                fileRead();

                this.IsEnabled = true;
                this.ResizeMode = ResizeMode.CanResize;
                Mouse.OverrideCursor = null;
            }

            // Shows the total time whether or not a new font was chosen.
            int tempTotalHour = (int)totalStringTime;
            int tempMinute = tempTotalHour / 60;
            int tempSecond = tempTotalHour % 60;
            Label_remainingTime.Content = tempMinute.ToString() + "分 " + tempSecond.ToString() + "秒";
        }

        /// <summary>
        /// Stops playback unconditionally, recalculates, and turns the button black again; the
        /// radio handlers turn it red when the speed mode changes.
        /// </summary>
        private void Button_timeCalc_Click(object sender, RoutedEventArgs e)
        {
            //テロップ終了
            sw.Stop();
            telopPlayState = 0;
            Button_play.Content = "再生";
            Button_play.Foreground = System.Windows.Media.Brushes.Black;
            dispatcherTimer.Stop();
            storyboard.Stop(Canvas_string);
            cw.storyboard.Stop(cw.Canvas_string);
            ScrollViewer_string.ScrollToHorizontalOffset(0);
            cw.ScrollViewer_string.ScrollToHorizontalOffset(0);
            Label_pauseCount.Content = "0";

            timeCalc();
            Button_timeCalc.Foreground = System.Windows.Media.Brushes.Black;
        }


        /// <summary>
        /// Runs only when stopped or paused and converts the scroll offset into play time as more =
        /// offset / scrollms. It takes the first block whose end time, minus the pauses up to and
        /// including that block, exceeds more as telop_index, and sets offsetTime = more + those
        /// pauses. For example, with stringTime 9000, 14000 (a 5 s pause) and 20000 at 0.1 px/ms,
        /// an offset of 1200 px gives more 12000, block 2 and offsetTime 17000, which telop_disp
        /// maps back to (17000 - 5000) × 0.1 = 1200 px.
        /// </summary>
        private void ScrollViewer_string_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            double more = 0;
            if (telopPlayState == 0 || telopPlayState == 2)
            {
                more = ScrollViewer_string.HorizontalOffset / scrollms;
                pauseTimeMillisec = 0;
                for (int i=0; i<stringArray.Count; i++)
                {
                    if (pauseTime[i] != 0)
                    {
                        pauseTimeMillisec = pauseTimeMillisec + (pauseTime[i] * 1000);
                    }
                    if ((stringTime[i] - pauseTimeMillisec) > more)
                    {
                        telop_index = i;
                        break;
                    }
                }
                
                offsetTime = more + pauseTimeMillisec;
                // The stopwatch restarts from zero, so offsetTime carries all of the elapsed time.
                // A nonzero position puts playback in the paused state, so pressing play resumes
                // from it; more is NaN when both the offset and scrollms are 0.
                sw.Reset();
                if (!Double.IsNaN(more) && more != 0)
                {
                    Button_play.Content = "再開";
                    Button_play.Foreground = System.Windows.Media.Brushes.Red;
                    telopPlayState = 2;
                }
            }
        }

        /// <summary>
        /// windowSizeFlag keeps timeCalc from replacing the animation while the layout is
        /// recomputed for the new viewport size.
        /// </summary>
        private void ScrollViewer_string_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            windowSizeFlag = true;
            timeCalc();
            windowSizeFlag = false;
        }

        /// <summary>
        /// Makes the chosen speed box editable and the other read-only, and colors the calculate
        /// button red. The values are not converted until timeCalc runs; text reading "NaN" is
        /// replaced by 100.
        /// </summary>
        private void radioButton_veloWord_Click(object sender, RoutedEventArgs e)
        {
            if (radioButton_veloWord.IsChecked == true)
            {
                TextBox_veloWord.IsReadOnly = false;
                TextBox_veloWord.IsEnabled = true;
                TextBox_veloChar.IsReadOnly = true;
                TextBox_veloChar.IsEnabled = false;
                if (double.IsNaN(double.Parse(TextBox_veloWord.Text)))
                {
                    TextBox_veloWord.Text = "100";
                }
            }
            else
            {
                TextBox_veloWord.IsReadOnly = true;
                TextBox_veloWord.IsEnabled = false;
                TextBox_veloChar.IsReadOnly = false;
                TextBox_veloChar.IsEnabled = true;
            }
            Button_timeCalc.Foreground = System.Windows.Media.Brushes.Red;
        }

        private void radioButton_veloChar_Click(object sender, RoutedEventArgs e)
        {
            if (radioButton_veloChar.IsChecked == true)
            {
                TextBox_veloWord.IsReadOnly = true;
                TextBox_veloWord.IsEnabled = false;
                TextBox_veloChar.IsReadOnly = false;
                TextBox_veloChar.IsEnabled = true;

                if (double.IsNaN(double.Parse(TextBox_veloChar.Text)))
                {
                    TextBox_veloChar.Text = "100";
                }
            }
            else
            {
                TextBox_veloWord.IsReadOnly = false;
                TextBox_veloWord.IsEnabled = true;
                TextBox_veloChar.IsReadOnly = true;
                TextBox_veloChar.IsEnabled = false;
            }

            Button_timeCalc.Foreground = System.Windows.Media.Brushes.Red;
        }

        /// <summary>
        /// Posts ExitFrames at Background priority and runs a nested message loop until that
        /// callback executes. All queued work of higher priority, including layout, is processed
        /// first.
        /// </summary>
        private void DoEvents()
        {
            DispatcherFrame frame = new DispatcherFrame();
            DispatcherOperationCallback callback = new DispatcherOperationCallback(ExitFrames);
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, callback, frame);
            Dispatcher.PushFrame(frame);
        }

        /// <summary>
        /// Ends the nested frame that DoEvents pushed, which returns control to DoEvents' caller.
        /// </summary>
        private Object ExitFrames(Object obj)
        {
            ((DispatcherFrame)obj).Continue = false;
            return null;
        }

        private void comboBox_amine_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The IsLoaded checks skip controls that are not loaded yet; window_rendered repeats
            // this step once the content has rendered.
            switch (comboBox_amine.SelectedIndex)
            {
                case 0:
                    motionSelect = motion.frameInt;
                    if (label_FrameRate != null && label_FrameRate.IsLoaded)
                    {
                        label_FrameRate.Visibility = Visibility.Hidden;
                    }

                    if (TextBox_FrameRate != null && TextBox_FrameRate.IsLoaded)
                    {
                        TextBox_FrameRate.Visibility = Visibility.Hidden;
                    }

                    break;

                case 1:
                    motionSelect = motion.anime;
                    if (label_FrameRate != null && label_FrameRate.IsLoaded)
                    {
                        label_FrameRate.Visibility = Visibility.Visible;
                    }

                    if (TextBox_FrameRate != null && TextBox_FrameRate.IsLoaded)
                    {
                        TextBox_FrameRate.Visibility = Visibility.Visible;
                    }
                    break;
            }
            // Switching modes stops playback in both windows and resets the view. timeCalc then
            // builds the animation only when the new mode is anime.
            sw.Stop();
            telopPlayState = 0;
            Button_play.Content = "再生";
            Button_play.Foreground = System.Windows.Media.Brushes.Black;
            dispatcherTimer.Stop();
            storyboard.Stop(Canvas_string);
            if (cw != null)
            {
                cw.storyboard.Stop(cw.Canvas_string);
            }
            
            ScrollViewer_string.ScrollToHorizontalOffset(0);
            Label_pauseCount.Content = "0";
            timeCalc();
        }
        // -----------------------------------------------------------------------------
        //<<<<<<<<<<<<<<<<<<<<<<<<<<<<パラメータ保存>>>>>>>>>>>>>>>>>>>>>>>>>>>>
        private void save_setting_file()
        {
            // Writes the header line and then key,value lines in the format the constructor
            // parses. Numbers use ToString in the current culture, matching double.Parse on
            // reading; the radio states are written as True or False and the checkboxes as 1 or 0.
            settingText = "字幕テロップソフトパラメータ:\r\n";
            //1.メインウインドウのサイズ位置・左・上・速さラジオボタン・速さ値・動作方法・フレームレート・フォントサイズ

            settingText = settingText + "幅," + (this.window_caption.Width).ToString() + "\r\n";
            settingText = settingText + "高さ," + (this.window_caption.Height).ToString() + "\r\n";

            settingText = settingText + "左," + (this.window_caption.Left).ToString() + "\r\n";
            settingText = settingText + "上," + (this.window_caption.Top).ToString() + "\r\n";

            settingText = settingText + "速さ(単語/分)ラジオボタン," + radioButton_veloWord.IsChecked.ToString() + "\r\n";
            settingText = settingText + "速さ(単語/分)値," + this.TextBox_veloWord.Text + "\r\n";

            settingText = settingText + "速さ(文字/分)ラジオボタン," + (this.radioButton_veloChar.IsChecked.ToString()) + "\r\n";
            settingText = settingText + "速さ(文字/分)値," + this.TextBox_veloChar.Text + "\r\n";

            settingText = settingText + "動作方法," + (this.comboBox_amine.SelectedIndex.ToString()) + "\r\n";
            settingText = settingText + "フレームレート," + this.TextBox_FrameRate.Text + "\r\n";
            settingText = settingText + "フォントサイズ," + this.font.FontSize.ToString() + "\r\n";

            if (this.checkBox_dispMode.IsChecked == true)
            {
                settingText = settingText + "ダークモード," + "1" + "\r\n";
            }
            else
            {
                settingText = settingText + "ダークモード," + "0" + "\r\n";
            }

            if (this.checkBox_windowSeparation.IsChecked == true)
            {
                settingText = settingText + "ウインドウ分離," + "1" + "\r\n";
            }
            else
            {
                settingText = settingText + "ウインドウ分離," + "0" + "\r\n";
            }

            settingText = settingText + "字幕ウインドウ幅," + (this.cw.Width).ToString() + "\r\n";
            settingText = settingText + "字幕ウインドウ高さ," + (this.cw.Height).ToString() + "\r\n";

            settingText = settingText + "字幕ウインドウ位置左," + (this.cw.Left).ToString() + "\r\n";
            settingText = settingText + "字幕ウインドウ位置上," + (this.cw.Top).ToString() + "\r\n";

            //txtファイルに保存

            try
            {
                Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

                // This local sw is a StreamWriter that hides the Stopwatch field inside the block.
                // On a failed write, the file is deleted and written once more; a second failure
                // shows a message and deletes the file, so the next start uses defaults.
                StreamWriter sw = new StreamWriter(
                   settingFileName,
                   false,  //ファイルが存在するときは上書きする
                   Encoding.GetEncoding(932)); //Shift_JISで保存する
                sw.Write(settingText);
                sw.Close();
            }
            catch
            {
                File.Delete(settingFileName);
                try
                {
                    Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

                    StreamWriter sw = new StreamWriter(
                       settingFileName,
                       false,  //ファイルが存在するときは上書きする
                       Encoding.GetEncoding(932)); //Shift_JISで保存する
                    sw.Write(settingText);
                    sw.Close();
                }
                catch
                {
                    MessageBox.Show("パラメータ読み込みエラー");
                    File.Delete(settingFileName);
                }
            }
        }

        #region イベント
        private void window_caption_Closing(object sender, CancelEventArgs e)
        {
            // Settings are saved while both windows still have their final size and position.
            save_setting_file();

            //この行を入れないとExit時にcwが残留する
            this.Hide();
            cw.Hide();
            cw.Close();
        }

        #endregion

        private void TextBox_FrameRate_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Any edit to the frame rate stops playback. The new rate is validated and applied at
            // the next timeCalc.
            sw.Stop();
            telopPlayState = 0;
            Button_play.Content = "再生";
            Button_play.Foreground = System.Windows.Media.Brushes.Black;
            dispatcherTimer.Stop();
            storyboard.Stop(Canvas_string);
            if (cw != null)
            {
                cw.storyboard.Stop(cw.Canvas_string);
            }
        }

        private void checkBox_dispMode_checked(object sender, RoutedEventArgs e)
        {
            // Sets the dark-mode backgrounds of both views, then re-reads the caption file,
            // because text colors are fixed when each TextBlock is created. startUp_f skips the
            // re-read during construction.
            ScrollViewer_string.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF3B3A3A"));
            window_caption.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFABABAB"));
            if (cw != null)
            {
                cw.ScrollViewer_string.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF3B3A3A"));
                cw.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFABABAB"));
            }
            if (startUp_f == false)
            {
                fileRead();
            }
        }

        private void checkBox_dispMode_unchecked(object sender, RoutedEventArgs e)
        {
            // Sets white backgrounds on both views and re-reads the caption file so the text takes
            // the light-mode brushes.
            ScrollViewer_string.Background = System.Windows.Media.Brushes.White;
            window_caption.Background = System.Windows.Media.Brushes.White;
            if (cw != null)
            {
                cw.ScrollViewer_string.Background = System.Windows.Media.Brushes.White;
                cw.Background = System.Windows.Media.Brushes.White;
            }
            fileRead();
        }

        private void checkBox_windowSeparation_checked(object sender, RoutedEventArgs e)
        {
            // Shows the caption window and shrinks this window to 280 px while keeping its bottom
            // edge; for example, Top 100 and Height 470 become Top 290 and Height 280. This
            // window's own scroll viewer is hidden.
            if (cw != null)
            {
                cw.Show();
            }

            this.Top = this.Top + this.Height - 280;
            this.Height = 280;
            this.ScrollViewer_string.Visibility = Visibility.Hidden;
        }

        private void checkBox_windowSeparation_unchecked(object sender, RoutedEventArgs e)
        {
            // Hides the caption window and restores height 470. Top moves up by the 190 px
            // difference so the bottom edge stays in place, but it is never set above 0.
            if (cw != null)
            {
                cw.Hide();
            }
            double wTop = this.Top - 190;
            if (wTop < 0)
            {
                this.Top = 0;
            }
            else
            {
                this.Top = wTop;
            }
            this.Height = 470;
            this.ScrollViewer_string.Visibility = Visibility.Visible;
        }
    }
}
