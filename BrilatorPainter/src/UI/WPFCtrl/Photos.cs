using System.Collections.ObjectModel;

namespace Brilator.Painter.UI.WPFCtrl
{
    /// <summary>
    /// A bindable list of Photo items, used as the DataContext/ItemsSource of the thumbnail lists.
    /// </summary>
    public class Photos : ObservableCollection<Photo>
    {
    }
}
