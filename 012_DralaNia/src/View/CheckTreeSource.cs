/*
 * Node model for a tri-state check tree, where each node holds its text, id, expansion state,
 * nullable check state, parent link and child collection. Every property setter raises
 * PropertyChanged so a bound tree view refreshes. Nodes are linked with Add, which sets the parent
 * link. After a user toggles a node, UpdateChildStatus pushes its state down to all descendants
 * and UpdateParentStatus walks up the ancestors.
 */
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace DralaNia.View
{
    public class CheckTreeSource : INotifyPropertyChanged
    {
        /// <summary>
        /// Nodes start expanded, so a freshly built tree shows every level.
        /// </summary>
        private bool _IsExpanded = true;
        public bool IsExpanded
        {
            get
            {
                return _IsExpanded;
            }
            set
            {
                _IsExpanded = value;
                this.OnPropertyChanged("IsExpanded");
            }
        }

        /// <summary>
        /// Three states: true, false, or null for partially checked.
        /// </summary>
        private bool? _IsChecked = false;
        public bool? IsChecked
        {
            get
            {
                return _IsChecked;
            }
            set
            {
                _IsChecked = value;
                this.OnPropertyChanged("IsChecked");
            }
        }

        private string _Text = "";
        public string Text
        {
            get
            {
                return _Text;
            }
            set
            {
                _Text = value;
                this.OnPropertyChanged("Text");
            }
        }

        private long _id = 0;
        public long Id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
                this.OnPropertyChanged("Id");
            }
        }

        private CheckTreeSource _Parent = null;
        public CheckTreeSource Parent
        {
            get
            {
                return _Parent;
            }
            set
            {
                _Parent = value;
                this.OnPropertyChanged("Parent");
            }
        }

        private ObservableCollection<CheckTreeSource> _Children = null;
        public ObservableCollection<CheckTreeSource> Children
        {
            get
            {
                return _Children;
            }
            set
            {
                _Children = value;
                this.OnPropertyChanged("Children");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged = null;

        /// <summary>
        /// Raises the event only when a handler is attached, so unbound nodes can be changed
        /// without error.
        /// </summary>
        private void OnPropertyChanged(string name)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Creates the child collection on the first Add, so leaf nodes keep a null Children. The
        /// parent link is set before insertion so that UpdateParentStatus can climb from the new
        /// child.
        /// </summary>
        public void Add(CheckTreeSource child)
        {
            if (this.Children == null)
            {
                this.Children = new ObservableCollection<CheckTreeSource>();
            }
            child.Parent = this;
            this.Children.Add(child);
        }

        /// <summary>
        /// Counts the checked states of this node's siblings, including itself, and sets the parent
        /// to true if any of them is true or null. If every sibling is false, the parent's value is
        /// left as it was. The method then recurses from the parent, so the rule is applied at each
        /// level up to the root. Example: siblings {false, true} set the parent to true, while
        /// {false, false} leave it unchanged.
        /// </summary>
        public void UpdateParentStatus()
        {
            if (Parent != null)
            {
                int null_count = 0;
                int true_count = 0;
                int false_count = 0;

                if (Parent.Children != null)
                {
                    foreach (var child in Parent.Children)
                    {
                        if (child.IsChecked == null)
                        {
                            null_count++;
                        }

                        if (child.IsChecked == true)
                        {
                            true_count++;
                        }

                        if (child.IsChecked == false)
                        {
                            false_count++;
                        }
                    }
                }

                if (null_count > 0 || true_count > 0 || false_count > 0)
                {
                    if (null_count > 0)
                    {
                        Parent.IsChecked = true;
                    }
                    else if (true_count > 0)
                    {
                        Parent.IsChecked = true;
                    }
                }

                // Recursion stops at the root, whose Parent is null.
                Parent.UpdateParentStatus();
            }
        }

        /// <summary>
        /// Copies this node's state to every descendant, depth first. A null (indeterminate) state
        /// is not pushed down, so the children keep their own values.
        /// </summary>
        public void UpdateChildStatus()
        {
            if (this.IsChecked.HasValue)
            {
                if (this.Children != null)
                {
                    foreach (var child in this.Children)
                    {
                        child.IsChecked = this.IsChecked;
                        child.UpdateChildStatus();
                    }
                }
            }
        }
    }
}
