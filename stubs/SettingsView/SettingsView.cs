// Stand-in for AiForms.SettingsView: a settings list of sections and cells with the bindable properties the
// app's XAML and style set. Values bind two-way; a command or button cell runs its command with its parameter
// when tapped, and a checkbox cell toggles.
using System.Collections.ObjectModel;
using System.Windows.Input;
using Xamarin.Forms;

namespace AiForms.Renderers
{
    [ContentProperty(nameof(Sections))]
    public class SettingsView : View
    {
        public static readonly BindableProperty SeparatorColorProperty = Create<Color>(nameof(SeparatorColor));
        public static readonly BindableProperty HeaderBackgroundColorProperty = Create<Color>(nameof(HeaderBackgroundColor));
        public static readonly BindableProperty CellBackgroundColorProperty = Create<Color>(nameof(CellBackgroundColor));
        public static readonly BindableProperty CellTitleColorProperty = Create<Color>(nameof(CellTitleColor));
        public static readonly BindableProperty CellValueTextColorProperty = Create<Color>(nameof(CellValueTextColor));
        public static readonly BindableProperty CellTitleFontSizeProperty = Create<double>(nameof(CellTitleFontSize));
        public static readonly BindableProperty CellValueTextFontSizeProperty = Create<double>(nameof(CellValueTextFontSize));
        public static readonly BindableProperty CellDescriptionColorProperty = Create<Color>(nameof(CellDescriptionColor));
        public static readonly BindableProperty CellDescriptionFontSizeProperty = Create<double>(nameof(CellDescriptionFontSize));
        public static readonly BindableProperty CellAccentColorProperty = Create<Color>(nameof(CellAccentColor));
        public static readonly BindableProperty SelectedColorProperty = Create<Color>(nameof(SelectedColor));
        public static readonly BindableProperty HeaderTextColorProperty = Create<Color>(nameof(HeaderTextColor));
        public static readonly BindableProperty FooterFontSizeProperty = Create<double>(nameof(FooterFontSize));
        public static readonly BindableProperty FooterTextColorProperty = Create<Color>(nameof(FooterTextColor));

        static BindableProperty Create<T>(string name) => BindableProperty.Create(name, typeof(T), typeof(SettingsView), default(T));

        public SettingsView()
        {
            Sections.CollectionChanged += (s, e) =>
            {
                foreach (Section section in e.NewItems ?? new Section[0])
                    SetInheritedBindingContext(section, BindingContext);
            };
        }

        public ObservableCollection<Section> Sections { get; } = new ObservableCollection<Section>();

        public bool HasUnevenRows { get; set; }
        public bool ShowSectionTopBottomBorder { get; set; }
        /// <summary>
        /// Always -1 here, since nothing measures the list. In AiForms.SettingsView, the renderer
        /// sets this to the height of the visible content after layout.
        /// </summary>
        public double VisibleContentHeight => -1;

