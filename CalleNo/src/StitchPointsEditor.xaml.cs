using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Syncfusion.Windows.Shared;
using Syncfusion.Windows.Tools.Controls;
using System.ComponentModel;

namespace CalleNo
{
    /// <summary>
    /// Interaction logic for StitchPointsEditor.xaml
    /// </summary>
    public partial class StitchPointsEditor : ChromelessWindow
    {
        #region XY Nudging

        // Class for defining offsets for where the QC points are stored
        public class XYNudge : INotifyPropertyChanged 
        {
            // GUID
            private String _GUID = "";
            /// <summary>
            /// Identifies one nudge; UpdateData matches on this value rather than on position in
            /// the list.
            /// </summary>
            public String GUID
            {
                get { return this._GUID; }
                set
                {
                    this._GUID = value;
                    this.RaisedOnPropertyChanged("GUID");
                }
            }

            // XNudge
            private int _XNudge = 0;
            /// <summary>
            /// The change notification names the property exactly, as WPF bindings match property
            /// names case-sensitively.
            /// </summary>
            public int XNudge
            {
                get { return _XNudge; }
                set 
                { 
                    _XNudge = value;
                    RaisedOnPropertyChanged("XNudge");
                }
            }

            // YNudge
            private int _YNudge = 0;
            /// <summary>
            /// Raises "YNudge", so as with XNudge a binding on YNudge sees the change.
            /// </summary>
            public int YNudge
            {
                get { return _YNudge; }
                set 
                { 
                    _YNudge = value; 
                    RaisedOnPropertyChanged("YNudge");
                }
            }

            // PropertyChange stuff
            public event PropertyChangedEventHandler PropertyChanged;
            /// <summary>
            /// Handlers are raised only when someone has subscribed; with none attached, setting a
            /// property just stores the value.
            /// </summary>
            public void RaisedOnPropertyChanged(string _PropertyName)
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(_PropertyName));
                }
            }
        }

        #endregion

        #region ViewModel

        /// <summary>
        /// Created when the window is constructed and used as its DataContext, so it always starts
        /// holding a single nudge at (0, 0).
        /// </summary>
        public ViewModel ViewModelClass = new ViewModel();

        // VIEWMODEL --> CHANGES THE VIEW BASED ON THE USER INPUT
        public class ViewModel
        {
            // All the xnudge and ynudge values
            public ObservableCollection<XYNudge> _XYNudge;

            // the current nudge
            public XYNudge _CurrentNudge;

            // constructor
            public ViewModel()
            {
                // XYNudges and CurrentNudge are filled here, before anything else can run, because
                // AddSource would throw on a null collection.
                GenerateSource();
            }

            // generate the source
            private void GenerateSource()
            {
                // Define nudge
                XYNudges = new ObservableCollection<XYNudge>();

                // Declare the current nudge
                CurrentNudge = new XYNudge();

                // add and the points
                AddSource(new Point(0, 0));
            }

            #region parent-child ID Generation
            /// <summary>
            /// The "N" format gives 32 hex digits with no hyphens.
            /// </summary>
            public String generateID()
            {
                return Guid.NewGuid().ToString("N");
            }

            #endregion

            #region ObservableCollection Setup

            public ObservableCollection<XYNudge> XYNudges
            {
                get { return _XYNudge; }
                set { _XYNudge = value; }
            }

            public XYNudge CurrentNudge
            {
                get { return _CurrentNudge; }
                set { _CurrentNudge = value; }
            }


            #endregion

            #region Add and remove nodes from the list

            // add a source model
            public void AddSource(Point Nudges)
            {
                // Define the new node
                XYNudge NewNudge = new XYNudge();

                // define the point, channel, etc.
                NewNudge.XNudge = (int)Nudges.X;
                // The casts truncate toward zero, so a point of (2.7, -1.9) is stored as XNudge 2
                // and YNudge -1.
                NewNudge.YNudge = (int)Nudges.Y;
                // A fresh ID every time, so adding the same point twice still gives two separate
                // entries.
                NewNudge.GUID = generateID();

                // Add this node
                _XYNudge.Add(NewNudge);
            }

            // Update the X and Y nudge values
            // We will NOT use an index to view the collection because it will change when
            // We are done deleteding
            public void UpdateData(XYNudge XYNudgeInput)
            {
                // Matching on GUID keeps updates working even after items are removed and
                // positions shift. Every entry with that GUID is updated, and nothing happens if
                // none matches.
                foreach (XYNudge item in XYNudges)
                {
                    // If we have found this node
                    if (item.GUID == XYNudgeInput.GUID)
                    {
                        // Find that node
                        // find the node
                        item.YNudge = XYNudgeInput.YNudge;
                        // Y is assigned before X, so a listener sees the new Y paired with the old
                        // X for a moment.
                        item.XNudge = XYNudgeInput.XNudge;
                    }
                }
            }

            #endregion
        }

        #endregion

        // initialize
        public StitchPointsEditor()
        {
            InitializeComponent();
            // Set after InitializeComponent so bindings in the XAML resolve against this view
            // model.
            this.DataContext = ViewModelClass;
        }

        private void StackPanel_DragEnter(object sender, DragEventArgs e)
        {
        }
    }
}
