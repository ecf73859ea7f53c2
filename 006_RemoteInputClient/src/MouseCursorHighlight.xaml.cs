/*
 * Drives a click-through overlay window that shows a tinted, scaled image centred on the mouse
 * pointer and fades it out after each Flash. When ShowMouseHighlight is off, the constructor stops
 * before loading the bitmap or creating the timer, and Flash returns at once. Flash sets
 * alphaFactor to 2 and starts the timer. Each tick recentres the window if the cursor moved;
 * otherwise it drains alphaFactor by the elapsed seconds and applies it as opacity capped at 1.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Interop;

namespace RemoteInput.Client
{
    public partial class MouseCursorHighlight
    {
        private readonly System.Windows.Threading.DispatcherTimer dispatcherTimer;
        private readonly System.Windows.Interop.WindowInteropHelper windowInteropHelper;
        /// <summary>
        /// Starts at int.MaxValue so that the first UpdatePosition sees a change and places the
        /// window.
        /// </summary>
        private System.Drawing.Point lastKnownPosition = new System.Drawing.Point(int.MaxValue, int.MaxValue);
        /// <summary>
        /// Seconds of stillness left before the highlight is gone, and 0 means faded out with the
        /// timer stopped.
        /// </summary>
        private float alphaFactor;
        private Bitmap bitmap;
        private DateTime lastUpdate;

        public MouseCursorHighlight()
        {
            InitializeComponent();
            
            windowInteropHelper = new WindowInteropHelper(this);
            // The native window may not exist yet, in which case this is zero; OnSourceInitialized
            // replaces it with the real handle.
            Handle = windowInteropHelper.Handle;

            if (!Config.Default.Ui.ShowMouseHighlight)
            {
                return;
            }

            LoadBitmap();

            Width = bitmap.Size.Width;
            Height = bitmap.Size.Height;

            UpdatePosition();
            UpdateHighlight();

            lastUpdate = DateTime.UtcNow;

            dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
            dispatcherTimer.Tick += DispatcherTimer_Tick;
            // Ticks are requested every millisecond, but the fade uses measured wall-clock time,
            // so its speed does not depend on how often ticks arrive.
            dispatcherTimer.Interval = TimeSpan.FromMilliseconds(1.0d);
        }

        public IntPtr Handle
        {
            get;
            private set;
        }

        public void Flash()
        {
            if (!Config.Default.Ui.ShowMouseHighlight)
            {
                return;
            }

            // Z-order is re-raised only when the highlight had fully faded; a Flash during a fade
            // just refreshes it.
            if (alphaFactor == 0)
            {
                BringToFront();
            }
            
            if (alphaFactor != 2.0f)
            {
                alphaFactor = 2;
                lastUpdate = DateTime.UtcNow;
                dispatcherTimer.Start();
                UpdateHighlight();
            }

            Show();
        }

        public bool UpdatePosition()
        {
            System.Drawing.Point mousePosition = System.Windows.Forms.Cursor.Position;

            if (lastKnownPosition != mousePosition)
            {
                lastKnownPosition = mousePosition;
                // Centres the window on the pointer: with the cursor at (500, 300) and a 64 by 64
                // window, Left is 468 and Top is 268.
                Left = mousePosition.X - (Width / 2.0d);
                Top = mousePosition.Y - (Height / 2.0d);

                return true;
            }

            return false;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            // Adding WS_EX_TRANSPARENT to the extended style lets mouse input pass through the
            // window.
            const int gwlExStyle = -20;
            const int wsExTransparent = 0x20;

            IntPtr hwnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            Handle = hwnd;

            int styles = NativeMethods.GetWindowLong(hwnd, gwlExStyle);
            _ = NativeMethods.SetWindowLong(hwnd, gwlExStyle, styles | wsExTransparent);
        }

        private void BringToFront()
        {
            try
            {
                if (Visibility == Visibility.Visible)
                {
                    // Hiding and showing again re-raises a visible window, and any exception from
                    // this is ignored.
                    Visibility = Visibility.Hidden;
                    Visibility = Visibility.Visible;
                }
            }
            catch
            {
            }
        }

        private void DispatcherTimer_Tick(object sender, EventArgs e)
        {
            var utcNow = DateTime.UtcNow;
            var deltaTime = (float) (utcNow - lastUpdate).TotalSeconds;

            // The clock advances on every tick, so time spent while the cursor moves is never
            // charged against the fade.
            lastUpdate = utcNow;

            if (!UpdatePosition())
            {
                if (alphaFactor == 0)
                {
                    return;
                }

                UpdateAlpha(deltaTime);
                UpdateHighlight();
            }
        }

        private void LoadBitmap()
        {
            // The asset path is resolved against the application's base directory. The configured
            // scale multiplies both sides, so 0.5 on a 128-pixel image gives 64.
            using (var baseBitmap = new Bitmap(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets\\Images\\CursorHighlight.png")))
            using (Bitmap scaled = baseBitmap.ResizeBitmap((int)(baseBitmap.Width * Config.Default.Ui.MouseHighlightScale), (int)(baseBitmap.Height * Config.Default.Ui.MouseHighlightScale)))
            {
                if (!RgbColor.TryParse(Config.Default.Ui.MouseHighlightColor, out RgbColor tint))
                    tint = new RgbColor(red: 255, green: 255, blue: 255, alpha: 255);
                
                bitmap = scaled.Multiply(tint.Red, tint.Green, tint.Blue);
            }

            image.Source = bitmap.ToImageSource();
        }

        private void UpdateAlpha(float deltaTime)
        {
            // With alphaFactor at 2 and a tick 0.016 s later, it becomes 1.984. Opacity stays 1
            // until the value drops below 1, so the highlight holds for about a second of
            // stillness and then fades over the next.
            alphaFactor -= deltaTime;

            if (alphaFactor < 0)
            {
                alphaFactor = 0;

                dispatcherTimer.Stop();
            }
        }

        private void UpdateHighlight()
        {
            image.Opacity = Math.Min(alphaFactor, 1.0f);
        }
    }
}
