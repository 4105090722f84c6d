/*
 * Gives a plain WPF window its own chrome, drawn by its template, with a drop shadow whenever it
 * is not maximized. The constructor removes the standard frame and turns on transparency, and
 * SourceInitialized clears the caption bits on the native handle. OnApplyTemplate wires the named
 * parts for clicks, dragging and resizing. Loaded then applies the shadow and picks the visible
 * buttons from modality and ShowCancel. StateChanged reapplies the border margin and shadow on
 * each state change. Button fields stay null until the template is applied, and every visibility
 * helper skips a null field.
 */
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System;
using System.Windows.Interop;
using System.Windows.Input;
using System.Windows.Media.Effects;

namespace MeltaDex.Controls
{
    public class CustomWindow : Window
    {
        /// <summary>
        /// Index passed to GetWindowLong and SetWindowLong to read and write the window's style
        /// bits.
        /// </summary>
        private const int GWL_STYLE = -16; //Sets a new window style 
        /// <summary>
        /// Caption bits; clearing them leaves the native window without a title bar of its own.
        /// </summary>
        private const int WS_CAPTION = 0x00C00000; //Removes the title bar buttons

        public static readonly DependencyProperty ShowOkProperty = DependencyProperty.Register(nameof(ShowOk), typeof(bool), typeof(CustomWindow), new PropertyMetadata(true));
        /// <summary>
        /// Default false. When true, a non-modal window shows Cancel in place of Close, and
        /// CancelClick closes the window instead of setting a dialog result.
        /// </summary>
        public static readonly DependencyProperty ShowCancelProperty = DependencyProperty.Register(nameof(ShowCancel), typeof(bool), typeof(CustomWindow), new PropertyMetadata(false));
        /// <summary>
        /// Read by Window_Loaded together with ShowInTaskbar and modality, and also applied at once
        /// by the CLR setter.
        /// </summary>
        public static readonly DependencyProperty ShowTitleButtonsProperty = DependencyProperty.Register(nameof(ShowTitleButtons), typeof(bool), typeof(CustomWindow), new PropertyMetadata(true));
        public static readonly DependencyProperty IconGeometryProperty = DependencyProperty.Register(nameof(IconGeometry), typeof(Geometry), typeof(CustomWindow), new PropertyMetadata(Geometry.Empty));
        /// <summary>
        /// Default header size here is 14.
        /// </summary>
        public static readonly DependencyProperty HeaderFontSizeProperty = DependencyProperty.Register(nameof(HeaderFontSize), typeof(double), typeof(CustomWindow), new PropertyMetadata(14.0));

        /// <summary>
        /// Template parts looked up by name in OnApplyTemplate; each stays null when the template
        /// lacks a matching Button, and the matching Show helper then does nothing.
        /// </summary>
        private Button OkButton;
        private Button CancelButton;
        private Button CloseButton;
        private Button TitleMinimizeButton;
        private Button TitleRestoreButton;
        private Button TitleCloseButton;

        /// <summary>
        /// True only between mouse down and mouse up on a resize rectangle; Resizeing_Form ignores
        /// moves while it is false.
        /// </summary>
        private bool ResizeInProcess = false; //Changes values if resizing is in process
        /// <summary>
        /// One shared effect instance, attached to or removed from the border by SetWindowEffect.
        /// ShadowDepth 0 spreads the shadow evenly on all sides, and a blur radius of 20 matches
        /// the 20-unit border margin used in the normal state.
        /// </summary>
        private readonly DropShadowEffect dropShadowEffect = new DropShadowEffect { ShadowDepth = 0, Direction = 0, BlurRadius = 20, Color = Colors.Black, Opacity = 0.5 };

        /// <summary>
        /// Native calls used only in MainWindow_SourceInitialized to read and rewrite the window
        /// style.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        /// <summary>
        /// WPF rejects AllowsTransparency unless WindowStyle is None, and both must be set before
        /// the window is shown. The transparent area around the border is what lets the shadow
        /// show.
        /// </summary>
        public CustomWindow() : base()
        {
            WindowStyle = WindowStyle.None;
            AllowsTransparency = true;
            SourceInitialized += MainWindow_SourceInitialized;
            Loaded += Window_Loaded;
            StateChanged += Window_StateChanged;
        }
        static CustomWindow()
        {
            // Points the default style lookup at this type, so the theme style keyed by
            // CustomWindow supplies the template.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CustomWindow), new FrameworkPropertyMetadata(typeof(CustomWindow)));
        }

