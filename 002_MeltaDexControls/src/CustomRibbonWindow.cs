/*
 * Gives a Ribbon window its own chrome, drawn by its template, in place of the system frame. The
 * constructor removes the standard frame and turns on transparency. SourceInitialized then clears
 * the caption style bits on the native handle. OnApplyTemplate finds named template parts and
 * wires their clicks, dragging and resizing, and Loaded decides which buttons show, based on
 * whether the window was opened with ShowDialog. The button fields are null until the template is
 * applied, and every visibility helper skips a null field, so the order template, then Loaded, is
 * what makes the buttons react. Resizing is driven by a flag that is set on mouse down over an
 * edge rectangle and cleared on mouse up.
 */
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Ribbon;
using System.Windows.Media;
using System.Windows.Shapes;
using System;
using System.Windows.Interop;
using System.Windows.Input;

namespace MeltaDex.Controls
{
    public class CustomRibbonWindow : RibbonWindow
    {
        /// <summary>
        /// Index passed to GetWindowLong and SetWindowLong to read and write the window's style
        /// bits.
        /// </summary>
        private const int GWL_STYLE = -16; //Sets a new window style 
        /// <summary>
        /// Caption bits; clearing them in SourceInitialized leaves the native window without a
        /// title bar of its own.
        /// </summary>
        private const int WS_CAPTION = 0x00C00000; //Removes the title bar buttons
        /// <summary>
        /// Default true, but OK shows only when the window is also modal; Window_Loaded reads this
        /// once.
        /// </summary>
        public static readonly DependencyProperty ShowOkProperty = DependencyProperty.Register(nameof(ShowOk), typeof(bool), typeof(CustomRibbonWindow), new PropertyMetadata(true));
        /// <summary>
        /// Read by Window_Loaded together with ShowInTaskbar and modality, and also applied at once
        /// by the CLR setter.
        /// </summary>
        public static readonly DependencyProperty ShowTitleButtonsProperty = DependencyProperty.Register(nameof(ShowTitleButtons), typeof(bool), typeof(CustomRibbonWindow), new PropertyMetadata(true));
        public static readonly DependencyProperty IconGeometryProperty = DependencyProperty.Register(nameof(IconGeometry), typeof(Geometry),typeof(CustomRibbonWindow), new PropertyMetadata(Geometry.Empty));
        public static readonly DependencyProperty HeaderFontSizeProperty = DependencyProperty.Register(nameof(HeaderFontSize),typeof(double), typeof(CustomRibbonWindow),new PropertyMetadata(12.0));

        /// <summary>
        /// Template parts looked up by name in OnApplyTemplate; each stays null when the template
        /// has no matching Button, and the matching Show helper then does nothing.
        /// </summary>
        private Button OkButton;
        private Button CancelButton;
        private Button CloseButton;
        private Button TitleMinimizeButton;
        private Button TitleRestoreButton;
        private Button TitleCloseButton;
        /// <summary>
        /// True only between mouse down and mouse up on a resize rectangle; Resizeing_Form ignores
        /// mouse moves while it is false.
        /// </summary>
        private bool ResizeInProcess = false; //Changes values if resizing is in process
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
        /// the window is shown, so the constructor sets them first. One handler needs the native
        /// handle and the other needs the applied template, which is why setup is split across two
        /// events.
        /// </summary>
        public CustomRibbonWindow() : base()
        {
            WindowStyle = WindowStyle.None;
            AllowsTransparency = true;
            SourceInitialized += MainWindow_SourceInitialized;
            Loaded += Window_Loaded;
            // Both values equal the registered defaults; setting them here stores local values,
            // which take precedence over style setters.
            IconGeometry = Geometry.Empty;
            HeaderFontSize = 12.0;  // Default header font size
        }
        static CustomRibbonWindow()
        {
            // Points the default style lookup at this type, so the theme style keyed by
            // CustomRibbonWindow supplies the template instead of the RibbonWindow one.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CustomRibbonWindow), new FrameworkPropertyMetadata(typeof(CustomRibbonWindow)));
        }

