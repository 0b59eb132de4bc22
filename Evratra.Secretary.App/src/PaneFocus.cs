/*
 * Ties a named UI pane to a PaneState registered with PaneStateManager, and keeps keyboard focus
 * consistent as the user moves between panes. CreateFocus builds an instance, which registers the
 * state, binds its surface's IsActivated, IsSecondary and IsGreen one way to that state, and hooks
 * mouse and tree-focus events on the pane. The static methods act on panes by name through
 * PaneStateManager. Focus, Activate, Green and UnsetGreen run on the application dispatcher at
 * Background priority and block until done. State changes come back through PropertyChanged and
 * are raised again as the Activated, Focused and Greened events, with the pane as argument. The
 * static fields focusedPane and focusedElement are shared by every pane.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using Evratra.Secretary.BlackBox;
using System;
using System.Linq;
using System.Windows.Controls;
using Evratra.Secretary.TreeListView.Tree;

namespace Evratra.Secretary.App
{
    public class PaneFocus
    {
        private PaneState paneState;
        private UIElement surface;
        private UIElement pane;

        /// <summary>
        /// These hold the last tree to receive focus outside "InView" and the name of its pane;
        /// mouse-down in any pane reads them.
        /// </summary>
        private static UIElement focusedElement = null;
        private static string focusedPane = "";

        public static IInputElement DeFocusElement { get; set; }
        public static IInputElement CaptureFocusElement { get; set; }

        public static PaneFocus CreateFocus(String name, UIElement pane, FunctionSurface surface)
        {
            return new PaneFocus(name, pane, surface);
        }

        public static void SetRelation(String parent, String child)
        {
            // A pane is never related to itself; a null parent is still passed on to the manager.
            if (parent != null && parent.Equals(child))
                return;
            PaneStateManager.SetPaneRelation(parent, child);
        }

        public static void Focus(String name)
        {
            RunImmd(delegate()
            {
                // A null name does nothing. The state is looked up when the delegate runs on the
                // dispatcher, not at the time of the call.
                if (name == null)
                    return;
                PaneState state = PaneStateManager.GetPane(name);
                state.IsFocused = true;
            }, DispatcherPriority.Background);
        }

       
        public static void Activate(String name)
        {
            RunImmd(delegate()
            {
                // Activate, Green and UnsetGreen log any failure instead of throwing it; Focus has
                // no such guard.
                try
                {
                    if (name != null)
                    {
                        PaneStateManager.ActivatePane(name);   
                    }
                }
                catch (Exception ex)
                {
                    LLog.ErrorException(ex.Message, ex);
                }
            }, DispatcherPriority.Background);
        }

        public static void Green(String name)
        {
            RunImmd(delegate()
            {
                try
                {
                    if (name != null)
                    {
                        PaneState state = PaneStateManager.GetPane(name);
                        // Greened handlers run on every IsGreen change notification, for false as
                        // well as true.
                        state.IsGreen = true;
                    }
                }
                catch (Exception ex)
                {
                    LLog.ErrorException(ex.Message, ex);
                }
            }, DispatcherPriority.Background);
        }

        public static void UnsetGreen(String name)
        {
            RunImmd(delegate()
            {
                try
                {
                    if (name != null)
                    {
                        PaneState state = PaneStateManager.GetPane(name);
                        state.IsGreen = false;
                    }
                }
                catch (Exception ex)
                {
                    LLog.ErrorException(ex.Message, ex);
                }
            }, DispatcherPriority.Background);
        }

        public static String GetFocused()
        {
            return PaneStateManager.GetFocusedPane();
        }

        public static void ClearFocus()
        {
            PaneStateManager.ClearFocus();
        }

        public static Boolean IsFocus(String name)
        {
            return PaneStateManager.IsFocusPane(name);
        }


        /// <summary>
        /// When we switch to front end (split view)
        /// we need to de focus the focused element in the inview as it may for example
        /// cause the keyboard to hide uncollapsing groups
        /// 
        /// This will be reset on InView pane select (click on free container), 
        /// or InView tray item selection, or InView link click (e.g. unarchive search)
        /// or This gets reset when an element gets focused. So it just acts as a marker between panes until next item departs
        /// </summary>
        public static void DefocusAllElements()
        {
            focusedElement = null;
        }
        /// <summary>
        /// Private Constructor as construction is done via Manager
        /// </summary>
        private PaneFocus(String name, UIElement pane, UIElement surface)
        {
            // The state must exist and be registered before the bindings use it as their source,
            // and the handlers are hooked last.
            this.pane = pane;
            this.surface = surface;
            this.paneState = new PaneState(name);
            PaneStateManager.RegisterPane(this.paneState);
            BindPaneStateEvents();
            BindPaneEvents();
	}

        private void BindPaneStateEvents()
        {
            paneState.PropertyChanged += paneState_PropertyChanged;

            //One way bindings to paneState from the surface
            Binding activatedBinding = new Binding();
            activatedBinding.Source = paneState;
            activatedBinding.Path = new PropertyPath("IsActivated");
            activatedBinding.Mode = BindingMode.OneWay;
            // Each binding is applied only when the surface is a FunctionSurface; the constructor
            // itself accepts any UIElement.
            if (surface is FunctionSurface)
                ((FunctionSurface)surface).SetBinding(FunctionSurface.IsActivatedProperty, activatedBinding);

            Binding secondaryBinding = new Binding();
            secondaryBinding.Source = paneState;
            secondaryBinding.Path = new PropertyPath("IsSecondary");
            secondaryBinding.Mode = BindingMode.OneWay;
            if (surface is FunctionSurface)
                ((FunctionSurface)surface).SetBinding(FunctionSurface.IsSecondaryProperty, secondaryBinding);

            Binding greenBinding = new Binding();
            greenBinding.Source = paneState;
            greenBinding.Path = new PropertyPath("IsGreen");
            greenBinding.Mode = BindingMode.OneWay;
            if (surface is FunctionSurface)
                ((FunctionSurface)surface).SetBinding(FunctionSurface.IsGreenProperty, greenBinding);
        }

        void paneState_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Activated fires only when the pane has become activated and is not also the focus
            // pane. Focused fires only when the pane has become focused. Each handler receives the
            // pane cast to Pane, so the cast throws if the pane is not a Pane.
            if (e.PropertyName == "IsActivated" && this._Activated != null && paneState.IsActivated && PaneStateManager.IsFocusPane(paneState) == false)
            {
                this._Activated((Pane)this.pane);
            }
            if (e.PropertyName == "IsFocused" && this._Focused != null && paneState.IsFocused)
            {
                this._Focused((Pane)this.pane);
            }
            if (e.PropertyName == "IsGreen" && this._Greened != null)
            {
                this._Greened((Pane)this.pane);
            }
        }

        private void BindPaneEvents()
        {
            // PreviewMouseDown tunnels, so this handler runs before the clicked control handles
            // the click.
            this.pane.PreviewMouseDown += new MouseButtonEventHandler(pane_PreviewMouseDown);

            //Also recursively find the trees in the logical tree, 
            //and register a GotFocus event on them

            RegisterAllFocusable(this.pane);
        }

        protected void pane_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Example: the last recorded tree belongs to "Browse" and the user clicks in "Search".
            // That pane becomes focused and keyboard focus moves to DeFocusElement. A click in
            // "InView" never moves focus there.
            if (IsFocus(paneState.Name) == false)
            {
                paneState.IsFocused = true;

                if (paneState.Name != focusedPane || focusedElement == null)
                {
                    if (paneState.Name != "InView")
                    {
                        if (DeFocusElement != null)
                        {
                            Keyboard.Focus(DeFocusElement);
                        }
                    }
                }
            }


            // When set, CaptureFocusElement takes keyboard focus on every click in any pane, after
            // the step above, so it overrides DeFocusElement.
            if (CaptureFocusElement != null)
            {
                Keyboard.Focus(CaptureFocusElement);
            }
        }

        /// <summary>
        /// The walk follows the logical tree only, once, from the constructor. A TreeList or
        /// TreeView that is added later, or is not focusable at that moment, gets no handler.
        /// </summary>
        private void RegisterAllFocusable(UIElement current)
        {
            //Register a GotFocus event on every focusable tree
            if (current is TreeList || current is TreeView)
            {
                if (current.Focusable)
                {
                    current.GotFocus += new RoutedEventHandler(current_GotFocus);
                }
            }
            foreach (object o in LogicalTreeHelper.GetChildren(current))
            {
                UIElement e = o as UIElement;
                if (e != null)
                RegisterAllFocusable(e);
            }
        }



        /// <summary>
        /// GotFocus is routed, so sender is the tree the handler sits on even when focus lands on
        /// an item inside it. Focus inside "InView" is never recorded.
        /// </summary>
        void current_GotFocus(object sender, RoutedEventArgs e)
        {
            if (this.paneState.Name != "InView")
            {
                //The callers event may be inside a container
                focusedPane = this.paneState.Name;
                focusedElement = (UIElement)sender;
            }
        }

     
        /// <summary>
        /// These properties read the shared state live and hold no copy of their own.
        /// </summary>
        public Boolean IsActivated
        {
            get
            {
                return paneState.IsActivated;
            }
        }

        public Boolean IsPrimary
        {
            get { return paneState.IsPrimary; }
        }

        public Boolean IsSecondary
        {
            get { return paneState.IsSecondary; }
        }

        public bool IsGreen
        {
            get { return paneState.IsGreen; }
        }

        public PaneState State
        {
            get { return paneState; }
        }

        private event Activated _Activated;
        public event Activated Activated
        {
            // The add and remove accessors lock the instance while a handler is attached or
            // detached.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { this._Activated += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { this._Activated -= value; }
        }

        private event Focused _Focused;
        public event Focused Focused
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { this._Focused += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { this._Focused -= value; }
        }

        private event Greened _Greened;
        public event Greened Greened
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { this._Greened += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { this._Greened -= value; }
        }

        private delegate void ADelegate();
        /// <summary>
        /// Both branches call BeginInvoke, so the delegate is always queued and the caller returns
        /// at once, whichever thread it is on.
        /// </summary>
        private static void Run(ADelegate d)
        {
            Dispatcher dispatcher = System.Windows.Application.Current.Dispatcher;
            if (dispatcher.CheckAccess())
            {
                dispatcher.BeginInvoke(DispatcherPriority.Normal, d);
            }
            else
            {
                dispatcher.BeginInvoke(DispatcherPriority.Normal, d);
            }
        }

        private static void Run(ADelegate d, DispatcherPriority priority)
        {
            Dispatcher dispatcher = System.Windows.Application.Current.Dispatcher;
            if (dispatcher.CheckAccess())
            {
                dispatcher.BeginInvoke(priority, d);
            }
            else
            {
                dispatcher.BeginInvoke(priority, d);
            }
        }

        /// <summary>
        /// Uses Invoke in both branches, so the caller waits until the delegate has run on the
        /// dispatcher.
        /// </summary>
        private static void RunImmd(ADelegate d, DispatcherPriority priority)
        {
            Dispatcher dispatcher = System.Windows.Application.Current.Dispatcher;
            if (dispatcher.CheckAccess())
            {
                dispatcher.Invoke(priority, d);
            }
            else
            {
                dispatcher.Invoke(priority, d);
            }
        }

    }

}
