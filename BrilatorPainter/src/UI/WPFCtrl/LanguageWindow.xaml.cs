/*
 * Lets the user pick one of three UI languages in a modal dialog. The constructor pre-checks the
 * radio button that matches the current thread's UI culture. Selection_Changed turns the chosen
 * button into a culture tag and stores it in languageString. OK and Cancel only set DialogResult,
 * and the caller reads languageString afterwards.
 */
using System.Windows;
using System.Windows.Controls;
using CommonLib;
using System.Threading;

namespace Brilator.Painter.UI.WPFCtrl
{
    /// <summary>
    /// Interaction logic for LanguageWindow.xaml
    /// </summary>
    public partial class LanguageWindow : BaseWindow
    {
        /// <summary>
        /// Holds the chosen culture tag and stays null until Selection_Changed assigns one.
        /// </summary>
        public string languageString;

        public LanguageWindow()
        {
            InitializeComponent();

            this.hideWindowResizeGrip = true;

            // Name is a tag such as "zh-CN", and any culture other than the three listed leaves
            // every button unchecked.
            string culture = Thread.CurrentThread.CurrentUICulture.Name;
            switch (culture)
            {
                case "zh-CN":
                    this.SimplifiedChinese.IsChecked = true;
                    break;
                case "zh-TW":
                    this.TraditionalChinese.IsChecked = true;
                    break;
                case "en-US":
                    this.English.IsChecked = true;
                    break;
                default:
                    break;
            }
        }

        private void Selection_Changed(object sender, RoutedEventArgs e)
        {
            // Matches on the control's Name, so renaming a radio button in XAML means changing
            // these case labels too.
            switch (((RadioButton)sender).Name)
            {
                case "SimplifiedChinese":
                    this.languageString = "zh-CN";
                    break;
                case "TraditionalChinese":
                    this.languageString = "zh-TW";
                    break;
                case "English":
                    this.languageString = "en-US";
                    break;
                default:
                    break;
            }
        }

        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            // A true result tells the caller that languageString holds the confirmed choice.
            this.DialogResult = true;
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
