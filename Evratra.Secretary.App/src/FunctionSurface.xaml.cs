/*
 * A WPF user control that holds a Title, a FixedFocus flag and three boolean states, IsActivated,
 * IsSecondary and IsGreen, all stored as dependency properties so they can be bound or styled.
 * Each of the three states has a change callback that turns the new value into one of two bubbling
 * routed events: true raises the positive event (Activated, Secondary, Green) and false raises its
 * "De" counterpart. Callers set the CLR property or bind the dependency property. Listeners
 * subscribe through the CLR event wrappers on the control, or through AddHandler on any ancestor,
 * since the events bubble. The three states are independent and share nothing beyond the control
 * itself.
 */
using System.Windows;
using System.Windows.Controls;

namespace Evratra.Secretary.App
{
    /// <summary>
    /// Interaction logic for FunctionSurface.xaml
    /// </summary>
    public partial class FunctionSurface : UserControl
    {

        // The title property
        public static DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(FunctionSurface));

        // Create and set a "FixedFocus" property on the object
        public static DependencyProperty FixedFocusProperty = DependencyProperty.Register(
            "FixedFocus",
            typeof(bool),
            typeof(FunctionSurface));

        public FunctionSurface()
        {
            // InitializeComponent loads the control's XAML markup, so the named visual parts exist
            // only after this call.
            InitializeComponent();
        }

        //Being #Title
        public string Title
        {
            // Title is registered without metadata, so it defaults to null and a change runs no
            // callback.
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        //Being #FixedFocus
        public bool FixedFocus
        {
            // Like Title, FixedFocus has no metadata: it defaults to false and only stores the
            // value.
            get { return (bool)GetValue(FixedFocusProperty); }
            set { SetValue(FixedFocusProperty, value); }
        }

        //Being #IsActivated
        public static readonly DependencyProperty IsActivatedProperty = DependencyProperty.Register(
          "IsActivated", typeof(bool), typeof(FunctionSurface),
          new FrameworkPropertyMetadata(false,
          FrameworkPropertyMetadataOptions.AffectsMeasure, OnIsActivatedChanged));

        /// <summary>
        /// Defaults to false, and because the metadata sets AffectsMeasure, each change also
        /// invalidates the control's measure so layout runs again.
        /// </summary>
        public bool IsActivated
        {
            get { return (bool)GetValue(IsActivatedProperty); }
            set { SetValue(IsActivatedProperty, value); }
        }

        /// <summary>
        /// WPF calls this only when the effective value actually changes. Setting true twice raises
        /// Activated once, and the initial default of false raises nothing. For example, going from
        /// false to true raises Activated, then going back to false raises DeActivated.
        /// </summary>
        private static void OnIsActivatedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            bool value = (bool)e.NewValue;
            // The cast holds because the property is registered with FunctionSurface as its owner
            // type.
            FunctionSurface inst = (FunctionSurface)d;

            if (value)
            {
                // Both the old and new value in the arguments are set to the new value, so a
                // handler reads the state from NewValue and cannot learn the prior value from
                // OldValue.
                RoutedPropertyChangedEventArgs<bool> r = new RoutedPropertyChangedEventArgs<bool>(value, value);
                r.RoutedEvent = ActivatedEvent;
                inst.RaiseEvent(r);
            }

            // The two branches are mutually exclusive, so exactly one event is raised per change.
            if (!value)
            {
                RoutedPropertyChangedEventArgs<bool> r = new RoutedPropertyChangedEventArgs<bool>(value, value);
                r.RoutedEvent = DeActivatedEvent;
                inst.RaiseEvent(r);
            }
        }

