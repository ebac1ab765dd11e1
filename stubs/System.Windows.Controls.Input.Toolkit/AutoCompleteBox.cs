// Stand-in for the WPF Toolkit's AutoCompleteBox (System.Windows.Controls.Input.Toolkit.dll), which no
// package registry serves. Written from this project's callers only: a text box that raises Populating
// as the text changes and shows its ItemsSource as suggestions once PopulateComplete() is called.
using System.Collections;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace System.Windows.Controls
{
    /// <summary>
    /// Handles the Populating event of an AutoCompleteBox.
    /// </summary>
    public delegate void PopulatingEventHandler(object sender, PopulatingEventArgs e);

    /// <summary>
    /// Event data for Populating.
    /// </summary>
    public class PopulatingEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// Unlike the toolkit's PopulatingEventArgs, this one takes no search text, so it has no
        /// Parameter to read and no Cancel to set.
        /// </summary>
        public PopulatingEventArgs(RoutedEvent routedEvent)
            : base(routedEvent)
        {
        }
    }

    /// <summary>
    /// A text box with a drop-down of suggestions.
    /// </summary>
    public class AutoCompleteBox : Control
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(AutoCompleteBox),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnTextPropertyChanged));

        public static readonly RoutedEvent TextChangedEvent = EventManager.RegisterRoutedEvent("TextChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AutoCompleteBox));

        public static readonly RoutedEvent PopulatingEvent = EventManager.RegisterRoutedEvent("Populating", RoutingStrategy.Bubble, typeof(PopulatingEventHandler), typeof(AutoCompleteBox));

        private readonly Grid root = new Grid();
        private readonly TextBox textBox = new TextBox();
        private readonly ListBox suggestions = new ListBox();
        private readonly Popup popup = new Popup();

        /// <summary>
        /// The parts are built in code here, not taken from a control template as in the toolkit,
        /// so a style cannot replace them.
        /// </summary>
        public AutoCompleteBox()
        {
            popup.Child = suggestions;
            popup.PlacementTarget = textBox;
            popup.StaysOpen = false;
            root.Children.Add(textBox);
            root.Children.Add(popup);
            AddVisualChild(root);
            textBox.TextChanged += (s, e) => Text = textBox.Text;
            suggestions.MouseUp += (s, e) => ChooseSuggestion();
            suggestions.KeyUp += (s, e) => { if (e.Key == Input.Key.Enter) { ChooseSuggestion(); } };
        }

        public event RoutedEventHandler TextChanged
        {
            add { AddHandler(TextChangedEvent, value); }
            remove { RemoveHandler(TextChangedEvent, value); }
        }

        public event PopulatingEventHandler Populating
        {
            add { AddHandler(PopulatingEvent, value); }
            remove { RemoveHandler(PopulatingEvent, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public IEnumerable ItemsSource
        {
            set { suggestions.ItemsSource = value; }
        }

        /// <summary>
        /// Shows the suggestions that the Populating handler has put into ItemsSource.
        /// </summary>
        public void PopulateComplete()
        {
            popup.IsOpen = textBox.IsKeyboardFocusWithin && suggestions.HasItems;
        }

        private void ChooseSuggestion()
        {
            if (suggestions.SelectedItem != null)
            {
                Text = suggestions.SelectedItem.ToString();
                textBox.CaretIndex = textBox.Text.Length;
            }
            popup.IsOpen = false;
        }

        private static void OnTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AutoCompleteBox box = (AutoCompleteBox)d;
            string text = (string)e.NewValue ?? string.Empty;
            if (box.textBox.Text != text)
            {
                box.textBox.Text = text;
            }
            box.RaiseEvent(new RoutedEventArgs(TextChangedEvent, box));
            // This raises Populating on every change of Text, empty text included; the toolkit's
            // box waits for MinimumPrefixLength characters, one by default.
            box.RaiseEvent(new PopulatingEventArgs(PopulatingEvent));
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return root;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            root.Measure(constraint);
            return root.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            root.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }
    }
}
