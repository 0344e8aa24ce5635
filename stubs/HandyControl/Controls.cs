// Stand-in for the HandyControl package (not served by the registry here): plain WPF controls with
// only the members that ExcelSync uses, under HandyControl's XAML namespace.
using HandyControl.Data;
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("https://handyorg.github.io/handycontrol", "HandyControl.Controls")]
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace HandyControl.Data
{
    public class FunctionEventArgs<T> : RoutedEventArgs
    {
        public FunctionEventArgs(T info) { Info = info; }

        public T Info { get; set; }
    }

    public enum ExpandMode { ShowAll }

    public enum TitlePlacementType { Top, Left }
}

namespace HandyControl.Controls
{
    /// <summary>A tray icon showing Text; double-click raises MouseDoubleClick, right-click opens ContextMenu.</summary>
    public class NotifyIcon : FrameworkElement
    {
        public static readonly RoutedEvent MouseDoubleClickEvent = EventManager.RegisterRoutedEvent(
            "MouseDoubleClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(NotifyIcon));

        private System.Windows.Forms.NotifyIcon icon;

        public NotifyIcon()
        {
            Loaded += (s, e) => Show();
            Unloaded += (s, e) => Remove();
            Application.Current.Exit += (s, e) => Remove();
        }

        public string Text { get; set; }

        public event RoutedEventHandler MouseDoubleClick
        {
            add { AddHandler(MouseDoubleClickEvent, value); }
            remove { RemoveHandler(MouseDoubleClickEvent, value); }
        }

        private void Show()
        {
            if (icon != null)
                return;
            // This is always the system application icon. HandyControl's NotifyIcon takes its icon
            // from an Icon property, which this stub lacks.
            icon = new System.Windows.Forms.NotifyIcon { Icon = System.Drawing.SystemIcons.Application, Text = Text, Visible = true };
            icon.MouseDoubleClick += (s, e) => RaiseEvent(new RoutedEventArgs(MouseDoubleClickEvent, this));
            icon.MouseUp += (s, e) =>
            {
                if (e.Button == System.Windows.Forms.MouseButtons.Right && ContextMenu != null)
                {
                    ContextMenu.Placement = PlacementMode.MousePoint;
                    ContextMenu.IsOpen = true;
                }
            };
        }

        private void Remove()
        {
            if (icon == null)
                return;
            icon.Visible = false;
            icon.Dispose();
            icon = null;
        }
    }

