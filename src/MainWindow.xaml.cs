/*
 * Converts text between the two text boxes in both directions, using the encoding chosen in the
 * combo box. The checkbox switches all four buttons between Base64 and URL conversions and numeric
 * character references and HTML entities. Each button handler reads the mode when it is clicked.
 * Each text box shows a grey hint while it is empty and unfocused, and handlers treat text equal
 * to a hint as no input. Status messages go to a label, and a background loop sharing an
 * AutoResetEvent with ShowMessage clears them after a quiet period.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Controls;
using EncodingTool.Properties;
using System.Web;
using System.Reflection;

namespace EncodingTool
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Stays null until the first ShowMessage call and is set then, so only one clearing loop
        /// is ever started.
        /// </summary>
        private ThreadStart _hideThread;
        /// <summary>
        /// Both hint strings also serve as "empty" markers: text equal to either one counts as no
        /// input in every handler.
        /// </summary>
        private string _orgHint = Properties.Resources.OrgText;
        private string _ecdHint = Properties.Resources.EcdText;
        private Brush _textBrush = Brushes.Black;
        private Brush _hintBrush = Brushes.Silver;
        private double _textSize = 12;
        private double _hintSize = 24;
        /// <summary>
        /// Starts unsignaled; ShowMessage sets it and HideMessage waits on it, and each wait that
        /// succeeds resets it.
        /// </summary>
        private AutoResetEvent _startHandel = new AutoResetEvent(false);

        public MainWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //设置原始文本框
            this.TBX_Org.Text = _orgHint;
            // Colour and size change together; each place that swaps hint and real text sets both
            // again.
            this.TBX_Org.Foreground = _hintBrush;
            this.TBX_Org.FontSize = _hintSize;

            //设置编码文本框
            this.TBX_Encoded.Text = _ecdHint;
            this.TBX_Encoded.Foreground = _hintBrush;
            this.TBX_Encoded.FontSize = _hintSize;

            //设置字符编码下拉框
            EncodingInfo[] encods = Encoding.GetEncodings();
            // The combo box lists encodings in sorted order, so an item's index is its position
            // after this sort.
            Array.Sort(encods, EncodingCompare);
            this.CBX_Encoding.ItemsSource = encods;
            // The default encoding is picked by position in the sorted list, so which one it is
            // depends on the encodings the platform reports.
            this.CBX_Encoding.SelectedIndex = 52;
            this.CHB_ToBase64.IsChecked = true;
        }

        /// <summary>
        /// 编码显示名称比较方法
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        private static int EncodingCompare(EncodingInfo x, EncodingInfo y)
        {
            // string.CompareTo compares by the current culture.
            return x.DisplayName.CompareTo(y.DisplayName);
        }

        /// <summary>
        /// 编码转换器封装
        /// </summary>
        private Encoding _Encoding
        {
            // Read fresh from the current selection on each access, so a new choice applies on the
            // next click.
            get { return (CBX_Encoding.SelectedItem as EncodingInfo).GetEncoding(); }
        }

        /// <summary>
        /// 显示错误消息
        /// </summary>
        /// <param name="mes"></param>
        private void ShowMessage(string mes)
        {
            this.LB_Message.Content = mes;
            // Signalled before the loop is first started; the loop's first wait picks this signal
            // up.
            this._startHandel.Set();
            if (_hideThread == null)
            {
                _hideThread = new ThreadStart(HideMessage);
                // Runs HideMessage asynchronously; its loop never returns, so it keeps serving
                // later messages.
                _hideThread.BeginInvoke(null, null);
            }
        }

        /// <summary>
        /// 在后台线程中延时隐藏错误消息
        /// </summary>
        private void HideMessage()
        {
            while (true)
            {
                _startHandel.WaitOne();
                Thread.Sleep(5000);
                // Any message shown during the sleep left a signal, which restarts the delay: with
                // messages at 0s and 3s, this check at 5s sees the signal and the label clears at
                // about 10s.
                while (_startHandel.WaitOne(1))
                {
                    Thread.Sleep(5000);
                }
                // The label belongs to the UI thread, so the update is marshalled through its
                // Dispatcher.
                LB_Message.Dispatcher.Invoke(() => { LB_Message.Content = ""; });
            }
        }

        /// <summary>
        /// 将按钮文本修改为转换为Base64字符串时显示的文本
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CHB_ToBase64_Checked(object sender, RoutedEventArgs e)
        {
            this.BTN_Encode.Content = "Text Encode(Base64)";
            this.BTN_Decode.Content = "Text Decode(Base64)";
            this.BTN_URLEncode.Content = "URL Encode";
            this.BTN_URLDecode.Content = "URL Decode";
        }

        /// <summary>
        /// 将按钮文本修改为不转换为Base64字符串时显示的文本
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CHB_ToBase64_Unchecked(object sender, RoutedEventArgs e)
        {
            // With the box unchecked, the same click handlers produce numeric character references
            // and HTML entities.
            this.BTN_Encode.Content = "Character Encode";
            this.BTN_Decode.Content = "Character Decode";
            this.BTN_URLEncode.Content = "HTML Encode";
            this.BTN_URLDecode.Content = "HTML Decode";
        }

        /// <summary>
        /// 两个文本框触发的事件处理函数,处理显示默认文字
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TBX_Change(object sender, RoutedEventArgs e)
        {
            TextBox tbs = sender as TextBox;
            string text = tbs.Text;
            // The action depends on whether the box has focus when the event fires.
            if (tbs.IsFocused)
            {//如果是获得焦点，则隐藏默认文字，还原字体大小
                // Either hint is cleared, whichever box it is in.
                if (text == _orgHint || text == _ecdHint)
                {
                    tbs.Text = "";
                    tbs.Foreground = _textBrush;
                    tbs.FontSize = _textSize;
                }
            }
            else if (!tbs.IsFocused && text == "")
            {//如果失去焦点，则显示默认文本，修改字体大小
                // The hint is picked by the control's Name, so renaming a box changes which hint
                // it gets back.
                tbs.Text = tbs.Name == "TBX_Org" ? _orgHint : _ecdHint;
                tbs.Foreground = _hintBrush;
                tbs.FontSize = _hintSize;
            }
        }

        /// <summary>
        /// 编码按钮事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BTN_Encode_Click(object sender, RoutedEventArgs e)
        {
            string str = TBX_Org.Text;
            if (str != _orgHint)
            {
                if (CHB_ToBase64.IsChecked.Value)
                {
                    // With a UTF-8 selection, "A" gives byte 0x41 and then "QQ==".
                    TBX_Encoded.Text = Convert.ToBase64String(_Encoding.GetBytes(str));
                }
                else
                {
                    // This path ignores the selected encoding and uses only UTF-16 code units.
                    TBX_Encoded.Text = StringToCode(str);
                }
                // The target may still carry hint styling, so real-text styling is applied again.
                TBX_Encoded.Foreground = _textBrush;
                TBX_Encoded.FontSize = _textSize;
            }
            else
            {
                this.TBX_Org.Focus();
                ShowMessage("Please input your original text!");
            }
        }

        /// <summary>
        /// 解码按钮事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BTN_Decode_Click(object sender, RoutedEventArgs e)
        {
            string str = TBX_Encoded.Text;
            if (str != _ecdHint)
            {
                if (CHB_ToBase64.IsChecked.Value)
                {
                    byte[] bs;
                    try
                    {
                        // Any exception in decoding or in GetString shows the message and returns,
                        // leaving TBX_Org and its style unchanged.
                        bs = Convert.FromBase64String(str);
                        TBX_Org.Text = _Encoding.GetString(bs);
                    }
                    catch (Exception)
                    {
                        this.ShowMessage("The encoded text must be Base64 string!");
                        return;
                    }

                }
                else
                {
                    // Decimal and hex references are both read: "&#72;&#x69;" becomes "Hi".
                    TBX_Org.Text = CodeToString(str);
                }
                TBX_Org.Foreground = _textBrush;
                TBX_Org.FontSize = _textSize;

            }
            else
            {
                this.TBX_Encoded.Focus();
                ShowMessage("Please input your encoded text!");
            }
        }

        /// <summary>
        /// 字符转Unicode码值字符串(形如: &#18000;&#32323;&#123;)
        /// </summary>
        /// <param name="str">字符串</param>
        /// <returns></returns>
        private string StringToCode(string str)
        {
            // Capacity guess of 5 chars per input char; "&#65;" is exactly 5, longer codes just
            // let the builder grow.
            StringBuilder sb = new StringBuilder(str.Length * 5);
            foreach (char ch in str)
            {
                // Each UTF-16 code unit is written separately, so a character outside the BMP
                // becomes two references, one per surrogate, e.g. "&#55357;&#56832;".
                sb.Append("&#");
                sb.Append((int)ch);
                sb.Append(';');
            }
            return sb.ToString();
        }

        /// <summary>
        /// Unicode码值字符串（形如: &#18000;&#32323;&#123;）转字符串
        /// </summary>
        /// <param name="code">Unicode码值字符串</param>
        /// <returns></returns>
        private string CodeToString(string code)
        {
            // Lookarounds return only the body between "&#" and ";", so "&#65;&#x42;" yields "65"
            // and "x42"; text outside references is dropped, not copied.
            Regex reg = new Regex(@"(?<=&#)(\d+|x[0-9a-fA-F]+)(?=;)");
            MatchCollection mcs = reg.Matches(code);
            // Capacity is a quarter of the input length: "&#65;" has length 5 and gives 1.
            StringBuilder sb = new StringBuilder(code.Length >> 2);
            int val;
            foreach (Match fit in mcs)
            {
                // Body starting with "x" is hex ("x42" -> 66 -> 'B'); a body like "4x2" never
                // matches, and a value too large for int fails to parse and is skipped silently.
                bool parsed = fit.Value.StartsWith("x")
                    ? int.TryParse(fit.Value.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out val)
                    : int.TryParse(fit.Value, out val);
                if (parsed)
                {
                    // Each value becomes one UTF-16 code unit, so the surrogate pair that
                    // StringToCode writes for one character turns back into that character.
                    sb.Append((char)val);
                }
            }
            return sb.ToString();
        }

        //展示颜色列表
        private void BTN_Color_Click(object sender, RoutedEventArgs e)
        {
            // The brush list is built once by reflection on the first click and reused after that.
            if (LV_Colors.ItemsSource == null)
            {
                PropertyInfo[] ppis = typeof(Brushes).GetProperties();
                IDictionary<string, Brush> brushs = new Dictionary<string, Brush>();
                foreach (PropertyInfo ppi in ppis)
                {
                    // The Brushes properties are static, so GetValue gets no instance; keyed by
                    // property name, the list items are KeyValuePair values.
                    brushs.Add(ppi.Name, ppi.GetValue(null, null) as Brush);
                }
                LV_Colors.ItemsSource = brushs;
            }
            LV_Colors.Visibility = LV_Colors.Visibility == Visibility.Collapsed ?
                Visibility.Visible : Visibility.Collapsed;
            // The button's text also holds the toggle state, so it must match the literal "Colors"
            // exactly.
            BTN_Color.Content = BTN_Color.Content.Equals("Colors") ? "Hide" : "Colors";
        }

        /// <summary>
        /// 颜色列表项移动触发事件，更新展式效果
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LV_Colors_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            KeyValuePair<string, Brush> brush;
            try
            {
                // Unboxing a null SelectedItem throws, so this catch also covers the moment when
                // nothing is selected.
                brush = (KeyValuePair<string, Brush>)LV_Colors.SelectedItem;
            }
            catch
            {
                return;
            }
            // A solid brush prints its colour as #AARRGGBB.
            this.ShowMessage(brush.Key + " , aRGB(" + brush.Value + ") .");
        }

        //显示帮助信息
        private void BTN_Help_Click(object sender, RoutedEventArgs e)
        {
            LB_About.Visibility = LB_About.Visibility == Visibility.Collapsed ?
                Visibility.Visible : Visibility.Collapsed;
            // Works like the Colors toggle, with the literal "About" as the state.
            BTN_Help.Content = BTN_Help.Content.Equals("About") ? "Hide" : "About";
        }

        /// <summary>
        /// URL编码按钮触发事件,8位编码
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BTN_URLEncode_Click(object sender, RoutedEventArgs e)
        {
            string str = TBX_Org.Text;
            if (str != _orgHint)
            {
                if (CHB_ToBase64.IsChecked.Value)
                {
                    // Uses the selected encoding for bytes: with UTF-8, a space becomes "+" and
                    // "é" becomes "%c3%a9".
                    TBX_Encoded.Text = HttpUtility.UrlEncode(str, _Encoding);
                }
                else
                {
                    // HTML encoding escapes characters such as <, > and & and does not use the
                    // selected encoding.
                    TBX_Encoded.Text = HttpUtility.HtmlEncode(str);
                }
                TBX_Encoded.Foreground = _textBrush;
                TBX_Encoded.FontSize = _textSize;
            }
            else
            {
                this.TBX_Org.Focus();
                ShowMessage("Please input your original text!");
            }
        }

        /// <summary>
        /// URL解码按钮触发事件，8位编码
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BTN_URLDecode_Click(object sender, RoutedEventArgs e)
        {
            string str = TBX_Encoded.Text;
            if (str != _ecdHint)
            {
                if (CHB_ToBase64.IsChecked.Value)
                {
                    // "+" becomes a space, and percent-escaped bytes are read with the selected
                    // encoding.
                    TBX_Org.Text = HttpUtility.UrlDecode(str, _Encoding);
                }
                else
                {
                    // Unlike CodeToString, this path decodes named entities as well and keeps text
                    // that lies outside entities.
                    TBX_Org.Text = HttpUtility.HtmlDecode(str);
                }
                // Result styling is applied again, as in the other handlers, since TBX_Org may
                // still look like a hint.
                TBX_Org.Foreground = _textBrush;
                TBX_Org.FontSize = _textSize;

            }
            else
            {
                this.TBX_Encoded.Focus();
                ShowMessage("Please input your encoded text!");
            }

        }

    }
}
