/*
 * Printing and export service: prints an element, exports it as a bitmap with an option to send it
 * to the clipboard, and exports named chart-data series to Excel.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Seldelio.DctEthernetComms.Interfaces
{
    public interface IWpfPrintAndExportService
    {                
        void Print(object frameWorkElement);                           
        void ExportElementToBitmap(object frameworkElement, bool toclipboard);        
        void ExportToExcel(Dictionary<string, List<IChartDataObject>> chartData);
    }
}
