/*
 * Edits a PropertyCtrl's text formatting in a modal dialog. The constructor lists the installed
 * font families and copies the control's current font, size, bold, italic, underline and alignment
 * into the inputs. OK writes these back and fires the control's text-changed event. Cancel leaves
 * the control untouched. TextAlign raises PropertyChanged so anything bound through the grid's
 * DataContext follows it.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Drawing.Text;
using Brilator.Painter.UI.WPFCtrl;
using CommonLib;

namespace Brilator.Painter.UI.WPFCtrl
{
    /// <summary>
    /// TextPropertyWindow.xaml 的交互逻辑
    /// </summary>
    public partial class TextPropertyWindow : BaseWindow, INotifyPropertyChanged
    {
        PropertyCtrl propertyCtrl;

        public event PropertyChangedEventHandler PropertyChanged;

        private int _textAlign;
        public int TextAlign
        {
            get
            {
                return _textAlign;
            }
            set
            {
                _textAlign = value;
                Notify("TextAlign");
            }
        }

        public TextPropertyWindow(PropertyCtrl property)
        {
            InitializeComponent();
            hideWindowResizeGrip = true;

            // Makes this window the binding source for everything inside the grid, including
            // TextAlign.
            AllGrid.DataContext = this;

            InstalledFontCollection fontCollection = new InstalledFontCollection();
            System.Drawing.FontFamily[] fonts = fontCollection.Families;

            foreach (System.Drawing.FontFamily font in fonts)
            {
                // Families without a regular style are left out of the font list.
                if (font.IsStyleAvailable(System.Drawing.FontStyle.Regular))
                {
                    TextFont.Items.Add(font.Name);
                }
            }

            propertyCtrl = property;
            TextFont.Text = propertyCtrl.TextFontFamily;
            TextSize.Text = propertyCtrl.TextSize.ToString();
            TextBold.IsChecked = propertyCtrl.TextBold;
            TextItalic.IsChecked = propertyCtrl.TextItalic;
            TextUnderLine.IsChecked = propertyCtrl.TextUnderLine;
            TextAlign = propertyCtrl.TextAlign;
        }

        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            propertyCtrl.TextFontFamily = TextFont.Text;
            int size;
            // If the size text is not an integer, the control keeps its old size, but the other
            // settings are still applied.
            if (int.TryParse(TextSize.Text, out size))
            {
                propertyCtrl.TextSize = size;
            }
            propertyCtrl.TextBold = TextBold.IsChecked.Value;
            propertyCtrl.TextItalic = TextItalic.IsChecked.Value;
            propertyCtrl.TextUnderLine = TextUnderLine.IsChecked.Value;
            propertyCtrl.TextAlign = TextAlign;
            // Fired only after every property is assigned, so listeners see the full new set at
            // once.
            propertyCtrl.TextChangedEvent();
            // Setting DialogResult closes a window opened with ShowDialog and returns this value
            // to the caller.
            this.DialogResult = true;
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void Notify(string propName)
        {
            // No handler may be attached yet, so the event is checked for null before it is
            // raised.
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

    }
}
