using Microsoft.Win32;
using Seldelio.DctEthernetComms.Interfaces;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace AC30Scope
{
    /// <summary>
    /// Prints a chart, saves it as a PNG picture or copies it to the clipboard, and saves chart
    /// data as a CSV file that Excel opens.
    /// </summary>
    public class PrintAndExportService : IWpfPrintAndExportService
    {
        /// <summary>
        /// Prints the visual on the printer chosen in the print dialog; nothing is printed when the
        /// dialog is cancelled.
        /// </summary>
        public void Print(object frameWorkElement)
        {
            PrintDialog printDialog = new PrintDialog();
            if (printDialog.ShowDialog() == true)
            {
                printDialog.PrintVisual((Visual)frameWorkElement, "AC30 Scope");
            }
        }

        /// <summary>
        /// Draws the element at its on-screen size, then copies the picture to the clipboard or
        /// saves it as a PNG file chosen in a save dialog.
        /// </summary>
        public void ExportElementToBitmap(object frameworkElement, bool toclipboard)
        {
            FrameworkElement element = (FrameworkElement)frameworkElement;
            // Drawn through a brush, so the element's offset in its parent does not shift the
            // picture.
            DrawingVisual drawingVisual = new DrawingVisual();
            using (DrawingContext context = drawingVisual.RenderOpen())
            {
                context.DrawRectangle(new VisualBrush(element), null, new Rect(0, 0, element.ActualWidth, element.ActualHeight));
            }
            RenderTargetBitmap bitmap = new RenderTargetBitmap((int)element.ActualWidth, (int)element.ActualHeight, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(drawingVisual);

            if (toclipboard)
            {
                Clipboard.SetImage(bitmap);
                return;
            }

            SaveFileDialog saveFileDialog = new SaveFileDialog() { Filter = "PNG image (*.png)|*.png", DefaultExt = ".png" };
            if (saveFileDialog.ShowDialog() == true)
            {
                PngBitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bitmap));
                using (FileStream stream = File.Create(saveFileDialog.FileName))
                {
                    encoder.Save(stream);
                }
            }
        }

        /// <summary>
        /// Saves the series as a CSV file chosen in a save dialog: a time (seconds) and a value
        /// column per series, headed by the series name. A shorter series leaves its cells empty
        /// below its last point, as does a point without a value. Numbers use '.' as the decimal
        /// point, e.g. "Time D1:Speed (rpm)","D1:Speed (rpm)" over 0.001,1500.5.
        /// </summary>
        public void ExportToExcel(Dictionary<string, List<IChartDataObject>> chartData)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog() { Filter = "CSV file (*.csv)|*.csv", DefaultExt = ".csv" };
            if (saveFileDialog.ShowDialog() != true)
            {
                return;
            }

            // UTF-8 with a byte order mark, so Excel reads names outside ASCII correctly.
            using (StreamWriter writer = new StreamWriter(saveFileDialog.FileName, false, Encoding.UTF8))
            {
                writer.WriteLine(string.Join(",", chartData.Keys.Select(name => "\"Time " + name.Replace("\"", "\"\"") + "\",\"" + name.Replace("\"", "\"\"") + "\"")));

                int rows = chartData.Values.Select(series => series.Count).DefaultIfEmpty(0).Max();
                for (int row = 0; row < rows; row++)
                {
                    writer.WriteLine(string.Join(",", chartData.Values.Select(series => row < series.Count
                        ? series[row].TimeStamp.TotalSeconds.ToString(CultureInfo.InvariantCulture) + "," + (series[row].Value.HasValue ? series[row].Value.Value.ToString(CultureInfo.InvariantCulture) : string.Empty)
                        : ",")));
                }
            }
        }
    }
}
