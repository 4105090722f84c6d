/*
 * Gives a borderless, transparent WPF window its own title bar, dialog buttons, dragging and edge
 * resizing. The constructor turns off the standard frame, and SourceInitialized then clears the
 * Win32 caption bits. OnApplyTemplate finds named template parts, stores the buttons in fields and
 * attaches click, drag and resize handlers. Window_Loaded runs after that and sets each button's
 * visibility from whether the window is modal and from the Show* properties. SetWindowEffect runs
 * on load and on every state change, so the border margin and shadow always follow the maximized
 * state.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Windows.Interop;

namespace MeltaDex.Controls;

public class CustomWindowPlain : Window
{
    /// <summary>
    /// Win32 index for reading or writing the window style with GetWindowLong and SetWindowLong.
    /// </summary>
    private const int GWL_STYLE = -16;
    /// <summary>
    /// Win32 style bits for the caption; they are masked out of the style in
    /// MainWindow_SourceInitialized.
    /// </summary>
    private const int WS_CAPTION = 0x00C00000;
    public static readonly DependencyProperty ShowOkProperty;
    public static readonly DependencyProperty ShowCancelProperty;
    public static readonly DependencyProperty ShowTitleButtonsProperty;
    public static readonly DependencyProperty IconGeometryProperty;
    public static readonly DependencyProperty HeaderFontSizeProperty;
    /// <summary>
    /// One shared effect instance. ShadowDepth 0 spreads the blur evenly on every side, and the 20
    /// px blur matches the 20 px margin that SetWindowEffect leaves around the border.
    /// </summary>
    private readonly DropShadowEffect dropShadowEffect = new DropShadowEffect
    {
        ShadowDepth = 0,
        Direction = 0,
        BlurRadius = 20,
        Color = Colors.Black,
        Opacity = 0.5
    };

    private Button? OkButton;
    private Button? CancelButton;
    private Button? CloseButton;
    private Button? TitleMinimizeButton;
    private Button? TitleRestoreButton;
    private Button? TitleCloseButton;
    /// <summary>
    /// Set by Resize_Init and cleared by Resize_End. Resizeing_Form changes the bounds only while
    /// this is true.
    /// </summary>
    private bool ResizeInProcess;

    [DllImport("user32.dll")]
    private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

    [DllImport("user32.dll", SetLastError = true)]
    private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

    /// <summary>
    /// Registers the dependency properties with their defaults: OK shown, Cancel hidden, title
    /// buttons shown, empty icon, 14 pt header. The style-key override makes WPF look up a default
    /// style keyed by this type instead of Window.
    /// </summary>
    static CustomWindowPlain()
    {
        ShowOkProperty = DependencyProperty.Register(nameof(ShowOk), typeof(bool), typeof(CustomWindowPlain), new PropertyMetadata(true));
        ShowCancelProperty = DependencyProperty.Register(nameof(ShowCancel), typeof(bool), typeof(CustomWindowPlain), new PropertyMetadata(false));
        ShowTitleButtonsProperty = DependencyProperty.Register(nameof(ShowTitleButtons), typeof(bool), typeof(CustomWindowPlain), new PropertyMetadata(true));
        IconGeometryProperty = DependencyProperty.Register(nameof(IconGeometry), typeof(Geometry), typeof(CustomWindowPlain), new PropertyMetadata(Geometry.Empty));
        HeaderFontSizeProperty = DependencyProperty.Register(nameof(HeaderFontSize), typeof(double), typeof(CustomWindowPlain), new PropertyMetadata(14.0));
        DefaultStyleKeyProperty.OverrideMetadata(typeof(CustomWindowPlain), new FrameworkPropertyMetadata(typeof(CustomWindowPlain)));
    }

    public CustomWindowPlain()
    {
        // Set WindowStyle to None to avoid snapping issues and duplicated toolbars with taskbar
        WindowStyle = WindowStyle.None;
        // WPF accepts AllowsTransparency only when WindowStyle is None, so the line above must
        // come first. The transparency lets the shadow margin show what is behind the window.
        AllowsTransparency = true;

        SourceInitialized += MainWindow_SourceInitialized;
        Loaded += Window_Loaded;
        StateChanged += Window_StateChanged;
    }

    /// <summary>
    /// The native handle exists only once SourceInitialized fires, so the style edit cannot move
    /// into the constructor.
    /// </summary>
    private void MainWindow_SourceInitialized(object? sender, EventArgs e)
    {
        var helper = new WindowInteropHelper(this);
        var currentStyle = GetWindowLong(helper.Handle, GWL_STYLE);
        // Remove the title bar
        SetWindowLong(helper.Handle, GWL_STYLE, currentStyle & ~WS_CAPTION);
    }

    /// <summary>
    /// This runs after OnApplyTemplate, so it overrides visibility set earlier. The title buttons
    /// show only while ShowTitleButtons is true. A window without a taskbar entry gets no minimize
    /// button.
    /// </summary>
    private void Window_Loaded(object? sender, RoutedEventArgs e)
    {
        SetWindowEffect();

        // Example: a modal window with the defaults shows OK and Cancel and hides Close. A
        // non-modal window with the defaults shows only Close. A non-modal window with ShowCancel
        // true shows Cancel instead of Close.
        bool modal = IsModal();

        ShowOkButton(modal && ShowOk);
        ShowCancelButton(modal || ShowCancel);
        ShowCloseButton(!modal && !ShowCancel);
        ShowTitleMinimizeButton(ShowTitleButtons && ShowInTaskbar);
        ShowTitleRestoreButton(ShowTitleButtons && !modal); // if the window is displayed modally, the maximized option is disabled
        ShowTitleCloseButton(ShowTitleButtons);

        PreviewMouseMove += OnPreviewMouseMove;
    }


    private void Window_StateChanged(object? sender, EventArgs e)
    {
        SetWindowEffect();
    }

    /// <summary>
    /// Sets the window bounds to SystemParameters.WorkArea, the desktop area that excludes the
    /// taskbar.
    /// </summary>
    private void AdjustForTaskbar()
    {
        var workArea = SystemParameters.WorkArea;
        Left = workArea.Left;
        Top = workArea.Top;
        Width = workArea.Width;
        Height = workArea.Height;
    }

    /// <summary>
    /// Does nothing until the template has a Border named WindowBorder. When maximized, the margin
    /// shrinks to 3 and the shadow is removed. Otherwise the 20 margin leaves room for the shadow
    /// inside the transparent window.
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
    /// Reads a non-public Window field by name through reflection. It returns false if that field
    /// is missing or does not hold a bool.
    /// </summary>
    private bool IsModal()
    {
        var field = typeof(Window).GetField("_showingAsDialog", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        return field?.GetValue(this) is bool showingAsDialog && showingAsDialog;
    }

    public bool ShowOk
    {
        get => (bool)GetValue(ShowOkProperty);
        set => SetValue(ShowOkProperty, value);
    }

    public bool ShowCancel
    {
        get => (bool)GetValue(ShowCancelProperty);
        set => SetValue(ShowCancelProperty, value);
    }

    /// <summary>
    /// XAML and bindings set the dependency property directly and skip this setter, so
    /// SetTitleButtons runs only when the property is assigned from code; Window_Loaded reads the
    /// property either way.
    /// </summary>
    public bool ShowTitleButtons
    {
        get => (bool)GetValue(ShowTitleButtonsProperty);
        set
        {
            SetValue(ShowTitleButtonsProperty, value);
            SetTitleButtons(value);
        }
    }

    /// <summary>
    /// Sets all three title buttons to the same value. It skips the taskbar and modal rules that
    /// Window_Loaded applies.
    /// </summary>
    private void SetTitleButtons(bool value)
    {
        ShowTitleMinimizeButton(value);
        ShowTitleRestoreButton(value);
        ShowTitleCloseButton(value);
    }

    public Geometry IconGeometry
    {
        get => (Geometry)GetValue(IconGeometryProperty);
        set => SetValue(IconGeometryProperty, value);
    }

    public double HeaderFontSize
    {
        get => (double)GetValue(HeaderFontSizeProperty);
        set => SetValue(HeaderFontSizeProperty, value);
    }

    /// <summary>
    /// This and the other Show* helpers do nothing while the button field is null, which is before
    /// OnApplyTemplate or when the template lacks that part.
    /// </summary>
    private void ShowOkButton(bool value)
    {
        if (OkButton != null)
        {
            OkButton.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    private void ShowCancelButton(bool value)
    {
        if (CancelButton != null)
        {
            CancelButton.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    private void ShowCloseButton(bool value)
    {
        if (CloseButton != null)
        {
            CloseButton.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }
    }
        
    private void ShowTitleMinimizeButton(bool value)
    {
        if (TitleMinimizeButton != null)
        {
            TitleMinimizeButton.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    private void ShowTitleRestoreButton(bool value)
    {
        if (TitleRestoreButton != null)
        {
            TitleRestoreButton.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    private void ShowTitleCloseButton(bool value)
    {
        if (TitleCloseButton != null)
        {
            TitleCloseButton.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    /// <summary>
    /// While the left button is up, the cursor is reset to Arrow. This way a cursor set during a
    /// resize or drag does not stay.
    /// </summary>
    protected void OnPreviewMouseMove(object sender, MouseEventArgs e)
    {
        if (Mouse.LeftButton != MouseButtonState.Pressed)
            Cursor = Cursors.Arrow;
    }

    private void MoveRectangle_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        // DragMove throws if the left button is not pressed, so other mouse buttons are ignored
        // here.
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
        // Toggles between Maximized and Normal. Any state other than Maximized, including
        // Minimized, goes to Maximized.
        WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
    }

    protected void CloseClick(object sender, RoutedEventArgs e)
    {
        // Setting DialogResult on a window not shown with ShowDialog throws, so non-modal windows
        // call Close instead. In a modal window the assignment itself ends the dialog.
        if (IsModal())
        {
            DialogResult = false;
        }
        else
        {
            Close();
        }
    }

    protected void OkClick(object sender, RoutedEventArgs e)
    {
        // OK is visible only in modal windows, so this assignment closes the dialog and ShowDialog
        // returns true.
        DialogResult = true;
    }

    protected void CancelClick(object sender, RoutedEventArgs e)
    {
        // When ShowCancel is false, Window_Loaded shows Cancel only in modal windows, so the
        // DialogResult branch is reached only where it is valid.
        if (ShowCancel)
        {
            Close();
        }
        else
        {
            DialogResult = false;
        }
    }

    public override void OnApplyTemplate()
    {
        // The thumb and the header panel both start DragMove on mouse down.
        if (GetTemplateChild("ThumbMover") is System.Windows.Controls.Primitives.Thumb ThumbMover)
        {
            ThumbMover.PreviewMouseDown += MoveRectangle_PreviewMouseDown;
        }

        if (GetTemplateChild("MoveHeader") is StackPanel moveHeader)
        {
            moveHeader.PreviewMouseDown += MoveRectangle_PreviewMouseDown;
        }

        TitleMinimizeButton = GetTemplateChild("minimizeButton") as Button;
        if (TitleMinimizeButton != null) TitleMinimizeButton.Click += MinimizeClick;

        TitleRestoreButton = GetTemplateChild("restoreButton") as Button;
        if (TitleRestoreButton != null) TitleRestoreButton.Click += RestoreClick;

        TitleCloseButton = GetTemplateChild("closeButton") as Button;
        if (TitleCloseButton != null) TitleCloseButton.Click += CloseClick;

        OkButton = GetTemplateChild("Button_Ok") as Button;
        if (OkButton != null) OkButton.Click += OkClick;

        CancelButton = GetTemplateChild("Button_Cancel") as Button;
        if (CancelButton != null) CancelButton.Click += CancelClick;

        CloseButton = GetTemplateChild("Button_Close") as Button;
        if (CloseButton != null) CloseButton.Click += CloseClick;

        // Each Rectangle in resizeGrid becomes a resize handle. Resizeing_Form reads the
        // rectangle's name to decide which edges it moves.
        if (GetTemplateChild("resizeGrid") is System.Windows.Controls.Grid resizeGrid)
        {
            foreach (var child in resizeGrid.Children)
            {
                if (child is Rectangle rect)
                {
                    rect.MouseLeftButtonDown += Resize_Init;
                    rect.MouseLeftButtonUp += Resize_End;
                    rect.MouseMove += Resizeing_Form;
                }
            }
        }

        base.OnApplyTemplate();
    }

    private void Resize_Init(object sender, MouseButtonEventArgs e)
    {
        Rectangle? senderRect = sender as Rectangle;

        if (senderRect != null)
        {
            ResizeInProcess = true;
            // Capturing the mouse keeps MouseMove and MouseLeftButtonUp coming to the rectangle
            // after the pointer leaves its thin edge area.
            senderRect.CaptureMouse();
        }
    }

    private void Resize_End(object sender, MouseButtonEventArgs e)
    {
        Rectangle? senderRect = sender as Rectangle;
        if (senderRect != null)
        {
            ResizeInProcess = false;
            senderRect.ReleaseMouseCapture();
        }
    }

    private void Resizeing_Form(object sender, MouseEventArgs e)
    {
        if (ResizeInProcess && e.LeftButton == MouseButtonState.Pressed)
        {
            Rectangle? senderRect = sender as Rectangle;

            if (senderRect != null)
            {
                // Both values are the pointer position relative to the window's top-left corner,
                // so they serve as the new size for the right and bottom edges and as the offset
                // for the left and top edges.
                double width = e.GetPosition(this).X;
                double height = e.GetPosition(this).Y;

                senderRect.CaptureMouse();

                // Names are matched by substring, ignoring case, so a corner name containing two
                // edge words, such as top and left, moves both axes on one mouse move.
                if (senderRect.Name.Contains("right", StringComparison.OrdinalIgnoreCase))
                {
                    width += 5;
                    if (width > 0)
                    {
                        Width = width;
                    }
                }
                double tempWidth;
                if (senderRect.Name.Contains("left", StringComparison.OrdinalIgnoreCase))
                {
                    // Example: Width 400 and the pointer at X = -20 gives width = -25 and
                    // tempWidth = 425. The window grows to 425 and Left moves 25 px left, so the
                    // right edge stays in place.
                    width -= 5;
                    tempWidth = Width - width;
                    // The new width is applied only strictly between MinWidth and MaxWidth.
                    // Otherwise both Width and Left stay unchanged, so the window does not slide.
                    if (tempWidth > MinWidth && tempWidth < MaxWidth)
                    {
                        Width = tempWidth;
                        Left += width;
                    }
                }
                if (senderRect.Name.Contains("bottom", StringComparison.OrdinalIgnoreCase))
                {
                    // Example: the pointer at Y = 295 gives height 300, which becomes the new
                    // Height.
                    height += 5;
                    if (height > 0)
                    {
                        Height = height;
                    }
                }
                if (senderRect.Name.Contains("top", StringComparison.OrdinalIgnoreCase))
                {
                    height -= 5;
                    // Same as the left edge: the height grows by as much as Top moves up, so the
                    // bottom edge stays fixed, and only strictly between MinHeight and MaxHeight.
                    double tempHeight = Height - height;
                    if (tempHeight > MinHeight && tempHeight < MaxHeight)
                    {
                        Height = tempHeight;
                        Top += height;
                    }
                }
            }
        }
    }
}
