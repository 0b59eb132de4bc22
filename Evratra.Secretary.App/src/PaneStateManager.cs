using System.Collections.Generic;
using System.ComponentModel;

namespace Evratra.Secretary.App
{
    /// <summary>
    /// The registry of pane states by name ("Organiser", "Search", "Browse", "InView"). One pane
    /// at most is focused; the focused pane and the chain of its children are activated, all
    /// others not, so a child pane shows as secondary beside its parent.
    /// </summary>
    internal static class PaneStateManager
    {
        private static readonly Dictionary<string, PaneState> panes = new Dictionary<string, PaneState>();
        private static PaneState focused;

        public static void RegisterPane(PaneState state)
        {
            panes[state.Name] = state;
        }

        /// <summary>
        /// Throws KeyNotFoundException for a name no pane registered.
        /// </summary>
        public static PaneState GetPane(string name)
        {
            return panes[name];
        }

        /// <summary>
        /// Activates the pane and its children without moving the focus.
        /// </summary>
        public static void ActivatePane(string name)
        {
            foreach (PaneState state in Chain(GetPane(name)))
            {
                state.IsActivated = true;
            }
        }

        public static void FocusPane(string name)
        {
            GetPane(name).IsFocused = true;
        }

        /// <summary>
        /// Called by PaneState.IsFocused, which announces the change of the new focus pane itself.
        /// </summary>
        public static void FocusPane(PaneState state)
        {
            PaneState old = focused;
            focused = state;
            if (old != null && old != state)
            {
                old.OnPropertyChanged(new PropertyChangedEventArgs("IsFocused"));
            }
            Reactivate();
        }

        /// <summary>
        /// The focused pane's name, or null when no pane is focused.
        /// </summary>
        public static string GetFocusedPane()
        {
            return focused == null ? null : focused.Name;
        }

        public static void ClearFocus()
        {
            PaneState old = focused;
            focused = null;
            if (old != null)
            {
                old.OnPropertyChanged(new PropertyChangedEventArgs("IsFocused"));
            }
            Reactivate();
        }

        public static bool IsFocusPane(string name)
        {
            return focused != null && focused.Name == name;
        }

        public static bool IsFocusPane(PaneState state)
        {
            return focused != null && focused == state;
        }

        /// <summary>
        /// Makes child the child of parent. A null (or empty) parent detaches child from its
        /// parent; a null child detaches parent's child.
        /// </summary>
        public static void SetPaneRelation(string parent, string child)
        {
            PaneState p = string.IsNullOrEmpty(parent) ? null : GetPane(parent);
            PaneState c = string.IsNullOrEmpty(child) ? null : GetPane(child);
            if (c != null && c.Parent != null && c.Parent != p)
            {
                c.Parent.Child = null;
                c.Parent = null;
            }
            if (p != null && p.Child != null && p.Child != c)
            {
                p.Child.Parent = null;
                p.Child = null;
            }
            if (p != null && c != null)
            {
                p.Child = c;
                c.Parent = p;
            }
            Reactivate();
        }

        private static void Reactivate()
        {
            List<PaneState> active = Chain(focused);
            foreach (PaneState state in panes.Values)
            {
                state.IsActivated = active.Contains(state);
            }
        }

        /// <summary>
        /// The pane and its children, down the chain.
        /// </summary>
        private static List<PaneState> Chain(PaneState from)
        {
            List<PaneState> chain = new List<PaneState>();
            for (PaneState state = from; state != null && !chain.Contains(state); state = state.Child)
            {
                chain.Add(state);
            }
            return chain;
        }
    }
}
