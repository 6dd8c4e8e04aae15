/*
 * Copies every cell of a WPF DataGrid, header included, through the clipboard's CSV format, blanks
 * out text equal to the Border type name, and can drop the first column. Copy then puts the text
 * back on the clipboard, while ExportToCsv saves it to a file the user picks. Both drive the
 * grid's own Copy command, so both change the clipboard as a side effect.
 */
using System;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;

namespace SolbeTo.Internal
{
    public static class DataGridCopyExportHelper
    {
        public static void Copy(DataGrid grid, bool removeSelectedColumn = true)
        {
            if (grid.Items.Count <= 0)
                return;

            grid.SelectAllCells();
            grid.ClipboardCopyMode = DataGridClipboardCopyMode.IncludeHeader;
            ApplicationCommands.Copy.Execute(null, grid);
            grid.UnselectAllCells();

            var strCopy = (string)Clipboard.GetData(DataFormats.CommaSeparatedValue);
            strCopy = strCopy.Replace("System.Windows.Controls.Border", " ");

            if (removeSelectedColumn)
                strCopy = RemoveSelectedColumnFromData(strCopy);

            Clipboard.SetText(strCopy);
        }


        /// <summary>
        /// Expects the first column's header to be empty, so the header row starts with a comma
        /// that Substring(1) drops. Data rows lose everything up to their first comma, so
        /// "True,Foo,1" becomes "Foo,1", and a row with no comma is kept whole because IndexOf
        /// gives -1. Splitting on CR and LF with empty entries removed also drops blank lines.
        /// </summary>
        private static string RemoveSelectedColumnFromData(string data)
        {
            var rows = data.Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            rows[0] = rows[0].TrimStart(new char[]{}).Substring(1);
            for (var i = 1; i < rows.Length; i++)
                rows[i] = rows[i].Substring(rows[i].IndexOf(',') + 1);

            return string.Join(Environment.NewLine, rows);
        }


        public static void ExportToCsv(DataGrid grid, bool removeSelectedColumn = true)
        {
            if (grid.Items.Count <= 0)
                return;

            grid.SelectAllCells();
            grid.ClipboardCopyMode = DataGridClipboardCopyMode.IncludeHeader;
            ApplicationCommands.Copy.Execute(null, grid);
            grid.UnselectAllCells();

            var rc = (string)Clipboard.GetData(DataFormats.CommaSeparatedValue);
            // Reads and then clears the clipboard, so an export leaves no grid text there, unlike
            // Copy.
            Clipboard.Clear();
            rc = rc.Replace("System.Windows.Controls.Border", " ");

            if (removeSelectedColumn)
                rc = RemoveSelectedColumnFromData(rc);

            var dlg = new SaveFileDialog { Filter = "CSV file (*.csv)|*.csv" };

            if (dlg.ShowDialog() == true)
            {
                if (System.IO.File.Exists(dlg.FileName))
                    try
                    {
                        System.IO.File.Delete(dlg.FileName);
                    }
                    catch
                    {
                    }

                using (var newFile = new System.IO.StreamWriter(dlg.FileName))
                {
                    newFile.WriteLine(rc);
                    newFile.Close();
                }
            }
        }
    }
}
