/*
 * Turns left-button drags and wheel turns over a border into pan, tilt and zoom changes on a
 * ViewConfig, and hands each changed config to DwarpCommand. Each wheel notch steps Zoom directly.
 * A press starts a 100 ms timer, and while the button stays down and Zoom is below 165, each tick
 * moves Pan and Tilt in proportion to how far the pointer is from where it was pressed. MouseMove
 * only records the pointer position, and the tick does the work. Callers supply the config through
 * UpdateState and the angle limits through SetAngle, and the Allow flags switch each axis off.
 */
using System;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using Dravavik.Common.Models.Resources;

namespace Dravavik.Common.UI.Controls
{
    public class DwarpLayoutControl: System.Windows.Controls.Border
    {
        /// <summary>
        /// True from a left press until release or until a move is seen without the left button;
        /// MouseMove tracks the pointer only while it is set.
        /// </summary>
        private bool isMouseDown;
        /// <summary>
        /// Press position, fixed for the whole drag, so the offset of _curPoint from it keeps
        /// driving pan and tilt on every tick even when the pointer stops moving.
        /// </summary>
        private Point _refPoint;
        private Point _curPoint;

        /// <summary>
        /// Timer subscription for the current drag; it is disposed on release, on a move without
        /// the button, or on a tick that finds the button up, and it is replaced on each new press.
        /// </summary>
        private IDisposable _subscription;
        /// <summary>
        /// Zoom bounds for wheel steps: wheel-up steps only while Zoom is above 60, and wheel-down
        /// steps only while it is below 179.
        /// </summary>
        private int _minScale = 60;
        private int _maxscale = 179;

        private float _minPan;
        private float _maxPan;
        private float _minTilt;
        private float _maxTilt;
        private bool _canPanRollOver;
        private bool _canTiltRollOver;
        /// <summary>
        /// Drag ticks are filtered out while Zoom is at or above this value, so pan and tilt do not
        /// change near the top of the zoom range.
        /// </summary>
        private int _maxZoomRangeForPanTilt = 165;

        public static readonly DependencyProperty AllowTiltProperty =
            DependencyProperty.Register(
                nameof(AllowTilt),
                typeof(bool),
                typeof(DwarpLayoutControl),
                new PropertyMetadata(true));

        public static readonly DependencyProperty AllowPanProperty =
            DependencyProperty.Register(
                nameof(AllowPan),
                typeof(bool),
                typeof(DwarpLayoutControl),
                new PropertyMetadata(true));

        public static readonly DependencyProperty AllowZoomProperty =
            DependencyProperty.Register(
                nameof(AllowZoom),
                typeof(bool),
                typeof(DwarpLayoutControl),
                new PropertyMetadata(true));

        public static readonly DependencyProperty DwarpCommandProperty =
            DependencyProperty.Register(
            nameof(DwarpCommand),
                typeof(ICommand),
                typeof(DwarpLayoutControl),
                new PropertyMetadata());

        /// <summary>
        /// Working config that wheel and drag steps change and pass to DwarpCommand; UpdateState
        /// replaces it.
        /// </summary>
        private ViewConfig _viewConfig = new ViewConfig();

        public DwarpLayoutControl()
        {
            Loaded += DwarpLayoutControl_Loaded;
        }

        public bool AllowTilt
        {
            get => (bool)GetValue(AllowTiltProperty);
            set => SetValue(AllowTiltProperty, value);
        }

        public bool AllowPan
        {
            get => (bool)GetValue(AllowPanProperty);
            set => SetValue(AllowPanProperty, value);
        }

        public bool AllowZoom
        {
            get => (bool)GetValue(AllowZoomProperty);
            set => SetValue(AllowZoomProperty, value);
        }

        public ICommand DwarpCommand
        {
            get => (ICommand)GetValue(DwarpCommandProperty);
            set => SetValue(DwarpCommandProperty, value);
        }

