/*
 * Holds a flat set of bindable values: two integers, a group of doubles for blending, coordinates,
 * opacities and zoom, and four on/off flags. Each setter ignores a value equal to the stored one;
 * otherwise it stores the value and raises PropertyChanged with the property's name, so a bound
 * view re-reads it. The three opacity properties also copy each accepted value into the
 * application's settings object. No property reads or changes another, and the only shared member
 * is the PropertyChanged event.
 */
using System.ComponentModel;
using System.Linq;

namespace CalleNo
{
    /// <summary>
    /// Starts with every number at zero, every flag false and ZoomFactor at 1.0, because no
    /// constructor sets anything else.
    /// </summary>
    public class MainViewModel : INotifyPropertyChanged
    {
        // Backing variable for Background Colour
        private int _BGColour;
        public int BGColour
        {
            get => _BGColour;
            set
            {
                // Skipping an equal value stops a view that writes back the value it just read
                // from raising a second, redundant notification.
                if (value != _BGColour)
                {
                    _BGColour = value;
                    // The string must match the property name exactly, because bindings look the
                    // property up by that text; renaming the property without changing this string
                    // leaves the view stale.
                    OnPropertyChanged("BGColour");
                }
            }
        }

        // Backing variable for Blend Mode
        private int _BlendMode;
        public int BlendMode
        {
            get => _BlendMode;
            set
            {
                if (value != _BlendMode)
                {
                    _BlendMode = value;
                    OnPropertyChanged("BlendMode");
                }
            }
        }

        // Backing variable for Column Blending
        private double _ColBlending;
        /// <summary>
        /// Like every double setter here, the inequality test lets NaN through each time, since NaN
        /// never equals itself, so assigning NaN repeatedly raises the event every time.
        /// </summary>
        public double ColBlending
        {
            get => _ColBlending;
            set
            {
                if (value != _ColBlending)
                {
                    _ColBlending = value;
                    OnPropertyChanged("ColBlending");
                }
            }
        }

        // Backing variable for Row Blending
        private double _RowBlending;
        public double RowBlending
        {
            get => _RowBlending;
            set
            {
                if (value != _RowBlending)
                {
                    _RowBlending = value;
                    OnPropertyChanged("RowBlending");
                }
            }
        }

        // Backing variable for Row Blending Enabled
        private bool _RowBlendingEnabled;
        public bool RowBlendingEnabled
        {
            get => _RowBlendingEnabled;
            set
            {
                if (value != _RowBlendingEnabled)
                {
                    _RowBlendingEnabled = value;
                    OnPropertyChanged("RowBlendingEnabled");
                }
            }
        }

        // Backing variable for Col Blending Enabled
        private bool _ColBlendingEnabled;
        public bool ColBlendingEnabled
        {
            get => _ColBlendingEnabled;
            set
            {
                if (value != _ColBlendingEnabled)
                {
                    _ColBlendingEnabled = value;
                    OnPropertyChanged("ColBlendingEnabled");
                }
            }
        }

        // Backing variable for Invert Vertical
        private bool _InvertVertical;
        public bool InvertVertical
        {
            get => _InvertVertical;
            set
            {
                if (value != _InvertVertical)
                {
                    _InvertVertical = value;
                    OnPropertyChanged("InvertVertical");
                }
            }
        }

        // Backing variable for Invert Horizontal
        private bool _InvertHorizontal;
        public bool InvertHorizontal
        {
            get => _InvertHorizontal;
            set
            {
                if (value != _InvertHorizontal)
                {
                    _InvertHorizontal = value;
                    OnPropertyChanged("InvertHorizontal");
                }
            }
        }

        // Backing variable for Image1 Opacity
        private double _SETTING_OpacityImg1;
        /// <summary>
        /// The backing field starts at 0 and is not loaded from the settings here, so the settings
        /// value and this property only agree once something assigns the property.
        /// </summary>
        public double SETTING_OpacityImg1
        {
            get => _SETTING_OpacityImg1;
            set
            {
                if (value != _SETTING_OpacityImg1)
                {
                    _SETTING_OpacityImg1 = value;
                    // Writes into the settings object before notifying, so a handler reacting to
                    // the change already sees the new setting; this class does not save the
                    // settings. An initial assignment of 0 does not reach this line, because it
                    // equals the starting field value.
                    Properties.Settings.Default.CustomStitcherImage1Opacity = value;
                    OnPropertyChanged("SETTING_OpacityImg1");
                }
            }
        }