        /// <summary>
        /// Runs once the native handle exists and before the window is first shown; it keeps every
        /// other style bit and clears only the caption bits.
        /// </summary>
        private void MainWindow_SourceInitialized(object sender, EventArgs e)
        {
            var hwnd = new WindowInteropHelper(this).Handle;
            var currentStyle = GetWindowLong(hwnd, GWL_STYLE);
            SetWindowLong(hwnd, GWL_STYLE, (currentStyle & ~WS_CAPTION));
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The border is a template part, so the shadow can only be set once the template has
            // been applied, which it has by Loaded.
            SetWindowEffect();

            // Modality is read once here. Example: a non-modal window with ShowCancel true shows
            // Cancel and hides both Close and OK. A modal one with the defaults shows OK and
            // Cancel and hides Close and restore.
            bool isModal = IsModal();
            ShowOkButton(isModal && ShowOk);
            ShowCancelButton(isModal || ShowCancel);
            ShowCloseButton(!isModal && !ShowCancel);
            ShowTitleMinimizeButton(ShowTitleButtons && ShowInTaskbar);
            ShowTitleRestoreButton(ShowTitleButtons && !isModal);
            ShowTitleCloseButton(ShowTitleButtons);

            PreviewMouseMove += OnPreviewMouseMove;
        }

        /// <summary>
        /// Maximize and restore change only the window state, so the margin and shadow must be set
        /// again here.
        /// </summary>
        private void Window_StateChanged(object sender, EventArgs e)
        {
            SetWindowEffect();
        }

        /// <summary>
        /// Fills the desktop work area, the screen minus the taskbar, as a Normal-state window. The
        /// state is set to Normal first, since position and size are stored for the restored
        /// bounds.
        /// </summary>
        private void AdjustForTaskbar()
        {
            var desktopWorkingArea = SystemParameters.WorkArea;
            WindowState = WindowState.Normal;
            Left = desktopWorkingArea.Left;
            Top = desktopWorkingArea.Top;
            Width = desktopWorkingArea.Width;
            Height = desktopWorkingArea.Height;
        }

        /// <summary>
        /// Maximized: margin 3 and no shadow. Any other state: margin 20 with the shadow inside the
        /// transparent window. Nothing happens when the template has no Border named WindowBorder.
        /// </summary>
        private void SetWindowEffect()
        {
            if (GetTemplateChild("WindowBorder") is Border WindowBorder)
            {
                if (WindowState == WindowState.Maximized)
                {
                    WindowBorder.Margin = new Thickness(3);
                    WindowBorder.Effect = null;
                }
                else
                {
                    WindowBorder.Margin = new Thickness(20);
                    WindowBorder.Effect = dropShadowEffect;
                }
            }
        }

        /// <summary>
        /// When the reflected field is not found, or its value is null, the window counts as not
        /// modal.
        /// </summary>
        private bool IsModal()
        {
            // Set the 'showingDialog' bool when Window.ShowDialog() is used
            // to display this window; normally only accessible by the
            // framework, but accessed via reflection here.
            var field = typeof(Window).GetField(
                "_showingAsDialog",
                System.Reflection.BindingFlags.NonPublic |
                System.Reflection.BindingFlags.Instance);

            object showingDialog = field?.GetValue(this);
            return showingDialog != null && (bool)showingDialog;
        }

