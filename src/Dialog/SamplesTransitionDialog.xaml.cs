/*
 * Shows the sample transition records held in Collections.OCSamplesTransition and lets the user
 * tick which to download, or ignore them all. Either button sets DownloadSamples and closes the
 * window, so the caller reads that flag after the dialog returns. The tick handlers spread a tick
 * or untick across a multi-row selection. They enable the download button only while at least one
 * record is ticked.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using soldaNix.Models;

namespace soldaNix.Dialog;

public partial class SamplesTransitionDialog : Window
{
    /// <summary>
    /// False until the download button is used; closing the window any other way leaves it false.
    /// </summary>
    public bool DownloadSamples { get; internal set; }

    public SamplesTransitionDialog()
    {
        InitializeComponent();
        SamplesTransitionTable.ItemsSource = Collections.OCSamplesTransition;
    }

    public void BtnIgnore_Click(object sender, RoutedEventArgs e)
    {
        DownloadSamples = false;
        Close();
    }

    public void BtnDownloadSamples_Click(object sender, RoutedEventArgs e)
    {
        DownloadSamples = true;
        Close();
    }

    /// <summary>
    /// Rescales each column so it keeps its share of the total width while filling the list width
    /// minus a vertical scroll bar. For example, columns of 100 and 300 in an 800-wide space become
    /// 200 and 600.
    /// </summary>
    private void ListViewSizeChangedAutoStretch(object sender, SizeChangedEventArgs e)
    {
        if (!(sender is ListView listView))
        {
            return;
        }
        if (!(listView.View is GridView gridView))
        {
            return;
        }
        double availableWidth = listView.ActualWidth - SystemParameters.VerticalScrollBarWidth;
        if (gridView.Columns.Count == 0)
        {
            return;
        }
        double totalWidth = 0.0;
        foreach (GridViewColumn column in gridView.Columns)
        {
            totalWidth += column.Width;
        }
        foreach (GridViewColumn column in gridView.Columns)
        {
            double percentage = column.Width / totalWidth * 100.0;
            column.Width = availableWidth / 100.0 * percentage;
        }
    }

    private void SamplesTransitionTable_CheckBoxChecked(object sender, RoutedEventArgs e)
    {
        // With several rows selected, ticking one row's box ticks every selected row.
        if (SamplesTransitionTable.SelectedItems.Count > 1)
        {
            foreach (object selectedItem in SamplesTransitionTable.SelectedItems)
            {
                if (selectedItem is SampleRecordsTransition sample && !sample.IsSelected)
                {
                    sample.IsSelected = true;
                }
            }
        }
        // Counts ticked rows across all items, not just the selection, to decide whether download
        // is allowed.
        int tickedCount = 0;
        foreach (object item in SamplesTransitionTable.Items)
        {
            if (item is SampleRecordsTransition sample && sample.IsSelected)
            {
                tickedCount++;
            }
        }
        if (tickedCount == 0)
        {
            BtnDownloadSamples.IsEnabled = false;
        }
        else
        {
            BtnDownloadSamples.IsEnabled = true;
        }
    }

    private void SamplesTransitionTable_CheckBoxUnchecked(object sender, RoutedEventArgs e)
    {
        // Unticking within a multi-row selection unticks every selected row. The button is then
        // re-evaluated the same way as on ticking.
        if (SamplesTransitionTable.SelectedItems.Count > 1)
        {
            foreach (object selectedItem in SamplesTransitionTable.SelectedItems)
            {
                if (selectedItem is SampleRecordsTransition sample && sample.IsSelected)
                {
                    sample.IsSelected = false;
                }
            }
        }
        int tickedCount = 0;
        foreach (object item in SamplesTransitionTable.Items)
        {
            if (item is SampleRecordsTransition sample && sample.IsSelected)
            {
                tickedCount++;
            }
        }
        if (tickedCount == 0)
        {
            BtnDownloadSamples.IsEnabled = false;
        }
        else
        {
            BtnDownloadSamples.IsEnabled = true;
        }
    }
}
