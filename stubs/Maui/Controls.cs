// Stand-in for .NET MAUI Controls (Microsoft.Maui.Controls), which is not served here: the members that
// MauiMusikk calls, and the hooks that the console host (stubs/Host) uses to do the platform's part:
// Shell.ShowTab and CurrentPage, Button.SendClicked, Element.GetVisualChildren. Nothing is drawn.
using System.Collections;
using System.Reflection;

namespace Microsoft.Maui.Controls;

public class BindableObject
{
    internal readonly Dictionary<PropertyInfo, string> Bindings = new();
    object _bindingContext;

    public object BindingContext
    {
        get => _bindingContext;
        set
        {
            _bindingContext = value;
            // Each bound value is read once, here, by plain property name or "." for the context
            // itself; unlike MAUI, later changes on the source object are not followed.
            foreach (var (egenskap, sti) in Bindings)
                egenskap.SetValue(this, sti == "." ? value : value?.GetType().GetProperty(sti)?.GetValue(value));
            // The context is pushed to every visual child, replacing any context a child was
            // given; MAUI passes an inherited context only to children that have none of their
            // own.
            if (this is Element element)
                foreach (var barn in element.GetVisualChildren())
                    barn.BindingContext = value;
        }
    }
}

public class Element : BindableObject
{
    public string StyleId { get; set; }
    public virtual IEnumerable<Element> GetVisualChildren() => [];
}

public class VisualElement : Element
{
    /// <summary>
    /// Nothing lays views out in this stub, so Height stays 0 unless code sets it; in MAUI it is
    /// set by layout and is -1 before that.
    /// </summary>
    public double Height { get; set; }
    public double HeightRequest { get; set; }
    public event EventHandler Loaded;
    internal void SendLoaded() => Loaded?.Invoke(this, EventArgs.Empty);
}

public record struct LayoutOptions(string Alignment)
{
    public static readonly LayoutOptions Fill = new("Fill");
}

public class View : VisualElement
{
    public LayoutOptions VerticalOptions { get; set; }
}

public class Layout : View
{
    public IList<View> Children { get; } = new List<View>();
    public override IEnumerable<Element> GetVisualChildren() => Children;
}

public class Grid : Layout { }
public class VerticalStackLayout : Layout { }
public class HorizontalStackLayout : Layout { }

public class Border : View
{
    public View Content { get; set; }
    public override IEnumerable<Element> GetVisualChildren() => [Content];
}

public class Label : View
{
    public string Text { get; set; }
}

public class Button : View
{
    public string Text { get; set; }
    public object CommandParameter { get; set; }
    public event EventHandler Clicked;
    public void SendClicked() => Clicked?.Invoke(this, EventArgs.Empty);
}

public class TextChangedEventArgs(string newTextValue) : EventArgs
{
    public string NewTextValue => newTextValue;
}

public class InputView : View
{
    string _text;
    public event EventHandler<TextChangedEventArgs> TextChanged;

    public string Text
    {
        get => _text;
        set
        {
            if (_text == value)
                return;
            _text = value;
            TextChanged?.Invoke(this, new TextChangedEventArgs(value));
        }
    }
}

public class Entry : InputView { }
public class Editor : InputView { }

public class SelectionChangedEventArgs(IReadOnlyList<object> currentSelection) : EventArgs
{
    public IReadOnlyList<object> CurrentSelection => currentSelection;
}

public class CollectionView : View
{
    object _selectedItem;
    public IEnumerable ItemsSource { get; set; }
    public DataTemplate ItemTemplate { get; set; }
    public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

    public object SelectedItem
    {
        get => _selectedItem;
        set
        {
            if (Equals(_selectedItem, value))
                return;
            _selectedItem = value;
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(value is null ? [] : [value]));
        }
    }
}

public class DataTemplate
{
    readonly Func<object> _lagInnhold;
    public DataTemplate(Func<object> loadTemplate) => _lagInnhold = loadTemplate;
    public DataTemplate(Type type) => _lagInnhold = () => Activator.CreateInstance(type);
    public object CreateContent() => _lagInnhold();
}

public interface INavigation
{
    Task PushAsync(Page page);
    Task<Page> PopAsync();
}

public class Page : VisualElement
{
    public string Title { get; set; }
    public INavigation Navigation => Shell.Current;
    protected internal virtual void OnAppearing() { }

    // The platform shows an alert; here it is written to standard output.
    public Task DisplayAlert(string title, string message, string cancel)
    {
        Console.WriteLine($"! {title}: {message} [{cancel}]");
        return Task.CompletedTask;
    }

    // A question: its answer is the next line of standard input, the accept button's text for yes.
    public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
    {
        Console.WriteLine($"? {title}: {message} [{accept}/{cancel}]");
        return Task.FromResult(string.Equals(Console.ReadLine()?.Trim(), accept, StringComparison.OrdinalIgnoreCase));
    }
}

public class ContentPage : Page
{
    public View Content { get; set; }
    public override IEnumerable<Element> GetVisualChildren() => [Content];
}

public class Application : Element
{
    public Page MainPage { get; set; }
}

public class ShellContent
{
    internal List<Page> Stakk;
    public string Title { get; set; }
    public DataTemplate ContentTemplate { get; set; }
}

public class ShellItem
{
    public IList<ShellContent> Items { get; } = new List<ShellContent>();
}

public class TabBar : ShellItem { }

// Each tab keeps its own navigation stack; its page is made from the template when the tab is first shown.
public class Shell : Page, INavigation
{
    List<Page> _stakk;
    public Shell() => Current = this;
    public static Shell Current { get; private set; }
    public IList<ShellItem> Items { get; } = new List<ShellItem>();
    public Page CurrentPage => _stakk[^1];

    public void ShowTab(int index)
    {
        var fane = Items.SelectMany(i => i.Items).ElementAt(index);
        _stakk = fane.Stakk ??= [(Page)fane.ContentTemplate.CreateContent()];
        VisSide();
    }

    public Task PushAsync(Page page)
    {
        _stakk.Add(page);
        VisSide();
        return Task.CompletedTask;
    }

    public Task<Page> PopAsync()
    {
        if (_stakk.Count < 2)
            return Task.FromResult<Page>(null);
        var side = CurrentPage;
        _stakk.Remove(side);
        VisSide();
        return Task.FromResult(side);
    }

    void VisSide()
    {
        CurrentPage.OnAppearing();
        CurrentPage.SendLoaded();
    }
}