        /// <summary>
        /// Bubble routing lets an ancestor element catch this event from any FunctionSurface below
        /// it without subscribing to each control.
        /// </summary>
        public static readonly RoutedEvent ActivatedEvent =
            EventManager.RegisterRoutedEvent("Activated",
            RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<bool>),
            typeof(FunctionSurface));

        public static readonly RoutedEvent DeActivatedEvent =
            EventManager.RegisterRoutedEvent("DeActivated",
            RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<bool>),
            typeof(FunctionSurface));

        // Provide CLR accessors for the event Activated
        public event RoutedPropertyChangedEventHandler<bool> Activated
        {
            // The CLR event only wraps AddHandler and RemoveHandler, so handlers live in the
            // element's routed-event store rather than in a delegate field.
            add { this.AddHandler(ActivatedEvent, value); }
            remove { this.RemoveHandler(ActivatedEvent, value); }
        }

        public event RoutedPropertyChangedEventHandler<bool> DeActivated
        {
            add { this.AddHandler(DeActivatedEvent, value); }
            remove { this.RemoveHandler(DeActivatedEvent, value); }
        }
        //End #IsActivated

        //Being #IsSecondary
        public static readonly DependencyProperty IsSecondaryProperty = DependencyProperty.Register(
       "IsSecondary", typeof(bool), typeof(FunctionSurface),
       new FrameworkPropertyMetadata(false,
       FrameworkPropertyMetadataOptions.AffectsMeasure, OnIsSecondaryChanged));

        public bool IsSecondary
        {
            get { return (bool)GetValue(IsSecondaryProperty); }
            set { SetValue(IsSecondaryProperty, value); }
        }

        /// <summary>
        /// Same pattern as OnIsActivatedChanged: true raises Secondary, false raises DeSecondary,
        /// and both event arguments carry the new value.
        /// </summary>
        private static void OnIsSecondaryChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            bool value = (bool)e.NewValue;
            FunctionSurface inst = (FunctionSurface)d;

            if (value)
            {
                RoutedPropertyChangedEventArgs<bool> r = new RoutedPropertyChangedEventArgs<bool>(value, value);
                r.RoutedEvent = SecondaryEvent;
                inst.RaiseEvent(r);
            }

            if (!value)
            {
                RoutedPropertyChangedEventArgs<bool> r = new RoutedPropertyChangedEventArgs<bool>(value, value);
                r.RoutedEvent = DeSecondaryEvent;
                inst.RaiseEvent(r);
            }
        }

        public static readonly RoutedEvent SecondaryEvent =
            EventManager.RegisterRoutedEvent("Secondary",
            RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<bool>),
            typeof(FunctionSurface));

        public static readonly RoutedEvent DeSecondaryEvent =
            EventManager.RegisterRoutedEvent("DeSecondary",
            RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<bool>),
            typeof(FunctionSurface));

        public event RoutedPropertyChangedEventHandler<bool> Secondary
        {
            add { this.AddHandler(SecondaryEvent, value); }
            remove { this.RemoveHandler(SecondaryEvent, value); }
        }

        public event RoutedPropertyChangedEventHandler<bool> DeSecondary
        {
            add { this.AddHandler(DeSecondaryEvent, value); }
            remove { this.RemoveHandler(DeSecondaryEvent, value); }
        }

        //End #IsSecondary
        //Being #IsGreen
        public static readonly DependencyProperty IsGreenProperty = DependencyProperty.Register(
      "IsGreen", typeof(bool), typeof(FunctionSurface),
      new FrameworkPropertyMetadata(false,
      FrameworkPropertyMetadataOptions.AffectsMeasure, OnIsGreenChanged));

        /// <summary>
        /// Same pattern for IsGreen: true raises Green, false raises DeGreen, and the callback runs
        /// only when the effective value actually changes.
        /// </summary>
        private static void OnIsGreenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            bool value = (bool)e.NewValue;
            FunctionSurface inst = (FunctionSurface)d;

            if (value)
            {
                RoutedPropertyChangedEventArgs<bool> r = new RoutedPropertyChangedEventArgs<bool>(value, value);
                r.RoutedEvent = GreenEvent;
                inst.RaiseEvent(r);
            }

            if (!value)
            {
                RoutedPropertyChangedEventArgs<bool> r = new RoutedPropertyChangedEventArgs<bool>(value, value);
                r.RoutedEvent = DeGreenEvent;
                inst.RaiseEvent(r);
            }
        }
        /// <summary>
        /// These event fields are static and are set when the type initializes, before any instance
        /// can change a property. The callback above therefore always finds them registered, even
        /// though it appears earlier in the class.
        /// </summary>
        public static readonly RoutedEvent GreenEvent =
            EventManager.RegisterRoutedEvent("Green",
            RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<bool>),
            typeof(FunctionSurface));

        public static readonly RoutedEvent DeGreenEvent =
            EventManager.RegisterRoutedEvent("DeGreen",
            RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<bool>),
            typeof(FunctionSurface));

        public bool IsGreen
        {
            get { return (bool)GetValue(IsGreenProperty); }
            set { SetValue(IsGreenProperty, value); }
        }

        /// <summary>
        /// A handler added here sees Green raised by this control and by any FunctionSurface nested
        /// inside it, because the event bubbles upward.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<bool> Green
        {
            add { this.AddHandler(GreenEvent, value); }
            remove { this.RemoveHandler(GreenEvent, value); }
        }

        public event RoutedPropertyChangedEventHandler<bool> DeGreen
        {
            add { this.AddHandler(DeGreenEvent, value); }
            remove { this.RemoveHandler(DeGreenEvent, value); }
        }

       
        //End #IsGreen
    }
}
