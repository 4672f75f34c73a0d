/*
 * Shows a caption strip that scrolls sideways in its own window, driven by a main window that owns
 * the controls, the stopwatch and the play state. fileRead loads a Shift_JIS text file, splits it
 * into text runs and <...> tags, and builds one TextBlock per entry on Canvas_string. It then
 * calls timeCalc, which lays the blocks out left to right, derives a speed in pixels per
 * millisecond and the end time of every entry, and rebuilds the storyboard. telop_disp takes the
 * main window's elapsed time and either sets the scroll offset (frame mode) or starts and stops
 * the storyboard (animation mode), stepping telop_index through the entries and holding the strip
 * still across pause tags. Outside play state 1, moving the scroll bar maps the offset back to an
 * entry index. Entries in stringArray, pauseTime, stringWidth and stringTime share one index, and
 * Canvas_string.Children holds each entry one slot later because its first child is kept.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using static caption3.MainWindow;

namespace caption3
{
    /// <summary>
    /// captionWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class captionWindow : Window
    {
        /// <summary>
        /// Holds at most one animation on Canvas.Left, which timeCalc replaces; it is begun as
        /// controllable so telop_disp can query and stop it through Canvas_string.
        /// </summary>
        public Storyboard storyboard = new Storyboard();
        DoubleAnimation animation;

        MainWindow mw;

        public double scrollValue2;

        string telopText;
        int charNum;
        int wordNum;
        /// <summary>
        /// Parsed entries in file order: plain text runs, and whole tags such as &lt;P5&gt; with
        /// their angle brackets.
        /// </summary>
        ArrayList stringArray;
        /// <summary>
        /// Per-entry arrays indexed like stringArray; their fixed size of 10000 caps how many
        /// entries a file may produce. pauseTime holds seconds from a P tag and zero for every
        /// other entry, and a non-zero value is what marks an entry as a pause throughout the
        /// class.
        /// </summary>
        int[] pauseTime;
        double[] stringWidth;
        /// <summary>
        /// Cumulative end time of each entry in milliseconds, pauses included, counted from the
        /// start of playback.
        /// </summary>
        double[] stringTime;
        double totalStringWidth;
        /// <summary>
        /// Scroll speed in pixels per millisecond, set by timeCalc.
        /// </summary>
        double scrollms;
        double totalStringTime;
        /// <summary>
        /// True only while a resize runs timeCalc, so the existing animation is not replaced.
        /// </summary>
        bool windowSizeFlag;

        /// <summary>
        /// Last elapsed time seen on a text entry; it stays fixed during a pause, so the strip
        /// holds its position.
        /// </summary>
        long telop_time;
        public int telop_index;
        double scrollValue;
        /// <summary>
        /// Sum of the pause durations already passed, subtracted from elapsed time so that pauses
        /// do not move the strip.
        /// </summary>
        public double pauseTimeMillisec;

        public captionWindow(MainWindow mwo)
        {
            stringArray = new ArrayList();
            pauseTime = new int[10000];
            stringWidth = new double[10000];
            stringTime = new double[10000];

            InitializeComponent();
            mw = mwo;
            // Mode selection is applied once the content has rendered; see window_rendered.
            ContentRendered += (s, e) => window_rendered();

            // The frame-rate box must already hold integer text here, or int.Parse throws.
            Timeline.SetDesiredFrameRate(storyboard, int.Parse(mw.TextBox_FrameRate.Text));
        }

        /// <summary>
        /// 横方向のスクロールバーのスクロール位置が変化したとき
        /// </summary>
        private void ScrollViewer_string_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Keeps the main window's copy of the strip at the same offset.
            mw.ScrollViewer_string.ScrollToHorizontalOffset(ScrollViewer_string.HorizontalOffset);

            double offsetTime = 0;
            // Outside state 1, the state in which telop_disp advances through entries, the offset
            // is mapped back to an entry.
            if (mw.telopPlayState == 0 || mw.telopPlayState == 2)
            {
                // Offset in pixels divided by pixels per millisecond gives scroll time, which
                // leaves pauses out.
                offsetTime = ScrollViewer_string.HorizontalOffset / scrollms;
                pauseTimeMillisec = 0;
                // Each entry's pause is added before the test, so stringTime, which includes
                // pauses, is compared on the same pause-free scale. Example: text ending at 2000,
                // a 3 s pause ending at 5000, text ending at 7000 and an offset time of 3000 give
                // 2000, 2000 and 4000 against 3000. telop_index becomes 2, with 3000 ms of pause
                // already counted. If no entry qualifies, telop_index keeps its old value.
                for (int i = 0; i < stringArray.Count; i++)
                {
                    if (pauseTime[i] != 0)
                    {
                        pauseTimeMillisec += pauseTime[i] * 1000;
                    }
                    if (stringTime[i] - pauseTimeMillisec > offsetTime)
                    {
                        telop_index = i;
                        break;
                    }
                }

            }
        }

        /// <summary>帯が移動する箱のサイズが変わった</summary>
        private void ScrollViewer_string_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Both copies of the strip share one size.
            mw.ScrollViewer_string.Height = ScrollViewer_string.Height;
            mw.ScrollViewer_string.Width = ScrollViewer_string.Width;

            // The flag makes timeCalc re-lay the blocks and recompute the times while keeping the
            // current animation.
            windowSizeFlag = true;
            timeCalc();
            windowSizeFlag = false;
        }

        /// <summary>
        /// 字幕ファイルを読み込む
        /// </summary>
        public void fileRead()
        {
            int nextIndexNum;
            int nextCloseIndex;
            int nowReadStringNum;

            //ファイルを開く
            try
            {
                // Shift_JIS can only be obtained after registering the code-pages provider on .NET
                // Core and later.
                Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                Encoding enc = Encoding.GetEncoding("shift_jis");
                if (File.Exists(mw.TextBox_filename.Text))
                {
                    telopText = File.ReadAllText(mw.TextBox_filename.Text, enc);   //UTF8は不可、shift_jisのみ
                }
                else
                {
                    // The placeholder filename means no file was chosen yet, so it returns without
                    // a message.
                    if (mw.TextBox_filename.Text == "*.txt")
                        return;
                    MessageBox.Show("ファイルがありません");
                    return;
                }
            }
            catch
            {
                // Any read failure returns before anything is cleared, leaving the previously
                // loaded strip in place.
                MessageBox.Show("ファイル読み込みエラー");
                return;
            }


            //全クリア
            mw.font.FontStyle = mw.TextBlock_string.FontStyle;
            stringArray.Clear();
            // Child 0 of the canvas is kept, which is why entry i lives at Children[i + 1]
            // everywhere else.
            Canvas_string.Children.RemoveRange(1, Canvas_string.Children.Count - 1);

            // Only the first 3000 slots are zeroed before the new pauses are written.
            for (int i = 0; i < 3000; i++)
            {
                pauseTime[i] = 0;
                stringWidth[i] = 0;
                stringTime[i] = 0;
            }

            //改行をスペースに変換
            telopText = telopText.Replace('\r', ' ');
            // Line breaks become spaces, so text runs continue across lines.
            telopText = telopText.Replace('\n', ' ');

            //解析
            nowReadStringNum = 0;
            // Walks the text, emitting either the run before the next '<' or a whole <...> tag.
            // Example: "Hi <CRED>there" yields "Hi ", "<CRED>" and "there"; the last run is added
            // after the loop, because no '<' follows it.
            while (telopText.Length - nowReadStringNum > 1)
            {
                nextIndexNum = telopText.IndexOf('<', nowReadStringNum);
                if (nextIndexNum == -1)
                {
                    break;
                }
                else if (nextIndexNum > nowReadStringNum)
                {
                    stringArray.Add(telopText.Substring(nowReadStringNum, nextIndexNum - nowReadStringNum));
                    nowReadStringNum = nextIndexNum;
                }
                else if (nextIndexNum == nowReadStringNum)
                {
                    nextCloseIndex = telopText.IndexOf('>', nowReadStringNum);
                    if (nextCloseIndex == -1)
                    {
                        // An unclosed tag ends parsing; the entries found so far are kept.
                        MessageBox.Show("ファイル読み込みエラー<>不正");
                        nowReadStringNum = telopText.Length;
                        break;
                    }
                    stringArray.Add(telopText.Substring(nextIndexNum, nextCloseIndex - nextIndexNum + 1));
                    nowReadStringNum = nextCloseIndex + 1;
                }
            }
            // A remainder of only one character is not added.
            if (telopText.Length - nowReadStringNum > 1)
            {
                stringArray.Add(telopText.Substring(nowReadStringNum, telopText.Length - nowReadStringNum));
            }

            charNum = 0;
            wordNum = 0;
            // Current colour, set by the last C tag; text before any C tag uses BLACK.
            string color = "BLACK";
            for (int i = 0; i < stringArray.Count; i++)
            {
                // Entries without '<' are text; everything else is a tag.
                if (((string)stringArray[i]).IndexOf('<') == -1)    //表示項目
                {
                    charNum += ((string)stringArray[i]).Length;
                    // Counts words by jumping from each position to the next mw.reserveChar
                    // separator. Example with a space as separator, "ab cd": at 0 the next
                    // separator is at 2, so one word is counted and j moves past it. At the last
                    // index no separator remains, so the final word is counted, giving 2.
                    for (int j = 0; j < ((string)stringArray[i]).Length; j++)
                    {
                        nextIndexNum = ((string)stringArray[i]).IndexOfAny(mw.reserveChar, j);
                        if (nextIndexNum > j + 1)
                        {
                            wordNum++;
                            j = nextIndexNum;
                        }
                        if (j == ((string)stringArray[i]).Length - 1 && ((string)stringArray[i]).IndexOfAny(mw.reserveChar, j) == -1)
                        {
                            wordNum++;
                        }
                    }
                    TextBlock tBlockt = new TextBlock();
                    tBlockt.Text = (string)stringArray[i];
                    tBlockt.FontFamily = mw.font.FontFamily;
                    tBlockt.FontSize = mw.font.FontSize;
                    tBlockt.FontWeight = mw.font.FontWeight;
                    tBlockt.FontStyle = mw.font.FontStyle;
                    tBlockt.FontStretch = mw.font.FontStretch;


                    // When checkBox_dispMode is checked, each colour uses a lighter variant; a
                    // name not listed here leaves the block's default foreground.
                    switch (color)
                    {
                        case "BLACK":
                            if (mw.checkBox_dispMode.IsChecked == true)
                                tBlockt.Foreground = Brushes.White;
                            else
                                tBlockt.Foreground = Brushes.Black;
                            break;
                        case "RED":
                            if (mw.checkBox_dispMode.IsChecked == true)
                                tBlockt.Foreground = Brushes.HotPink;
                            else
                                tBlockt.Foreground = Brushes.Red;
                            break;
                        case "BLUE":
                            if (mw.checkBox_dispMode.IsChecked == true)
                                tBlockt.Foreground = Brushes.Cyan;
                            else
                                tBlockt.Foreground = Brushes.Blue;
                            break;
                        case "GREEN":
                            if (mw.checkBox_dispMode.IsChecked == true)
                                tBlockt.Foreground = Brushes.GreenYellow;
                            else
                                tBlockt.Foreground = Brushes.Green;
                            break;
                        case "MAGENDA":
                            if (mw.checkBox_dispMode.IsChecked == true)
                                tBlockt.Foreground = Brushes.Magenta;
                            else
                                tBlockt.Foreground = Brushes.Magenta;
                            break;
                    }
                    Canvas_string.Children.Add(tBlockt);
                }
                else
                {
                    // The tag letter at index 1 picks the action, and the text between it and '>'
                    // is its argument; for example, <CRED> sets RED and <P5> sets a 5-second
                    // pause.
                    nextIndexNum = ((string)stringArray[i]).IndexOf('>', 0);
                    switch (((string)stringArray[i])[1])
                    {
                        case 'C':
                            color = ((string)stringArray[i]).Substring(2, nextIndexNum - 2);
                            break;
                        case 'P':
                            // A non-numeric argument leaves 0, so the tag is then treated as a
                            // zero-width text entry.
                            int.TryParse(((string)stringArray[i]).Substring(2, nextIndexNum - 2), out pauseTime[i]);
                            break;
                        case 'I':
                            mw.font.FontStyle = FontStyles.Italic;
                            break;
                        case 'N':
                            mw.font.FontStyle = FontStyles.Normal;
                            break;
                    }
                    
                    // Every tag still gets a one-space block, so the canvas children stay aligned
                    // with stringArray.
                    TextBlock tBlockt2 = new TextBlock();
                    tBlockt2.Text = " ";
                    Canvas_string.Children.Add(tBlockt2);
                }
            }
            // Without words the speed cannot be derived, so timeCalc is skipped.
            if (wordNum <= 0)
            {
                MessageBox.Show("ファイル読み込みエラー \r\nファイルが空またはファイルの先頭と最後に<○○○>がない可能性があります。");
                return;
            }
            timeCalc(); //帯の長さと基準時間を計算して設定 
        }

        /// <summary>
        /// 表示文字数の表示などのＵＩの更新、帯の長さと基準時間を計算して設定
        /// </summary>
        public void timeCalc()
        {
            double textPos = 0;           //各文字をオフセット
            totalStringWidth = 0;

            //NaNの場合、値セットしてループ関係を抜けておく
            try
            {
                // A box holding "NaN" parses to NaN and is reset; text that does not parse throws,
                // and the catch resets only the box for the selected mode.
                if (double.IsNaN(double.Parse(mw.TextBox_veloWord.Text)))
                {
                    mw.TextBox_veloWord.Text = "100";
                }
                if (double.IsNaN(double.Parse(mw.TextBox_veloChar.Text)))
                {
                    mw.TextBox_veloChar.Text = "100";
                }
            }
            catch
            {
                if (mw.radioButton_veloWord.IsChecked == true)
                {
                    mw.TextBox_veloWord.Text = "100";
                }
                if (mw.radioButton_veloChar.IsChecked == true)
                {
                    mw.TextBox_veloChar.Text = "100";
                }
            }


            try
            {
                if (double.IsNaN(double.Parse(mw.TextBox_FrameRate.Text)))
                {
                    mw.TextBox_FrameRate.Text = "60";
                }
                // The frame rate must be a whole number; anything else falls back to 60 below.
                int.Parse(mw.TextBox_FrameRate.Text);
            }
            catch
            {
                mw.TextBox_FrameRate.Text = "60";
            }
            // Clamps the frame rate into the range 1 to 60.
            if (int.Parse(mw.TextBox_FrameRate.Text) <= 0)
            {
                mw.TextBox_FrameRate.Text = "1";
            }
            if (int.Parse(mw.TextBox_FrameRate.Text) > 60)
            {
                mw.TextBox_FrameRate.Text = "60";
            }


            Timeline.SetDesiredFrameRate(storyboard, int.Parse(mw.TextBox_FrameRate.Text));

            mw.Label_charCount.Content = charNum + " 文字";
            mw.Label_wordCount.Content = wordNum + " 単語";

            // The box for the selected mode is the input, and the other is derived through the
            // ratio of characters to words. Example: 100 words per minute with 500 characters and
            // 100 words gives 500.00 characters per minute.
            if (mw.radioButton_veloWord.IsChecked == true)
            {
                mw.TextBox_veloChar.Text = (double.Parse(mw.TextBox_veloWord.Text) * charNum / wordNum).ToString("f2");
            }
            if (mw.radioButton_veloChar.IsChecked == true)
            {
                mw.TextBox_veloWord.Text = (double.Parse(mw.TextBox_veloChar.Text) * wordNum / charNum).ToString("f2");
            }
            Canvas_string.Height = ScrollViewer_string.ActualHeight;

            for (int i = 0; i < stringArray.Count; i++)
            {
                // Text blocks are placed end to end, a quarter of the way down. Pause entries take
                // a full viewport width of blank space instead and do not count toward
                // totalStringWidth, so they do not change the speed.
                if (pauseTime[i] == 0)
                {
                    ((TextBlock)Canvas_string.Children[i + 1]).Margin = new Thickness(textPos,
                            Canvas_string.Height / 4,
                            0,
                            0);
                    // ActualWidth is the width from the last layout pass.
                    var stringWidthInt = ((TextBlock)Canvas_string.Children[i + 1]).ActualWidth;

                    //スペースで書かれていたら箱以上にスペースを取ってしまうから１文字分程度にとどめる
                    if (((TextBlock)Canvas_string.Children[i + 1]).Text == " ")
                    {
                        stringWidthInt = 0;
                    }
                    textPos += stringWidthInt;
                    stringWidth[i] = stringWidthInt;
                    totalStringWidth += stringWidthInt;
                }
                else
                {
                    textPos += ScrollViewer_string.ActualWidth;
                    stringWidth[i] = ScrollViewer_string.ActualWidth;
                }
            }

            Canvas_string.Height = ScrollViewer_string.ActualHeight;
            // The left margin of one viewport width and the extra viewport width at the end let
            // the strip enter from the right edge and leave fully at the left.
            Canvas_string.Width = textPos + ScrollViewer_string.ActualWidth;
            Canvas_string.Margin = new Thickness(ScrollViewer_string.ActualWidth, 0, 0, 0);

            Canvas_cover.Width = Canvas_string.Width + ScrollViewer_string.ActualWidth;

            // Velocity is in words per minute: 100 words at 100 per minute take 60000 ms, and 1200
            // pixels over that time gives 0.02 pixels per millisecond. Zero words give NaN here,
            // which the animation check below skips.
            scrollms = totalStringWidth / (wordNum / (double.Parse(mw.TextBox_veloWord.Text) / 60000));

            double totalPauseTime = 0;

            double hako0 = 0; //初期化
            double hako1 = 0;
            totalStringTime = 0;


            // hako1 adds up time including pauses and is stored as each entry's end time; hako0
            // adds up scroll time only and becomes the animation length.
            for (int i = 0; i < stringArray.Count; i++)
            {
                if (pauseTime[i] == 0)  //表示のとき
                {
                    // A text run that ends the file or comes before a pause also gets the time to
                    // cross the whole viewport, so it has left the box before the pause starts.
                    // Example: width 300, viewport 600 and 0.02 pixels per millisecond give 15000
                    // + 30000 = 45000 ms.
                    if (i == stringArray.Count - 1)
                    {
                        hako1 += stringWidth[i] / scrollms + ScrollViewer_string.ActualWidth / scrollms; //箱の分の時間追加
                        hako0 += stringWidth[i] / scrollms + ScrollViewer_string.ActualWidth / scrollms; //箱の分の時間追加
                    }
                    else
                    {
                        if (pauseTime[i + 1] != 0)
                        {
                            hako1 += stringWidth[i] / scrollms + ScrollViewer_string.ActualWidth / scrollms; //箱の分の時間追加
                            hako0 += stringWidth[i] / scrollms + ScrollViewer_string.ActualWidth / scrollms; //箱の分の時間追加
                        }
                        else
                        {
                            hako1 += stringWidth[i] / scrollms;
                            hako0 += stringWidth[i] / scrollms;
                        }
                    }
                }
                else
                {
                    // Pauses are written in seconds in the file.
                    hako1 += pauseTime[i] * 1000;        //ポーズ時間追加
                    totalPauseTime += pauseTime[i] * 1000;
                }
                stringTime[i] = hako1;
                totalStringTime = hako1;
            }


            // Scroll time is shown in whole minutes and seconds; fractions are dropped.
            hako0 /= 1000;
            int dispSecond = (int)hako0;
            int dispMinute;
            int dispSecond2;
            dispMinute = dispSecond / 60;
            dispSecond2 = dispSecond % 60;

            mw.Label_dispTime.Content = dispMinute + "分 " + dispSecond2 + "秒";


            totalPauseTime /= 1000;
            dispSecond = (int)totalPauseTime;
            dispMinute = dispSecond / 60;
            dispSecond2 = dispSecond % 60;

            mw.Label_pauseTime.Content = dispMinute + "分 " + dispSecond2 + "秒";


            if (mw.motionSelect == motion.anime)
            {
                // Rebuilds the animation only for a finite, non-zero time and not during a resize;
                // it slides the canvas left by its own width over the pause-free scroll time.
                if (totalStringTime != 0 && double.IsNaN(totalStringTime) == false && windowSizeFlag == false)
                {
                    animation = new DoubleAnimation
                    {
                        From = 0,
                        To = -Canvas_string.Width,
                        Duration = TimeSpan.FromSeconds(hako0)
                    };

                    storyboard.Children.Clear();


                    Storyboard.SetTargetName(animation, "Canvas_string");
                    Storyboard.SetTargetProperty(animation, new PropertyPath("(Canvas.Left)"));
                    storyboard.Children.Add(animation);
                }
                // Begin with isControllable true, followed at once by Stop, leaves the storyboard
                // ready but idle, so telop_disp can test its state and start it.
                storyboard.Begin(Canvas_string, true);
                storyboard.Stop(Canvas_string);
            }


            // From here on totalStringTime is in seconds, and telop_disp reads it that way for the
            // remaining-time label.
            totalStringTime /= 1000;
            dispSecond = (int)totalStringTime;
            dispMinute = dispSecond / 60;
            dispSecond2 = dispSecond % 60;
            mw.Label_totalTime.Content = dispMinute + "分 " + dispSecond2 + "秒";
            mw.Label_remainingTime.Content = dispMinute + "分 " + dispSecond2 + "秒";
        }

        /// <summary>
        /// Advances playback for the current elapsed time. stringTime and scrollms must first be
        /// set by timeCalc, and telop_index and pauseTimeMillisec carry over from earlier calls or
        /// the scroll handler.
        /// </summary>
        public void telop_disp()
        {
            // Elapsed time is the main stopwatch plus its offset, in milliseconds.
            long stopwatchMilliseconds = (mw.sw.ElapsedMilliseconds + (long)mw.offsetTime);

            //コンフィグ表示中は再生だけどスクロールしない
            if (mw.telopPlayState == 1)
            {
                // A text entry moves the strip; a pause entry freezes it.
                if (pauseTime[telop_index] == 0)
                {
                    telop_time = stopwatchMilliseconds;
                    if (mw.motionSelect == motion.anime)
                    {
                        if (storyboard.GetCurrentState(Canvas_string) == ClockState.Stopped)
                        {
                            storyboard.Begin(Canvas_string, true);
                        }
                    }

                    if (mw.motionSelect == motion.frameInt)
                    {
                        // Scroll position is pause-free time multiplied by speed. Example: 5000 ms
                        // elapsed with 3000 ms of pauses passed and 0.02 pixels per millisecond
                        // gives 40 pixels.
                        scrollValue = (telop_time - pauseTimeMillisec) * scrollms;
                        ScrollViewer_string.ScrollToHorizontalOffset(scrollValue);
                    }
                }
                else
                {
                    // During a pause that is not the last entry, the animation stops and the
                    // offset is held at the value from the frozen telop_time.
                    if (telop_index < stringArray.Count - 1)
                    {
                        if (mw.motionSelect == motion.anime)
                        {
                            if (storyboard.GetCurrentState(Canvas_string) != ClockState.Stopped)
                            {
                                storyboard.Stop(Canvas_string);
                            }
                        }
                        scrollValue = (telop_time - pauseTimeMillisec) * scrollms;
                        ScrollViewer_string.ScrollToHorizontalOffset(scrollValue);

                        // Counts down the whole seconds until this pause's end time, never going
                        // below zero.
                        double stringTimeMil = (stringTime[telop_index] - mw.sw.ElapsedMilliseconds - mw.offsetTime)/1000;
                        if (stringTimeMil < 0)
                        {
                            stringTimeMil = 0;
                        }
                        mw.Label_pauseCount.Content = stringTimeMil.ToString("f0");
                    }

                }

                // Once elapsed time passes the current entry's end time, its pause is added to
                // pauseTimeMillisec and the next entry becomes current; each call advances at most
                // one entry.
                if (stopwatchMilliseconds >= stringTime[telop_index])
                {
                    if (pauseTime[telop_index] != 0)
                    {
                        pauseTimeMillisec += pauseTime[telop_index] * 1000;
                    }
                    telop_index++;
                    // Past the last entry, playback stops, and both the main window and the strip
                    // return to the start.
                    if (telop_index > (stringArray.Count - 1))
                    {
                        mw.sw.Stop();
                        mw.telopPlayState = 0;
                        mw.dispatcherTimer.Stop();
                        if (mw.motionSelect == motion.anime)
                        {
                            storyboard.Stop(Canvas_string);
                        }
                        ScrollViewer_string.ScrollToHorizontalOffset(0);
                        mw.Button_play.Content = "再生";
                        mw.Button_play.Foreground = Brushes.Black;
                        mw.Label_pauseCount.Content = "0";
                    }
                }

                // Remaining time is in whole seconds: the millisecond count is cast first and then
                // divided by 1000.
                int remainingTimeForDisplay = (int)totalStringTime - (int)stopwatchMilliseconds / 1000;

                int dispMinute = remainingTimeForDisplay / 60;
                int dispSecond = remainingTimeForDisplay % 60;
                mw.Label_remainingTime.Content = dispMinute + "分 " + dispSecond + "秒";
            }
        }

        /// <summary>
        /// 字幕表示ウィンドウを閉じるのではなく隠す
        /// </summary>
        protected virtual void Window_Closing(object sender, CancelEventArgs e)
        {
            // Closing only hides the window, so this instance and its loaded strip are reused; the
            // main window's separation box is unchecked to match.
            e.Cancel = true;
            Hide();
            mw.checkBox_windowSeparation.IsChecked = false;
        }

        private void window_rendered()
        {
            // Index 0 selects frame-by-frame scrolling, which does not use the frame rate, so its
            // controls are hidden; index 1 selects the storyboard and applies the frame rate to
            // it.
            switch (mw.comboBox_amine.SelectedIndex)
            {
                case 0:
                    mw.motionSelect = motion.frameInt;
                    // The controls are changed only once they exist and are loaded.
                    if (mw.label_FrameRate != null && mw.label_FrameRate.IsLoaded)
                    {
                        mw.label_FrameRate.Visibility = System.Windows.Visibility.Hidden;
                    }
                    if (mw.TextBox_FrameRate != null && mw.TextBox_FrameRate.IsLoaded)
                    {
                        mw.TextBox_FrameRate.Visibility = System.Windows.Visibility.Hidden;
                    }
                    break;
                case 1:
                    mw.motionSelect = motion.anime;
                    if (mw.label_FrameRate != null && mw.label_FrameRate.IsLoaded)
                    {
                        mw.label_FrameRate.Visibility = System.Windows.Visibility.Visible;
                    }
                    if (mw.TextBox_FrameRate != null && mw.TextBox_FrameRate.IsLoaded)
                    {
                        mw.TextBox_FrameRate.Visibility = System.Windows.Visibility.Visible;
                    }
                    Timeline.SetDesiredFrameRate(storyboard, int.Parse(mw.TextBox_FrameRate.Text));
                    break;

            }
        }

    }
}
