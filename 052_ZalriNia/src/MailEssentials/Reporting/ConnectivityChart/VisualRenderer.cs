/*
 * Renders a WPF FrameworkElement into a bitmap and writes it with an encoder chosen by format name
 * or file extension. One lazily created instance is reached through Current, and callers pick a
 * format from a table of encoder factories that they may replace. The path-based Save creates the
 * file and passes its extension to the stream-based Save. That method wraps a detached element in
 * a temporary white Grid, renders a white backdrop and then the element at the requested DPI, and
 * encodes a single frame.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Media;

namespace MailEssentials.Reporting.ConnectivityChart
{
    public class VisualRenderer
    {
        #region Private Members

        // Create an instance on the first request on the singleton instance.
        private static Lazy<VisualRenderer> current =
            new Lazy<VisualRenderer>(() => new VisualRenderer());

        #endregion

        #region Constructor

        private VisualRenderer() { }

        #endregion

        #region Public API

        public const double DefaultDpi = 96;

        public static VisualRenderer Current { get { return current.Value; } }

        /// <summary>
        /// Keys match regardless of case, so "PNG" and "png" find the same entry; each value builds
        /// a new encoder, so every save gets one with no earlier frames.
        /// </summary>
        private IDictionary<string, Func<BitmapEncoder>> bitmapEncoders =
            new Dictionary<string, Func<BitmapEncoder>>(StringComparer.OrdinalIgnoreCase)
            {
                { "bmp", () => new BmpBitmapEncoder() },
                { "png", () => new PngBitmapEncoder() },
                { "gif", () => new GifBitmapEncoder() },
                { "jpg", () => new JpegBitmapEncoder() },
                { "jpeg", () => new JpegBitmapEncoder() },
                { "tif", () => new TiffBitmapEncoder() },
                { "tiff", () => new TiffBitmapEncoder() },
            };
        public IDictionary<string, Func<BitmapEncoder>> BitmapEncoders
        {
            get { return bitmapEncoders; }
            // Assigning replaces the whole table, and SupportedBitmapFormats then reports the new
            // keys.
            set { bitmapEncoders = value; }
        }

        public ICollection<string> SupportedBitmapFormats { get { return BitmapEncoders.Keys; } }

        public void Save(FrameworkElement element, string targetFilePath, double dpi = DefaultDpi)
        {
            // The extension keeps its dot, such as ".png"; the stream overload strips it before
            // the lookup.
            string bitmapExtension = Path.GetExtension(targetFilePath);
            using (Stream stream = File.Create(targetFilePath))
                Save(element, bitmapExtension, stream, dpi);
        }

        public void Save(FrameworkElement element, string bitmapFormat, Stream targetStream, double dpi = DefaultDpi)
        {
            // Wrap a detached element in a Grid
            FrameworkElement source = element;
            Grid container = null;
            // Only elements without a parent are wrapped; the Grid takes the element's Width and
            // Height and runs a layout pass so the content is measured and arranged before
            // rendering.
            if (element.Parent == null)
            {
                container = new Grid
                {
                    Width = element.Width,
                    Height = element.Height,
                    Background = new SolidColorBrush(Colors.White)
                };
                container.Children.Add(element);
                container.UpdateLayout();
                element = container;
            }
            try
            {
                // Stripping leading dots lets ".png" and "png" both match.
                bitmapFormat = bitmapFormat.TrimStart(new[] { '.' });
                Func<BitmapEncoder> encoderFactory;
                if (!BitmapEncoders.TryGetValue(bitmapFormat, out encoderFactory))
                    throw new InvalidOperationException("The specified extension, \""
                        + bitmapFormat + "\", is not recognized as a valid bitmap format.");
                BitmapEncoder encoder = encoderFactory();
               
                // With a dpi of 192 the ratio is 2, so a 300 by 200 element becomes a 600 by 400
                // pixel bitmap; the int casts drop any fractional pixels.
                double ratio = dpi / DefaultDpi;
                RenderTargetBitmap targetBitmap = new RenderTargetBitmap(
                    (int)(element.Width * ratio),
                    (int)(element.Height * ratio),
                    dpi, dpi,PixelFormats.Pbgra32);

                // Draw a white background rectangle first.
                Size shadowSize = new Size(
                    targetBitmap.Width,
                    targetBitmap.Height
                );

                DrawingVisual shadowVisual = new DrawingVisual();
                using (DrawingContext context = shadowVisual.RenderOpen())
                    context.DrawRectangle(Brushes.White, null, new Rect(shadowSize));

                // The backdrop is rendered first so transparent parts of the element come out
                // white rather than transparent.
                targetBitmap.Render(shadowVisual);
                targetBitmap.Render(element);
                
                encoder.Frames.Add(BitmapFrame.Create(targetBitmap));
                encoder.Save(targetStream);
            }
            finally
            {
                // This runs even if encoding throws, and detaches the element from the temporary
                // Grid so it has no parent and can be added elsewhere later.
                if (container != null)
                    container.Children.Remove(source);
            }
        }
        
        #endregion
    }
}