        /// <summary>
        /// Detaching before attaching keeps a single handler of each kind when Loaded fires again,
        /// for example after the control is removed from the visual tree and added back.
        /// </summary>
        private void DwarpLayoutControl_Loaded(object sender, RoutedEventArgs e)
        {
            MouseDown -= DwarpLayoutControl_MouseDown;
            MouseMove -= DwarpLayoutControl_MouseMove;
            MouseUp -= DwarpLayoutControl_MouseUp;
            MouseWheel -= DwarpLayoutControl_MouseWheel;
            MouseDown += DwarpLayoutControl_MouseDown;
            MouseMove += DwarpLayoutControl_MouseMove;
            MouseUp += DwarpLayoutControl_MouseUp;
            MouseWheel += DwarpLayoutControl_MouseWheel;
        }

        /// <summary>
        /// Later wheel and drag steps start from this config's Zoom, Pan and Tilt.
        /// </summary>
        public void UpdateState(ViewConfig viewConfig)
        {
            _viewConfig = viewConfig;
        }

        /// <summary>
        /// These limits bound ProcessPan and ProcessTilt; until this is called all four are zero,
        /// so both angles come back as 0.
        /// </summary>
        public void SetAngle(float minPan, float maxPan, float minTilt, float maxTilt)
        {
            _minPan = minPan;
            _maxPan = maxPan;

            _minTilt = minTilt;
            _maxTilt = maxTilt;

            // Wrap-around is on only for the exact full circle of -180 to 180; any other range
            // clamps at its ends.
            _canPanRollOver = (_maxPan == 180 && _minPan == -180);
            _canTiltRollOver = (_maxTilt == 180 && _minTilt == -180);
        }