        // Backing variable for Image2 Opacity
        private double _SETTING_OpacityImg2;
        public double SETTING_OpacityImg2
        {
            get => _SETTING_OpacityImg2;
            set
            {
                if (value != _SETTING_OpacityImg2)
                {
                    _SETTING_OpacityImg2 = value;
                    // Same pattern as the first image opacity, but kept in its own setting, so the
                    // two opacities can differ.
                    Properties.Settings.Default.CustomStitcherImage2Opacity = value;
                    OnPropertyChanged("SETTING_OpacityImg2");
                }
            }
        }

        // Backing variable for Selected Tile Opacity
        private double _SETTING_OpacityOnPress;
        public double SETTING_OpacityOnPress
        {
            get => _SETTING_OpacityOnPress;
            set
            {
                if (value != _SETTING_OpacityOnPress)
                {
                    _SETTING_OpacityOnPress = value;
                    // A third independent setting; changing one opacity never touches the other
                    // two.
                    Properties.Settings.Default.CustomStitcherSelectedOpacity = value;
                    OnPropertyChanged("SETTING_OpacityOnPress");
                }
            }
        }

        // Backing variable for Y Row
        private double _yrow;
        /// <summary>
        /// YRow, XRow, XCol and YCol are plain stored values with no settings write and no link to
        /// each other; any relation between them is kept by whoever assigns them.
        /// </summary>
        public double YRow
        {
            get => _yrow;
            set
            {
                if (value != _yrow)
                {
                    _yrow = value;
                    OnPropertyChanged("YRow");
                }
            }
        }

        // Backing variable for X Row
        private double _xrow;
        public double XRow
        {
            get => _xrow;
            set
            {
                if (value != _xrow)
                {
                    _xrow = value;
                    OnPropertyChanged("XRow");
                }
            }
        }
        
        // Backing variable for X Col
        private double _xcol;
        public double XCol
        {
            get => _xcol;
            set
            {
                if (value != _xcol)
                {
                    _xcol = value;
                    OnPropertyChanged("XCol");
                }
            }
        }

        // Backing variable for Y Col
        private double _ycol;
        public double YCol
        {
            get => _ycol;
            set
            {
                if (value != _ycol)
                {
                    _ycol = value;
                    OnPropertyChanged("YCol");
                }
            }
        }

        // Backing variable for Y
        private double _y;
        /// <summary>
        /// X and Y, and the X0, X1, Y0 and Y1 properties below, are plain stored values; the
        /// setters do not check that X0 is below X1 or Y0 below Y1, so callers that need an ordered
        /// range must enforce it.
        /// </summary>
        public double Y
        {
            get => _y;
            set
            {
                if (value != _y)
                {
                    _y = value;
                    OnPropertyChanged("Y");
                }
            }
        }

        // Backing variable for X
        private double _x;
        public double X
        {
            get => _x;
            set
            {
                if (value != _x)
                {
                    _x = value;
                    OnPropertyChanged("X");
                }
            }
        }

        // Backing variable for Y0
        private double _y0;
        public double Y0
        {
            get => _y0;
            set
            {
                if (value != _y0)
                {
                    _y0 = value;
                    OnPropertyChanged("Y0");
                }
            }
        }

        // Backing variable for Y1
        private double _y1;
        public double Y1
        {
            get => _y1;
            set
            {
                if (value != _y1)
                {
                    _y1 = value;
                    OnPropertyChanged("Y1");
                }
            }
        }

        // Backing variable for X0
        private double _x0;
        public double X0
        {
            get => _x0;
            set
            {
                if (value != _x0)
                {
                    _x0 = value;
                    OnPropertyChanged("X0");
                }
            }
        }

        // Backing variable for X1
        private double _x1;
        public double X1
        {
            get => _x1;
            set
            {
                if (value != _x1)
                {
                    _x1 = value;
                    OnPropertyChanged("X1");
                }
            }
        }
        /// <summary>
        /// Starts at 1.0 rather than the default 0, so a view that multiplies by this value shows
        /// content at its normal size before anything assigns it.
        /// </summary>
        private double _zoomFactor = 1.0;
        // Separate this from the setting value, we only ever apply the setting value when it is actually changed (only one place) so that
        // we don't get any funny issues (when the custom stitcher window re-initializes it's various parameters)
        public double ZoomFactor
        {
            get => _zoomFactor;
            set
            {
                // Unlike the opacity setters, no settings write happens here; assigning 2.0 and
                // then 1.0 raises two notifications but leaves the settings untouched.
                if (value != _zoomFactor)
                {
                    _zoomFactor = value;
                    OnPropertyChanged("ZoomFactor");
                }
            }
        }
        /// <summary>
        /// Null until a view subscribes; values assigned before that are stored but their
        /// notifications go nowhere.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Virtual, so a derived class can add work on each change; an override that skips the base
        /// call silences every notification.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Called only after the backing field is updated, so a handler that reads the property
            // gets the new value; the null-conditional call makes a change with no subscribers a
            // no-op.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