        public Color SeparatorColor { get => (Color)GetValue(SeparatorColorProperty); set => SetValue(SeparatorColorProperty, value); }
        public Color HeaderBackgroundColor { get => (Color)GetValue(HeaderBackgroundColorProperty); set => SetValue(HeaderBackgroundColorProperty, value); }
        public Color CellBackgroundColor { get => (Color)GetValue(CellBackgroundColorProperty); set => SetValue(CellBackgroundColorProperty, value); }
        public Color CellTitleColor { get => (Color)GetValue(CellTitleColorProperty); set => SetValue(CellTitleColorProperty, value); }
        public Color CellValueTextColor { get => (Color)GetValue(CellValueTextColorProperty); set => SetValue(CellValueTextColorProperty, value); }
        public double CellTitleFontSize { get => (double)GetValue(CellTitleFontSizeProperty); set => SetValue(CellTitleFontSizeProperty, value); }
        public double CellValueTextFontSize { get => (double)GetValue(CellValueTextFontSizeProperty); set => SetValue(CellValueTextFontSizeProperty, value); }
        public Color CellDescriptionColor { get => (Color)GetValue(CellDescriptionColorProperty); set => SetValue(CellDescriptionColorProperty, value); }
        public double CellDescriptionFontSize { get => (double)GetValue(CellDescriptionFontSizeProperty); set => SetValue(CellDescriptionFontSizeProperty, value); }
        public Color CellAccentColor { get => (Color)GetValue(CellAccentColorProperty); set => SetValue(CellAccentColorProperty, value); }
        public Color SelectedColor { get => (Color)GetValue(SelectedColorProperty); set => SetValue(SelectedColorProperty, value); }
        public Color HeaderTextColor { get => (Color)GetValue(HeaderTextColorProperty); set => SetValue(HeaderTextColorProperty, value); }
        public double FooterFontSize { get => (double)GetValue(FooterFontSizeProperty); set => SetValue(FooterFontSizeProperty, value); }
        public Color FooterTextColor { get => (Color)GetValue(FooterTextColorProperty); set => SetValue(FooterTextColorProperty, value); }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            foreach (var section in Sections)
                SetInheritedBindingContext(section, BindingContext);
        }
    }

    public class Section : TableSectionBase<Cell>
    {
        public string FooterText { get; set; }
    }

    public class CellBase : Cell
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(CellBase));
        public static readonly BindableProperty DescriptionProperty = BindableProperty.Create(nameof(Description), typeof(string), typeof(CellBase));

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public string Description { get => (string)GetValue(DescriptionProperty); set => SetValue(DescriptionProperty, value); }

        [TypeConverter(typeof(FontSizeConverter))]
        public double ValueTextFontSize { get; set; }
    }

    public class EntryCell : CellBase
    {
        public static readonly BindableProperty ValueTextProperty =
            BindableProperty.Create(nameof(ValueText), typeof(string), typeof(EntryCell), null, BindingMode.TwoWay);

        public string ValueText { get => (string)GetValue(ValueTextProperty); set => SetValue(ValueTextProperty, value); }
        public string Placeholder { get; set; }
        public Keyboard Keyboard { get; set; }
        public TextAlignment TextAlignment { get; set; }
    }

    public class CommandCell : CellBase
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(CommandCell));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(CommandCell));
        public static readonly BindableProperty HintTextColorProperty = BindableProperty.Create(nameof(HintTextColor), typeof(Color), typeof(CommandCell), Color.Default);

        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public Color HintTextColor { get => (Color)GetValue(HintTextColorProperty); set => SetValue(HintTextColorProperty, value); }
        [TypeConverter(typeof(SizeTypeConverter))]
        public Size IconSize { get; set; }
        public bool HideArrowIndicator { get; set; }
        public bool KeepSelectedUntilBack { get; set; }
        public string HintText { get; set; }

        [TypeConverter(typeof(FontSizeConverter))]
        public double HintFontSize { get; set; }

        public FontAttributes HintFontAttributes { get; set; }

        protected override void OnTapped()
        {
            base.OnTapped();
            if (Command?.CanExecute(CommandParameter) == true)
                Command.Execute(CommandParameter);
        }
    }

    public class NumberPickerCell : CellBase
    {
        public static readonly BindableProperty NumberProperty =
            BindableProperty.Create(nameof(Number), typeof(int), typeof(NumberPickerCell), 0, BindingMode.TwoWay);

        public int Number { get => (int)GetValue(NumberProperty); set => SetValue(NumberProperty, value); }
        public int Min { get; set; }
        public int Max { get; set; }
        public string PickerTitle { get; set; }
        public string Unit { get; set; }
    }

    public class CheckboxCell : CellBase
    {
        public static readonly BindableProperty CheckedProperty =
            BindableProperty.Create(nameof(Checked), typeof(bool), typeof(CheckboxCell), false, BindingMode.TwoWay);

        public bool Checked { get => (bool)GetValue(CheckedProperty); set => SetValue(CheckedProperty, value); }

        protected override void OnTapped()
        {
            base.OnTapped();
            Checked = !Checked;
        }
    }

    public class ButtonCell : CommandCell
    {
        public static readonly BindableProperty TitleColorProperty = BindableProperty.Create(nameof(TitleColor), typeof(Color), typeof(ButtonCell), Color.Default);

        public Color TitleColor { get => (Color)GetValue(TitleColorProperty); set => SetValue(TitleColorProperty, value); }
        public TextAlignment TitleAlignment { get; set; }
    }
}
