// Stand-in for Syncfusion's SfAutoComplete (Syncfusion.SfAutoComplete.XForms, a paid licence): a
// plain Xamarin.Forms view holding the suggestions (DataSource) and the chosen one (SelectedItem).
using System.Collections;
using Xamarin.Forms;

namespace Syncfusion.SfAutoComplete.XForms
{
    public enum AutoCompleteMode { Suggest, Append, SuggestAppend }

    public class SfAutoComplete : View
    {
        public static readonly BindableProperty DataSourceProperty = BindableProperty.Create(nameof(DataSource), typeof(IEnumerable), typeof(SfAutoComplete));

        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfAutoComplete), null, BindingMode.TwoWay);

        public IEnumerable DataSource { get => (IEnumerable)GetValue(DataSourceProperty); set => SetValue(DataSourceProperty, value); }

        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }

        /// <summary>
        /// These are plain properties here, unlike Syncfusion's bindable ones, so bindings cannot
        /// target this one or the two below.
        /// </summary>
        public string DisplayMemberPath { get; set; }

        public DataTemplate ItemTemplate { get; set; }

        public AutoCompleteMode AutoCompleteMode { get; set; }
    }
}
