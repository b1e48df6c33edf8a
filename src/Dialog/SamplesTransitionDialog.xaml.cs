using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using soldaNix.Models;

namespace soldaNix.Dialog;

public partial class SamplesTransitionDialog : Window
{
    /// <summary>
    /// Read by the caller after the window closes. It is true only when Download Samples was
    /// clicked.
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
    /// Scales each column to keep its share of the total width, filling the list minus one
    /// scrollbar width. E.g. columns of 40 and 160 in 500 px become 100 and 400.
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
        double num = listView.ActualWidth - SystemParameters.VerticalScrollBarWidth;
        if (gridView.Columns.Count == 0)
        {
            return;
        }
        double num2 = 0.0;
        foreach (GridViewColumn column in gridView.Columns)
        {
            num2 += column.Width;
        }
        foreach (GridViewColumn column2 in gridView.Columns)
        {
            double num3 = column2.Width / num2 * 100.0;
            double width = num / 100.0 * num3;
            column2.Width = width;
        }
    }

    private void SamplesTransitionTable_CheckBoxChecked(object sender, RoutedEventArgs e)
    {
        // With several rows highlighted, ticking one row ticks all of them.
        if (SamplesTransitionTable.SelectedItems.Count > 1)
        {
            foreach (object selectedItem in SamplesTransitionTable.SelectedItems)
            {
                if (selectedItem is SampleRecordsTransition sampleRecordsTransition && !sampleRecordsTransition.IsSelected)
                {
                    sampleRecordsTransition.IsSelected = true;
                }
            }
        }
        // Download stays enabled only while at least one row is ticked.
        int num = 0;
        foreach (object item in (IEnumerable)SamplesTransitionTable.Items)
        {
            if (item is SampleRecordsTransition sampleRecordsTransition2 && sampleRecordsTransition2.IsSelected)
            {
                num++;
            }
        }
        if (num == 0)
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
        // Mirrors the checked handler: unticking one highlighted row unticks all highlighted rows.
        if (SamplesTransitionTable.SelectedItems.Count > 1)
        {
            foreach (object selectedItem in SamplesTransitionTable.SelectedItems)
            {
                if (selectedItem is SampleRecordsTransition sampleRecordsTransition && sampleRecordsTransition.IsSelected)
                {
                    sampleRecordsTransition.IsSelected = false;
                }
            }
        }
        int num = 0;
        foreach (object item in (IEnumerable)SamplesTransitionTable.Items)
        {
            if (item is SampleRecordsTransition sampleRecordsTransition2 && sampleRecordsTransition2.IsSelected)
            {
                num++;
            }
        }
        if (num == 0)
        {
            BtnDownloadSamples.IsEnabled = false;
        }
        else
        {
            BtnDownloadSamples.IsEnabled = true;
        }
    }
}
