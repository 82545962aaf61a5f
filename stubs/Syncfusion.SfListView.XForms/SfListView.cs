// Stand-in for Syncfusion's SfListView (Syncfusion.SfListView.XForms, a paid licence): a plain
// Xamarin.Forms view over ItemsSource whose DataSource filter really decides the shown items; the
// device raises its taps and swipes through Tap and Swipe.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.ListView.XForms
{
    public class ItemTappedEventArgs : EventArgs
    {
        public object ItemData { get; set; }
    }

    /// <summary>
    /// Has no Cancel flag, so a SwipeStarted handler cannot stop the swipe, unlike Syncfusion's
    /// SwipeStartedEventArgs.
    /// </summary>
    public class SwipeStartedEventArgs : EventArgs
    {
        public int ItemIndex { get; set; }

        public object ItemData { get; set; }
    }

    public class SwipeEndedEventArgs : EventArgs
    {
        public int ItemIndex { get; set; }

        public object ItemData { get; set; }
    }

    public class DataSource
    {
        readonly SfListView listView;
        Predicate<object> shownFilter;

        internal DataSource(SfListView listView)
        {
            this.listView = listView;
        }

        public Predicate<object> Filter { get; set; }

        /// <summary>
        /// Applies the current Filter to the shown items.
        /// </summary>
        public void RefreshFilter()
        {
            shownFilter = Filter;
        }

        public IList<object> DisplayItems =>
            (listView.ItemsSource?.Cast<object>() ?? Enumerable.Empty<object>()).Where(item => shownFilter == null || shownFilter(item)).ToList();
    }

    public class SfListView : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfListView));

        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfListView), null, BindingMode.TwoWay);

        public SfListView()
        {
            DataSource = new DataSource(this);
        }

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }

        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }

        public DataSource DataSource { get; }

        /// <summary>
        /// Stored only; this stub builds no item or header views from these templates, unlike
        /// Syncfusion.
        /// </summary>
        public DataTemplate ItemTemplate { get; set; }

        public DataTemplate HeaderTemplate { get; set; }

        public DataTemplate RightSwipeTemplate { get; set; }

        /// <summary>
        /// The view that the last swipe opened, kept for reuse as a list keeps its swipe view.
        /// </summary>
        public View SwipeView { get; private set; }

        public int SwipedIndex { get; private set; } = -1;

        public event EventHandler<ItemTappedEventArgs> ItemTapped;

        public event EventHandler<SwipeStartedEventArgs> SwipeStarted;

        public event EventHandler<SwipeEndedEventArgs> SwipeEnded;

        public void Tap(object item)
        {
            SelectedItem = item;
            ItemTapped?.Invoke(this, new ItemTappedEventArgs { ItemData = item });
        }

        public void Swipe(int index)
        {
            if (RightSwipeTemplate == null)
                return;

            var item = DataSource.DisplayItems[index];
            SwipeStarted?.Invoke(this, new SwipeStartedEventArgs { ItemIndex = index, ItemData = item });
            SwipeView = SwipeView ?? (View)RightSwipeTemplate.CreateContent();
            SwipeView.BindingContext = item;
            SwipedIndex = index;
            SwipeEnded?.Invoke(this, new SwipeEndedEventArgs { ItemIndex = index, ItemData = item });
        }

        public void ResetSwipe(bool animated)
        {
            // Only forgets the swiped index: the animated argument is ignored and SwipeView keeps
            // its view, while Syncfusion closes the open swipe view.
            SwipedIndex = -1;
        }
    }
}
