/*
 * A view whose Text binds two-way and whose suggestion source is watched for changes. The
 * ItemsSource setter moves the collection-change handler from the old source to the new one, and
 * every change is re-raised through ItemSourceCollectionChanged with this control as sender.
 */
using System.Collections;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace TennisUmpireXamarin.Controls
{
    /// <summary>
    /// A text box that suggests the items of ItemsSource. Changes of an observable source are passed
    /// on through ItemSourceCollectionChanged; a new source is announced as a Reset.
    /// </summary>
    public class AutoCompleteTextBox : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(AutoCompleteTextBox), null, BindingMode.TwoWay);

        private IEnumerable _itemsSource;

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public IEnumerable ItemsSource
        {
            get => _itemsSource;
            set
            {
                // Unhooking the old source stops it from raising events for this control after it
                // has been replaced.
                if (_itemsSource is INotifyCollectionChanged oldSource)
                    oldSource.CollectionChanged -= OnItemsSourceCollectionChanged;
                // Assigning the same source again unhooks and rehooks it, so it still has exactly
                // one handler.
                _itemsSource = value;
                if (_itemsSource is INotifyCollectionChanged newSource)
                    newSource.CollectionChanged += OnItemsSourceCollectionChanged;
                // Raised even when the new value is null or not observable, so listeners always
                // reload.
                OnItemsSourceCollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        public event NotifyCollectionChangedEventHandler ItemSourceCollectionChanged;

        private void OnItemsSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The sender is replaced by the control, and the arguments pass through unchanged.
            ItemSourceCollectionChanged?.Invoke(this, e);
        }
    }
}
