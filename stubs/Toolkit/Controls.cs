// Replacement for the maker's Pritebex.Toolkit.Controls: the tray window, the taskbar notice
// window, the tray area and two small window helpers.
namespace Pritebex.Toolkit.Controls
{
  using System;
  using System.Windows;
  using System.Windows.Controls.Primitives;
  using System.Windows.Media;
  using System.Windows.Threading;
  using Forms = System.Windows.Forms;

  /// <summary>
  /// A window that is not shown at start but puts an icon in the notification area: a right click
  /// opens the window's context menu, a left click shows the window.
  /// </summary>
  public class TrayableWindow : Window
  {
    public static readonly DependencyProperty IsTrayIconVisibleProperty = DependencyProperty.Register(
      "IsTrayIconVisible", typeof(bool), typeof(TrayableWindow), new PropertyMetadata(true, OnIsTrayIconVisibleChanged));

    private readonly Forms.NotifyIcon _notifyIcon;

    public TrayableWindow()
    {
      ShowInTaskbar = false;
      SizeToContent = SizeToContent.WidthAndHeight;
      WindowStyle = WindowStyle.None;
      ResizeMode = ResizeMode.NoResize;

      _notifyIcon = new Forms.NotifyIcon { Icon = System.Drawing.SystemIcons.Application, Visible = true };
      _notifyIcon.MouseClick += OnNotifyIconMouseClick;
      Dispatcher.ShutdownStarted += (s, e) => _notifyIcon.Dispose();
    }

    public bool IsTrayIconVisible
    {
      get { return (bool)GetValue(IsTrayIconVisibleProperty); }
      set { SetValue(IsTrayIconVisibleProperty, value); }
    }

    /// <summary>
    /// Shows the window with the middle of its bottom edge at the anchor.
    /// </summary>
    public void PopupAsync(Point anchor)
    {
      Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
      {
        Show();
        UpdateLayout();
        Left = anchor.X - ActualWidth / 2;
        Top = anchor.Y - ActualHeight;
        this.ForceActivate();
      }));
    }

    protected override void OnDeactivated(EventArgs e)
    {
      base.OnDeactivated(e);
      Hide();
    }

    protected override void OnClosed(EventArgs e)
    {
      _notifyIcon.Dispose();
      base.OnClosed(e);
    }

    private void OnNotifyIconMouseClick(object sender, Forms.MouseEventArgs e)
    {
      var cursor = Forms.Control.MousePosition;
      if (e.Button == Forms.MouseButtons.Right && ContextMenu != null)
      {
        ContextMenu.Placement = PlacementMode.MousePoint;
        ContextMenu.IsOpen = true;
      }
      else if (e.Button == Forms.MouseButtons.Left)
      {
        PopupAsync(new Point(cursor.X, cursor.Y));
      }
    }

    private static void OnIsTrayIconVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((TrayableWindow)d)._notifyIcon.Visible = (bool)e.NewValue;
    }
  }

  /// <summary>
  /// A small window shown at the bottom right corner of the work area.
  /// </summary>
  public class TaskbarNotifyWindow : Window
  {
    public TaskbarNotifyWindow()
    {
      ShowInTaskbar = false;
      Topmost = true;
      WindowStyle = WindowStyle.ToolWindow;
      ResizeMode = ResizeMode.NoResize;
      SizeToContent = SizeToContent.WidthAndHeight;
      WindowStartupLocation = WindowStartupLocation.Manual;
    }

    protected override void OnContentRendered(EventArgs e)
    {
      base.OnContentRendered(e);
      var workArea = SystemParameters.WorkArea;
      Left = workArea.Right - ActualWidth;
      Top = workArea.Bottom - ActualHeight;
    }
  }

  public static class SystemMeasurement
  {
    /// <summary>
    /// The strip between the work area and the screen's edge where the taskbar sits.
    /// </summary>
    public static Rect TrayArea
    {
      get
      {
        var work = SystemParameters.WorkArea;
        var width = SystemParameters.PrimaryScreenWidth;
        var height = SystemParameters.PrimaryScreenHeight;
        if (work.Top > 0)
        {
          return new Rect(0, 0, width, work.Top);
        }

        if (work.Left > 0)
        {
          return new Rect(0, 0, work.Left, height);
        }

        if (work.Right < width)
        {
          return new Rect(work.Right, 0, width - work.Right, height);
        }

        return new Rect(0, work.Bottom, width, height - work.Bottom);
      }
    }
  }

  public static class WindowExtensions
  {
    /// <summary>
    /// Shows, restores and brings the window to the front.
    /// </summary>
    public static bool ForceActivate(this Window window)
    {
      if (!window.IsVisible)
      {
        window.Show();
      }

      if (window.WindowState == WindowState.Minimized)
      {
        window.WindowState = WindowState.Normal;
      }

      var topmost = window.Topmost;
      window.Topmost = true;
      window.Topmost = topmost;
      return window.Activate();
    }

    public static T FindVisualChild<T>(this DependencyObject obj) where T : DependencyObject
    {
      for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
      {
        var child = VisualTreeHelper.GetChild(obj, i);
        var found = child as T ?? child.FindVisualChild<T>();
        if (found != null)
        {
          return found;
        }
      }

      return null;
    }
  }
}
