// Stand-in for the workstation's QC value table (NovelQCGeneralControl): a heading over rows
// and columns laid out by an XML template.
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;

namespace NovelQCGeneralControl
{
    /// <summary>
    /// The template is &lt;Table&gt; with &lt;Column Key Name/&gt; and &lt;Row Key Name/&gt;
    /// elements; the first column holds a row's value.
    /// </summary>
    public class NovelQCValueTablePanel : UserControl
    {
        private readonly StackPanel m_table = new StackPanel();
        private readonly TextBlock m_heading = new TextBlock { FontWeight = FontWeights.Bold, Margin = new Thickness(4) };
        private readonly Dictionary<string, Grid> m_rows = new Dictionary<string, Grid>();
        private List<string> m_columnKeys = new List<string>();

        public NovelQCValueTablePanel()
        {
            m_table.Children.Add(m_heading);
            Content = new ScrollViewer { Content = m_table, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        }

        public string QCValueTableDisplayName
        {
            get => m_heading.Text;
            set => m_heading.Text = value;
        }

        public void LoadTableDataTemplateFile(string strFilePath)
        {
            XElement table = XElement.Load(strFilePath);
            m_columnKeys = table.Elements("Column").Select(column => (string)column.Attribute("Key")).ToList();
            m_table.Children.Add(NewRow("", table.Elements("Column").Select(column => (string)column.Attribute("Name"))));
            foreach (XElement row in table.Elements("Row"))
            {
                Grid grid = NewRow((string)row.Attribute("Name"), m_columnKeys.Select(key => ""));
                m_rows[(string)row.Attribute("Key")] = grid;
                m_table.Children.Add(grid);
            }
        }

        public void HideValueData(string strRowKey, bool bHide)
        {
            if (m_rows.TryGetValue(strRowKey, out Grid row))
            {
                row.Visibility = bHide ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public void SetValueData(string strRowKey, string strValue)
        {
            SetTableParam(strRowKey, m_columnKeys.FirstOrDefault(), strValue);
        }

        public void SetTableParam(string strRowKey, string strColumnKey, string strValue)
        {
            int nColumn = m_columnKeys.IndexOf(strColumnKey);
            if (m_rows.TryGetValue(strRowKey, out Grid row) && nColumn >= 0)
            {
                ((TextBlock)row.Children[nColumn + 1]).Text = strValue;
            }
        }

        // A row: its name, then one cell a column, in equal widths.
        private static Grid NewRow(string strName, IEnumerable<string> cells)
        {
            Grid grid = new Grid();
            foreach (string strText in new[] { strName }.Concat(cells))
            {
                TextBlock cell = new TextBlock { Text = strText, Margin = new Thickness(4, 2, 4, 2) };
                grid.ColumnDefinitions.Add(new ColumnDefinition());
                Grid.SetColumn(cell, grid.Children.Count);
                grid.Children.Add(cell);
            }
            return grid;
        }
    }
}