        /// <summary>
        /// Dependency Property for showing OK button
        /// </summary>
        public bool ShowOk
        {
            get => (bool)GetValue(ShowOkProperty);
            set => SetValue(ShowOkProperty, value);
        }
        /// <summary>
        /// Dependency Property for showing Cancel button (when not modal dialog)
        /// </summary>
        public bool ShowCancel
        {
            get => (bool)GetValue(ShowCancelProperty);
            set => SetValue(ShowCancelProperty, value);
        }
        /// <summary>
        /// Dependency Property for showing title buttons (X, -, [])
        /// </summary>
        public bool ShowTitleButtons
        {
            get => (bool)GetValue(ShowTitleButtonsProperty);
            set
            {
                // Only setting the property through this CLR setter updates the buttons at once.
                // Window_Loaded shows them only while the property is true.
                SetValue(ShowTitleButtonsProperty, value);
                SetTitleButtons(value);
            }
        }
        /// <summary>
        /// Shows or hides all three title buttons together, ignoring ShowInTaskbar and modality,
        /// unlike Window_Loaded, so setting true after load also shows minimize and restore. Before
        /// the template is applied nothing changes.
        /// </summary>
        private void SetTitleButtons(bool value)
        {
            ShowTitleMinimizeButton(value);
            ShowTitleRestoreButton(value);
            ShowTitleCloseButton(value);
        }
        /// <summary>
        /// Dependency Property for Window title and toolbar icon
        /// </summary>
        public Geometry IconGeometry
        {
            get => (Geometry)GetValue(IconGeometryProperty);
            set => SetValue(IconGeometryProperty, value);
        }
        /// <summary>
        /// Dependency Property for Header label font size
        /// </summary>
        public double HeaderFontSize
        {
            get => (double)GetValue(HeaderFontSizeProperty);
            set => SetValue(HeaderFontSizeProperty, value);
        }
        /// <summary>
        /// Hidden rather than Collapsed, so a hidden button keeps its layout space and its
        /// neighbours do not shift.
        /// </summary>
        private void ShowOkButton(bool value)
        {
            if (OkButton != null)
                OkButton.Visibility = value ? Visibility.Visible : Visibility.Hidden;
        }
        private void ShowCancelButton(bool value)
        {
            if (CancelButton != null)
                CancelButton.Visibility = value ? Visibility.Visible : Visibility.Hidden;
        }
        private void ShowCloseButton(bool value)
        {
            if (CloseButton != null)
                CloseButton.Visibility = value ? Visibility.Visible : Visibility.Hidden;
        }
        private void ShowTitleMinimizeButton(bool value)
        {
            if (TitleMinimizeButton != null)
                TitleMinimizeButton.Visibility = value ? Visibility.Visible : Visibility.Hidden;
        }
        private void ShowTitleRestoreButton(bool value)
        {
            if (TitleRestoreButton != null)
                TitleRestoreButton.Visibility = value ? Visibility.Visible : Visibility.Hidden;
        }
        private void ShowTitleCloseButton(bool value)
        {
            if (TitleCloseButton != null)
                TitleCloseButton.Visibility = value ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// Runs in the tunneling phase for every move in the window. With the left button up the
        /// cursor returns to the arrow; during a drag or resize it is left unchanged.
        /// </summary>
        protected void OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (Mouse.LeftButton != MouseButtonState.Pressed)
            {
                Cursor = Cursors.Arrow;
            }
        }
        /// <summary>
        /// DragMove throws when the left button is not down, so other buttons are ignored. DragMove
        /// returns only after the drag ends, and a maximize during it leads to StateChanged.
        /// </summary>
        private void MoveRectangle_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }
        protected void MinimizeClick(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }
        /// <summary>
        /// Toggle: Normal goes to Maximized; Maximized or Minimized goes back to Normal.
        /// StateChanged then updates the shadow.
        /// </summary>
        protected void RestoreClick(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState == WindowState.Normal ? WindowState.Maximized : WindowState.Normal;
        }
        /// <summary>
        /// Setting DialogResult is allowed only on a window shown with ShowDialog, and it closes
        /// that window. A modal window therefore closes with result false, and any other window
        /// calls Close.
        /// </summary>
        protected void CloseClick(object sender, RoutedEventArgs e)
        {
            if (IsModal())
                DialogResult = false;
            else
                Close();
        }
        /// <summary>
        /// Closes the dialog with result true; Window_Loaded shows OK only when modal, where
        /// setting DialogResult is allowed.
        /// </summary>
        protected void OkClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
        /// <summary>
        /// With ShowCancel true the window always closes through Close, even when modal, so no
        /// dialog result is set here. Otherwise Cancel is visible only in a modal window, where
        /// result false closes it.
        /// </summary>
        protected void CancelClick(object sender, RoutedEventArgs e)
        {
            if (ShowCancel)
                Close();
            else
                DialogResult = false;
        }
        public override void OnApplyTemplate()
        {
            // Each part is optional: a missing name, or an element of another type, gives null and
            // that wiring step is skipped. Both the thumb and the header panel start a window
            // drag.
            var thumbMover = GetTemplateChild("ThumbMover") as System.Windows.Controls.Primitives.Thumb;
            if (thumbMover != null)
            {
                thumbMover.PreviewMouseDown += MoveRectangle_PreviewMouseDown;
            }
            var moveHeader = GetTemplateChild("MoveHeader") as StackPanel;
            if (moveHeader != null)
            {
                moveHeader.PreviewMouseDown += MoveRectangle_PreviewMouseDown;
            }
            TitleMinimizeButton = GetTemplateChild("minimizeButton") as Button;
            if (TitleMinimizeButton != null)
            {
                TitleMinimizeButton.Click += MinimizeClick;
            }
            TitleRestoreButton = GetTemplateChild("restoreButton") as Button;
            if (TitleRestoreButton != null)
            {
                TitleRestoreButton.Click += RestoreClick;
            }
            // The title close button shares CloseClick with Button_Close.
            TitleCloseButton = GetTemplateChild("closeButton") as Button;
            if (TitleCloseButton != null)
            {
                TitleCloseButton.Click += CloseClick;
            }
            OkButton = GetTemplateChild("Button_Ok") as Button;
            if (OkButton != null)
            {
                OkButton.Click += OkClick;
            }
            CancelButton = GetTemplateChild("Button_Cancel") as Button;
            if (CancelButton != null)
            {
                CancelButton.Click += CancelClick;
            }
            CloseButton = GetTemplateChild("Button_Close") as Button;
            if (CloseButton != null)
            {
                CloseButton.Click += CloseClick;
            }
            // Only Rectangle children placed directly in this grid become resize handles; the edge
            // each one moves comes from its Name, which Resizeing_Form checks.
            var resizeGrid = GetTemplateChild("resizeGrid") as Grid;

            if (resizeGrid != null)
            {
                foreach (var child in resizeGrid.Children)
                {
                    if (child is System.Windows.Shapes.Rectangle rect)
                    {
                        rect.MouseLeftButtonDown += Resize_Init;
                        rect.MouseLeftButtonUp += Resize_End;
                        rect.MouseMove += Resizeing_Form;
                    }
                }
            }
            base.OnApplyTemplate();
        }
        /// <summary>
        /// Capturing the mouse keeps MouseMove and MouseLeftButtonUp arriving at this rectangle
        /// when the pointer moves off the thin edge.
        /// </summary>
        private void Resize_Init(object sender, MouseButtonEventArgs e)
        {
            if (sender is System.Windows.Shapes.Rectangle senderRect)
            {
                ResizeInProcess = true;
                senderRect.CaptureMouse();
            }
        }
        /// <summary>
        /// Clears the flag so that later moves over the rectangle no longer resize the window.
        /// </summary>
        private void Resize_End(object sender, MouseButtonEventArgs e)
        {
            if (sender is System.Windows.Shapes.Rectangle senderRect)
            {
                ResizeInProcess = false;
                senderRect.ReleaseMouseCapture();
            }
        }
        /// <summary>
        /// The pointer position relative to the window's top-left corner drives every edge. Right
        /// and bottom take the size from that position plus 5. Left and top move the origin by the
        /// position minus 5 and change the size by the opposite amount, so the far edge stays put.
        /// A name can match two edges, so a corner rectangle resizes both at once.
        /// </summary>
        private void Resizeing_Form(object sender, MouseEventArgs e)
        {
            if (ResizeInProcess && e.LeftButton == MouseButtonState.Pressed)
            {
                if (sender is System.Windows.Shapes.Rectangle senderRect)
                {
                    double w2 = e.GetPosition(this).X;
                    double h2 = e.GetPosition(this).Y;
                    // Capture is taken again on each move, so events keep coming while the flag is
                    // set.
                    senderRect.CaptureMouse();
                    if (senderRect.Name.Contains("right", StringComparison.OrdinalIgnoreCase))
                    {
                        // Example: pointer at X 600 gives Width 605. Only a positive result is
                        // applied, with no MinWidth check on this edge.
                        w2 += 5;
                        if (w2 > 0)
                        {
                            Width = w2;
                        }
                    }
                    if (senderRect.Name.Contains("left", StringComparison.OrdinalIgnoreCase))
                    {
                        // Example: Width 800, pointer at X 2, so w2 is -3 and w1 is 803. Width
                        // becomes 803 and Left moves 3 to the left. The change is applied only
                        // while the new width stays strictly between MinWidth and MaxWidth.
                        w2 -= 5;
                        var w1 = Width - w2;
                        if (w1 > MinWidth && w1 < MaxWidth)
                        {
                            Width = w1;
                            Left += w2;
                        }
                    }
                    if (senderRect.Name.Contains("bottom", StringComparison.OrdinalIgnoreCase))
                    {
                        // Example: pointer at Y 400 gives Height 405; only a positive result is
                        // applied.
                        h2 += 5;
                        if (h2 > 0)
                        {
                            Height = h2;
                        }

                    }
                    if (senderRect.Name.Contains("top", StringComparison.OrdinalIgnoreCase))
                    {
                        // Same as the left edge on the vertical axis: Top moves by h2 and Height
                        // changes by the opposite amount, within MinHeight and MaxHeight.
                        h2 -= 5;
                        var h1 = Height - h2;
                        if (h1 > MinHeight && h1 < MaxHeight)
                        {
                            Height = h1;
                            Top += h2;
                        }
                    }
                }
            }
        }
    }
}