    /// <summary>Content with a close button; closing raises Closed and removes the tag from its container.</summary>
    public class Tag : ContentControl
    {
        static Tag()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Tag), new FrameworkPropertyMetadata(typeof(Tag)));
        }

        public event EventHandler Closed;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (GetTemplateChild("PART_Close") is Button close)
                close.Click += (s, e) => Close();
        }

        private void Close()
        {
            ItemsControl.ItemsControlFromItemContainer(this)?.Items.Remove(this);
            Closed?.Invoke(this, EventArgs.Empty);
        }
    }

    public class TagContainer : ItemsControl
    {
        public TagContainer()
        {
            ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(WrapPanel)));
        }
    }

    /// <summary>A time typed as HH:mm:ss; empty or unreadable text gives no time.</summary>
    public class TimePicker : System.Windows.Controls.TextBox
    {
        public DateTime? SelectedTime
        {
            get
            {
                DateTime time;
                return DateTime.TryParseExact(Text.Trim(), "H:m:s", CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out time)
                    ? DateTime.Today + time.TimeOfDay : (DateTime?)null;
            }
            set { Text = value?.ToString("HH:mm:ss") ?? ""; }
        }
    }

    public class DatePicker : System.Windows.Controls.DatePicker
    {
    }

    public class TextBox : System.Windows.Controls.TextBox
    {
    }

    /// <summary>Title and placeholder of an input, shown as its tooltip.</summary>
    public static class InfoElement
    {
        public static readonly DependencyProperty PlaceholderProperty = DependencyProperty.RegisterAttached(
            "Placeholder", typeof(string), typeof(InfoElement), new PropertyMetadata(null, ShowText));

        public static readonly DependencyProperty TitleProperty = DependencyProperty.RegisterAttached(
            "Title", typeof(string), typeof(InfoElement), new PropertyMetadata(null, ShowText));

        /// <summary>
        /// Stored but never read here, so the title never moves. In HandyControl it places the
        /// title above or to the left of the input.
        /// </summary>
        public static readonly DependencyProperty TitlePlacementProperty = DependencyProperty.RegisterAttached(
            "TitlePlacement", typeof(TitlePlacementType), typeof(InfoElement), new PropertyMetadata(TitlePlacementType.Top));

        public static string GetPlaceholder(DependencyObject element) => (string)element.GetValue(PlaceholderProperty);
        public static void SetPlaceholder(DependencyObject element, string value) => element.SetValue(PlaceholderProperty, value);

        public static string GetTitle(DependencyObject element) => (string)element.GetValue(TitleProperty);
        public static void SetTitle(DependencyObject element, string value) => element.SetValue(TitleProperty, value);

        public static TitlePlacementType GetTitlePlacement(DependencyObject element) => (TitlePlacementType)element.GetValue(TitlePlacementProperty);
        public static void SetTitlePlacement(DependencyObject element, TitlePlacementType value) => element.SetValue(TitlePlacementProperty, value);

        /// <summary>
        /// HandyControl shows the placeholder inside an empty input and the title as a label. This
        /// stub only joins both with "：" into the tooltip.
        /// </summary>
        private static void ShowText(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is FrameworkElement element)
                element.ToolTip = string.Join("：", new[] { GetTitle(d), GetPlaceholder(d) }.Where(s => !string.IsNullOrEmpty(s)));
        }
    }

    /// <summary>A menu of SideMenuItems; a click on an item raises SelectionChanged with that item.</summary>
    public class SideMenu : ItemsControl
    {
        public SideMenu()
        {
            AddHandler(MouseLeftButtonDownEvent, new MouseButtonEventHandler((s, e) =>
            {
                var current = e.OriginalSource as DependencyObject;
                while (current != null && !(current is SideMenuItem))
                    current = VisualTreeHelper.GetParent(current);
                if (current != null)
                    SelectionChanged?.Invoke(this, new FunctionEventArgs<object>(current));
            }), true);
        }

        public bool AutoSelect { get; set; }

        public ExpandMode ExpandMode { get; set; }

        public event EventHandler<FunctionEventArgs<object>> SelectionChanged;
    }

    public class SideMenuItem : HeaderedItemsControl
    {
        static SideMenuItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SideMenuItem), new FrameworkPropertyMetadata(typeof(SideMenuItem)));
        }
    }

    /// <summary>Previous and next buttons around the page shown; a change of page raises PageUpdated.</summary>
    public class Pagination : ContentControl
    {
        private readonly TextBlock pageText = new TextBlock { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(8, 0, 8, 0) };
        private int maxPageCount = 1;
        private int pageIndex = 1;

        public Pagination()
        {
            var previous = new Button { Content = "<" };
            var next = new Button { Content = ">" };
            previous.Click += (s, e) => GoTo(PageIndex - 1);
            next.Click += (s, e) => GoTo(PageIndex + 1);
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(previous);
            panel.Children.Add(pageText);
            panel.Children.Add(next);
            Content = panel;
            ShowPage();
        }

        public int MaxPageCount
        {
            get { return maxPageCount; }
            set { maxPageCount = value; ShowPage(); }
        }

        public int PageIndex
        {
            get { return pageIndex; }
            set { pageIndex = value; ShowPage(); }
        }

        public int DataCountPerPage { get; set; }

        public event EventHandler<FunctionEventArgs<int>> PageUpdated;

        private void GoTo(int page)
        {
            if (page < 1 || page > MaxPageCount)
                return;
            PageIndex = page;
            PageUpdated?.Invoke(this, new FunctionEventArgs<int>(page));
        }

        private void ShowPage()
        {
            pageText.Text = pageIndex + " / " + maxPageCount;
        }
    }
}
