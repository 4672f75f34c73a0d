// Stand-in for the emanual.Wpf.Dialogs font dialog: the font values that FontDialogEx reads and writes.
using System.Windows;
using System.Windows.Media;

namespace emanual.Wpf.Dialogs
{
    /// <summary>
    /// フォントの指定一式。FontLanguage はフォント名を表示する言語 ("ja-jp" など)。
    /// </summary>
    public class ToolFont
    {
        public FontFamily FontFamily { get; set; }
        public double FontSize { get; set; }
        public FontWeight FontWeight { get; set; }
        public FontStyle FontStyle { get; set; }
        public FontStretch FontStretch { get; set; }
        public string FontLanguage { get; set; }
    }
}
