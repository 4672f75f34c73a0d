// Stand-in for the emanual.Wpf.Dialogs font dialog: a small working font dialog written from its callers.
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;

namespace emanual.Wpf.Dialogs
{
    /// <summary>
    /// フォント選択ダイアログ。Font の値で始まり、OK のときだけ選択を Font に書き込む。
    /// </summary>
    public partial class FontDialogEx : Window
    {
        public ToolFont Font { get; set; }
        public string SampleText { get; set; }

        public FontDialogEx()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            TextBox_size.Text = Font.FontSize.ToString();
            TextBlock_sample.Text = SampleText;

            // The given family is listed even when it is not installed, so the dialog starts on it.
            XmlLanguage language = XmlLanguage.GetLanguage(Font.FontLanguage);
            List<FontFamily> families = Fonts.SystemFontFamilies.ToList();
            if (!families.Any(f => f.Source == Font.FontFamily.Source))
            {
                families.Add(Font.FontFamily);
            }
            foreach (FontFamily family in families.OrderBy(f => familyName(f, language)))
            {
                var item = new ListBoxItem { Content = familyName(family, language), Tag = family };
                ListBox_family.Items.Add(item);
                if (family.Source == Font.FontFamily.Source)
                {
                    ListBox_family.SelectedItem = item;
                }
            }
            ListBox_family.ScrollIntoView(ListBox_family.SelectedItem);
        }

        // フォント名は FontLanguage の名前、なければソース名
        private static string familyName(FontFamily family, XmlLanguage language)
        {
            string name;
            return family.FamilyNames.TryGetValue(language, out name) ? name : family.Source;
        }

        private void ListBox_family_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox_typeface.Items.Clear();
            if (ListBox_family.SelectedItem is ListBoxItem familyItem)
            {
                foreach (Typeface typeface in ((FontFamily)familyItem.Tag).GetTypefaces())
                {
                    var item = new ListBoxItem { Content = typeface.Weight + " " + typeface.Style + " " + typeface.Stretch, Tag = typeface };
                    ListBox_typeface.Items.Add(item);
                    if (typeface.Weight == Font.FontWeight && typeface.Style == Font.FontStyle && typeface.Stretch == Font.FontStretch)
                    {
                        ListBox_typeface.SelectedItem = item;
                    }
                }
            }
            if (ListBox_typeface.SelectedItem == null && ListBox_typeface.Items.Count > 0)
            {
                ListBox_typeface.SelectedIndex = 0;
            }
            sample_changed(sender, e);
        }

        private void sample_changed(object sender, RoutedEventArgs e)
        {
            var choice = new ToolFont();
            readChoice(choice);
            setFont(TextBlock_sample, choice);
        }

        private void Button_ok_Click(object sender, RoutedEventArgs e)
        {
            readChoice(Font);
            DialogResult = true;
        }

        /// <summary>
        /// 選択中のフォントを choice に書き込む。選択のない項目と不正なサイズは Font の値のまま。
        /// </summary>
        private void readChoice(ToolFont choice)
        {
            choice.FontFamily = ListBox_family.SelectedItem is ListBoxItem familyItem ? (FontFamily)familyItem.Tag : Font.FontFamily;
            if (ListBox_typeface.SelectedItem is ListBoxItem typefaceItem)
            {
                Typeface typeface = (Typeface)typefaceItem.Tag;
                choice.FontWeight = typeface.Weight;
                choice.FontStyle = typeface.Style;
                choice.FontStretch = typeface.Stretch;
            }
            else
            {
                choice.FontWeight = Font.FontWeight;
                choice.FontStyle = Font.FontStyle;
                choice.FontStretch = Font.FontStretch;
            }
            double size;
            choice.FontSize = double.TryParse(TextBox_size.Text, out size) && size > 0 ? size : Font.FontSize;
            choice.FontLanguage = Font.FontLanguage;
        }

        /// <summary>
        /// 選んだフォントを対象 (TextBlock や Control) に設定する
        /// </summary>
        public void SetPropertyToTargetObject(DependencyObject target)
        {
            setFont(target, Font);
        }

        private static void setFont(DependencyObject target, ToolFont font)
        {
            target.SetValue(TextElement.FontFamilyProperty, font.FontFamily);
            target.SetValue(TextElement.FontSizeProperty, font.FontSize);
            target.SetValue(TextElement.FontWeightProperty, font.FontWeight);
            target.SetValue(TextElement.FontStyleProperty, font.FontStyle);
            target.SetValue(TextElement.FontStretchProperty, font.FontStretch);
        }
    }
}