        /// <summary>
        /// Each 120-unit notch moves Zoom by one, opposite to the sign of Delta: Delta 120 gives -1
        /// and Delta -240 gives +2. Integer division turns a partial Delta of 60 into a step of
        /// zero, which still sends the command.
        /// </summary>
        private void DwarpLayoutControl_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Marked handled even when zoom is off, so ancestors' ordinary wheel handlers do not
            // scroll.
            e.Handled = true;
            if (AllowZoom)
            {
                var zoomInLastValue = _viewConfig.Zoom;
                // If Zoom is already at 179 on entry, Pan and Tilt are reset to 0 before stepping,
                // whichever way the wheel turns.
                if (zoomInLastValue == _maxscale)
                {
                    _viewConfig.Pan = 0;
                    _viewConfig.Tilt = 0;
                }

                if (e.Delta > 0)
                {
                    // Wheel-up lowers Zoom; the bound is checked on the value before the step.
                    if (zoomInLastValue > _minScale)
                    {
                        zoomInLastValue += -e.Delta / 120;
                        _viewConfig.Zoom = zoomInLastValue;
                        DwarpCommand?.Execute(_viewConfig);
                    }
                }
                else
                {
                    if (zoomInLastValue < _maxscale)
                    {
                        zoomInLastValue += -e.Delta / 120;
                        _viewConfig.Zoom = zoomInLastValue;
                        // Reaching exactly 179 sends a new ViewConfig with only Cell and Zoom set
                        // instead of the working config, so the working Pan and Tilt are not
                        // passed along.
                        if (zoomInLastValue == _maxscale)
                        {
                            DwarpCommand?.Execute(new ViewConfig { Cell = _viewConfig.Cell, Zoom = zoomInLastValue });
                        }
                        else
                        {
                            DwarpCommand?.Execute(_viewConfig);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ends a drag: it clears the flag, releases the capture taken in MouseDown and stops the
        /// tick timer.
        /// </summary>
        private void DwarpLayoutControl_MouseUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            isMouseDown = false;
            ReleaseMouseCapture();
            if (_subscription != null)
                _subscription.Dispose();
        }

        /// <summary>
        /// During a drag this only records the pointer, and the angle changes happen on timer
        /// ticks. A move seen with the left button up ends the drag here.
        /// </summary>
        private void DwarpLayoutControl_MouseMove(object sender, MouseEventArgs e)
        {
            e.Handled = true;
            if (isMouseDown && e.LeftButton == MouseButtonState.Pressed)
            { 
                _curPoint = e.GetPosition(this);
            }
            else
            {
                isMouseDown = false;
                if (_subscription != null)
                    _subscription.Dispose();
            }
        }

        /// <summary>
        /// Capturing the mouse keeps MouseMove and MouseUp arriving when the pointer leaves the
        /// control. Both points start equal, so the first tick sees no offset and sends nothing.
        /// </summary>
        private void DwarpLayoutControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                CaptureMouse();
                e.Handled = true;
                isMouseDown = true;
                _refPoint = e.GetPosition(this);
                _curPoint = _refPoint;

                // Any earlier timer is disposed first, so each drag has a single tick source.
                if (_subscription != null)
                    _subscription.Dispose();

                // Interval ticks arrive on a background scheduler, and ObserveOn moves them to the
                // UI thread before the button state and layout sizes are read. The Zoom filter
                // stops ticks from acting but leaves the timer running.
                _subscription = Observable.Interval(TimeSpan.FromMilliseconds(100))
                                            .Where(v => _viewConfig.Zoom < _maxZoomRangeForPanTilt)
                                            .ObserveOn(ReactiveUI.RxApp.MainThreadScheduler)
                                            .Subscribe(v =>
                                            {
                                                // A tick that finds the button released disposes its
                                                // own subscription, which ends the drag even if
                                                // MouseUp was not received.
                                                if (Mouse.LeftButton == MouseButtonState.Pressed)
                                                {
                                                    ExecuteMouseMove();
                                                }
                                                else
                                                {
                                                    _subscription?.Dispose();
                                                }
                                            });
            }
        }

        /// <summary>
        /// Offsets are divided by the control's size, so an offset of the full width changes the
        /// angle by 30 per tick. Example: with width 600, a pointer 60 px right of the press point
        /// gives xChange 0.1, and Pan rises by 3 on every 100 ms tick until release.
        /// </summary>
        private void ExecuteMouseMove()
        {
            var xChange = (_curPoint.X - _refPoint.X) / ActualWidth;
            // Y is negated so that dragging upward gives a positive yChange and raises Tilt.
            var yChange = (_curPoint.Y * -1 - (_refPoint.Y * -1)) / ActualHeight;

            // No command is sent while the pointer rests on the press point.
            if (xChange != 0 || yChange != 0)
            {
                if (AllowPan)
                {
                    _viewConfig.Pan = (float)ProcessPan(_viewConfig.Pan, xChange * 30); // ViewConfig holds float angles
                }

                if (AllowTilt)
                {
                    _viewConfig.Tilt = (float)ProcessTilt(_viewConfig.Tilt, yChange * 30);
                }

                DwarpCommand?.Execute(_viewConfig);
            }
        }

        /// <summary>
        /// Clamps Tilt to the set range. With full-circle wrap, it re-enters from the other end
        /// offset by the increment: from 170 with +15, 185 exceeds 180 and the result is -180 + 15
        /// = -165.
        /// </summary>
        private double ProcessTilt(double currentVal, double increment)
        {
            if (currentVal + increment > _maxTilt)
            {
                return _canTiltRollOver ? _minTilt + increment : _maxTilt;
            }

            if (currentVal + increment < _minTilt)
            {
                return _canTiltRollOver ? _maxTilt + increment : _minTilt;
            }

            return currentVal + increment;
        }

        /// <summary>
        /// Pan follows the same rule: with limits -90 and 90, 85 plus 10 returns 90; with -180 to
        /// 180, -175 minus 10 returns 180 - 10 = 170.
        /// </summary>
        private double ProcessPan(double currentVal, double increment)
        {
            if (currentVal + increment > _maxPan)
            {
                return _canPanRollOver ? _minPan + increment : _maxPan;
            }

            if (currentVal + increment < _minPan)
            {
                return _canPanRollOver ? _maxPan + increment : _minPan;
            }

            return currentVal + increment;
        }
    }
}