        /// <summary>
        /// Runs once the native handle exists and before the window is first shown, the earliest
        /// point at which its style can be changed.
        /// </summary>
        private void MainWindow_SourceInitialized(object sender, EventArgs e)
        {
            var hwnd = new WindowInteropHelper(this).Handle;
            var currentStyle = GetWindowLong(hwnd, GWL_STYLE);
            // Keeps every other style bit and clears only the caption bits.
            SetWindowLong(hwnd, GWL_STYLE, (currentStyle & ~WS_CAPTION));
        }
        /// <summary>
        /// Runs after OnApplyTemplate, so the button fields are set by now if the template has
        /// them. In a modal window Cancel and OK replace Close, and restore is hidden; minimize
        /// follows ShowInTaskbar. ShowTitleButtons false hides all three title buttons.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Modality is read once here and visibility is not recomputed later. Example: with
            // ShowDialog, ShowOk true and ShowInTaskbar true, OK, Cancel, minimize and title close
            // show, while Close and restore are hidden.
            bool isModal = IsModal();
            ShowOkButton(isModal && ShowOk);
            ShowCancelButton(isModal);
            ShowCloseButton(!isModal);
            ShowTitleMinimizeButton(ShowTitleButtons && ShowInTaskbar);
            ShowTitleRestoreButton(ShowTitleButtons && !isModal);
            ShowTitleCloseButton(ShowTitleButtons);

            // From here on, every mouse move with the left button up resets the cursor to the
            // arrow.
            PreviewMouseMove += OnPreviewMouseMove;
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
        /// Dependency Property for showing title buttons (X, -, [])
        /// </summary>
        public bool ShowTitleButtons
        {
            get => (bool)GetValue(ShowTitleButtonsProperty);
            set
            {
                SetValue(ShowTitleButtonsProperty, value);
                // The setter applies visibility directly. A value set through XAML binding or a
                // style goes through SetValue and skips this; Window_Loaded then reads it.
                SetTitleButtons(value);
            }
        }
        /// <summary>
        /// Shows or hides all three title buttons together, ignoring ShowInTaskbar and modality,
        /// unlike Window_Loaded. Setting true after load therefore also shows minimize and restore.
        /// Before the template is applied the fields are null and nothing changes.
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
        /// Runs in the tunneling phase for every move anywhere in the window. With the left button
        /// up the cursor returns to the arrow; during a press such as a drag or resize it is left
        /// unchanged.
        /// </summary>
        protected void OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (Mouse.LeftButton != MouseButtonState.Pressed)
            {
                Cursor = Cursors.Arrow;
            }
        }
        private void MoveRectangle_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws when the left button is not down, so other buttons pressed on the
            // header are ignored. DragMove returns only after the drag ends.
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }
        protected void MinimizeClick(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }
        protected void RestoreClick(object sender, RoutedEventArgs e)
        {
            // Toggle: Normal goes to Maximized; Maximized or Minimized goes back to Normal.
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
        protected void OkClick(object sender, RoutedEventArgs e)
        {
            // Closes the dialog with result true; Window_Loaded shows OK only when modal, where
            // setting DialogResult is allowed.
            DialogResult = true;
        }
        protected void CancelClick(object sender, RoutedEventArgs e)
        {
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
            if(moveHeader != null)
            {
                moveHeader.PreviewMouseDown += MoveRectangle_PreviewMouseDown;
            }

            // Title bar buttons; the title close button shares CloseClick with Button_Close.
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
        /// and bottom set the size directly from that position plus 5. Left and top move the origin
        /// by the position minus 5 and change the size by the opposite amount, so the far edge
        /// stays put. A name can match two edges, so a corner rectangle resizes both in one move.
        /// </summary>
        private void Resizeing_Form(object sender, MouseEventArgs e)
        {
            if (ResizeInProcess && e.LeftButton == MouseButtonState.Pressed)
            {
                if (sender is System.Windows.Shapes.Rectangle senderRect)
                {
                    double w2 = e.GetPosition(this).X;
                    double h2 = e.GetPosition(this).Y;
                    // Capture is taken again on each move, so the rectangle keeps receiving events
                    // while the flag is set.
                    senderRect.CaptureMouse();
                    if (senderRect.Name.Contains("right", StringComparison.OrdinalIgnoreCase))
                    {
                        // Example: pointer at X 600 gives Width 605. Only a positive result is
                        // applied.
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
