using System.ComponentModel;

namespace Evratra.Secretary.App {
	public class PaneState : INotifyPropertyChanged
	{
        /// <summary>
        /// Changed only through the internal IsActivated setter, which also raises change events
        /// for IsSecondary and IsPrimary because both are computed from it.
        /// </summary>
        private bool	isActivated;
        private bool	isGreen;
        /// <summary>
        /// Parent and Child link panes into a chain; whether Parent is null decides between the
        /// primary and secondary roles.
        /// </summary>
        private PaneState parent;
        private PaneState child;

		public PaneState(string name) 
		{
			Name = name;
        }

		public string Name {
			get; set;
		}

		public bool IsFocused {
			get { return PaneStateManager.IsFocusPane(this); }
			set {
				// Assigning false does nothing, so focus can only move by setting true on another
				// pane; the IsFocused getter is answered by PaneStateManager rather than by a
				// field here.
				if (value) {
					PaneStateManager.FocusPane(this);
					OnPropertyChanged(new PropertyChangedEventArgs("IsFocused"));
					OnPropertyChanged(new PropertyChangedEventArgs("IsActivated"));
				}
			}
		}

		public bool IsActivated {
			get { return isActivated; }
			internal set {
				if (isActivated != value) {
					isActivated = value;
					OnPropertyChanged(new PropertyChangedEventArgs("IsActivated"));
					OnPropertyChanged(new PropertyChangedEventArgs("IsSecondary"));
					OnPropertyChanged(new PropertyChangedEventArgs("IsPrimary"));
				}
			}
		}

		public bool IsSecondary {
			// For example, an activated pane with a Parent is secondary and one without a Parent
			// is primary; an inactive pane is neither.
			get { return IsActivated && HasParent; }
		}

		public bool IsPrimary {
			get { return IsActivated && !HasParent; }
		}

		public bool IsGreen {
			get { return isGreen; }

			set {
				if (isGreen != value) {
					isGreen = value;
					OnPropertyChanged(new PropertyChangedEventArgs("IsGreen"));
				}
			}
		}

		public bool HasParent {
			get { return Parent != null; }
		}

		public bool HasChild {
			get { return Child != null; }
		}

		internal PaneState Parent {
			get { return parent; }

			set {
                // Assigning the same pane again raises no events.
                if (parent != value) {
                    parent = value;
				    OnPropertyChanged(new PropertyChangedEventArgs("Parent"));
				    OnPropertyChanged(new PropertyChangedEventArgs("HasParent"));
				    OnPropertyChanged(new PropertyChangedEventArgs("IsSecondary"));
				    OnPropertyChanged(new PropertyChangedEventArgs("IsPrimary"));
    				OnPropertyChanged(new PropertyChangedEventArgs("IsRoot"));
                }
            }
		}

		internal PaneState Child {
			get { return child; }

			set {
                // Setting Child does not update the other pane's Parent, so callers keep both
                // links in step.
                if (child != value) {
                    child = value;
				    OnPropertyChanged(new PropertyChangedEventArgs("Child"));
				    OnPropertyChanged(new PropertyChangedEventArgs("HasChild"));
                }
            }
		}

        public event PropertyChangedEventHandler PropertyChanged;

		public void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			// With no subscribers nothing happens; otherwise handlers run synchronously with this
			// pane as sender.
			if (PropertyChanged != null) {
				PropertyChanged(this, e);
			}
		}
    }

}
