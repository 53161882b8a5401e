/*
 * Main window that takes two folder paths, runs FileCompareService on them and lists every
 * resulting FileCompareItem in a grid. During the scan, results arrive through Progress callbacks
 * and are kept in _items. That one list is read by the filter view, the select buttons, the copy
 * and update actions and the CSV export. Copy and update act on the rows of the last scan, so a
 * scan must run first. Long operations set a wait cursor and disable the scan, copy and update
 * buttons through SetBusy, and write to the log box through Log.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using System.Windows.Data;
using FileComparerPro.Models;
using FileComparerPro.Services;
using Forms = System.Windows.Forms;

namespace FileComparerPro;

public partial class MainWindow : Window
{
    private readonly FileCompareService _compareService = new();
    private readonly FileCopyService _copyService = new();
    /// <summary>
    /// Holds every row of the last scan. It is cleared at the start of each scan but never
    /// replaced, so the grid binding and the view built on it stay valid.
    /// </summary>
    private readonly ObservableCollection<FileCompareItem> _items = new();
    private ICollectionView? _itemsView;

    public MainWindow()
    {
        InitializeComponent();
        FilesGrid.ItemsSource = _items;
        // This default view is the one the grid shows for the collection, so its Filter hides rows
        // on screen while _items still holds all of them.
        _itemsView = CollectionViewSource.GetDefaultView(_items);
        _itemsView.Filter = FilterItem;

        ScanProgress.Value = 0;
        CopyProgress.Value = 0;
    }

    private void BrowseA_Click(object sender, RoutedEventArgs e)
    {
        var p = PickFolder();
        if (!string.IsNullOrWhiteSpace(p))
            FolderAText.Text = p;
    }

    private void BrowseB_Click(object sender, RoutedEventArgs e)
    {
        var p = PickFolder();
        if (!string.IsNullOrWhiteSpace(p))
            FolderBText.Text = p;
    }

    private static string? PickFolder()
    {
        using var dlg = new Forms.FolderBrowserDialog
        {
            Description = "Seleziona cartella o disco",
            UseDescriptionForTitle = true,
            ShowNewFolderButton = true
        };

        // Returns null on cancel, and the browse handlers then leave the text box unchanged.
        return dlg.ShowDialog() == Forms.DialogResult.OK ? dlg.SelectedPath : null;
    }
    private void About_Click(object sender, RoutedEventArgs e)
    {
        var about = new AboutWindow();
        about.Owner = this;
        about.ShowDialog();
    }

    private void OpenWebsite_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        OpenWebsite();
    }

    /// <summary>
    /// Public and static so AboutWindow can call it too. A failure to launch the browser is shown
    /// in a message box instead of being thrown.
    /// </summary>
    public static void OpenWebsite()
    {
        try
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = "https://www.vendor-site.example",
                UseShellExecute = true
            });
        }
        catch (Exception ex)
        {
            MessageBox.Show("Impossibile aprire il sito: " + ex.Message);
        }
    }

    private async void Scan_Click(object sender, RoutedEventArgs e)
    {
        var folderA = FolderAText.Text.Trim();
        var folderB = FolderBText.Text.Trim();

        // Both paths are checked before anything is cleared, so an invalid path keeps the previous
        // results on screen.
        if (!Directory.Exists(folderA))
        {
            MessageBox.Show("Cartella A non valida.");
            return;
        }

        if (!Directory.Exists(folderB))
        {
            MessageBox.Show("Cartella B non valida.");
            return;
        }

        SetBusy(true);
        _items.Clear();
        LogText.Clear();
        ScanProgress.Value = 0;
        CopyProgress.Value = 0;
        CopyEtaText.Text = "Copia: pronta.";
        Log("Scansione avviata...");

        try
        {
            // These Progress instances are created on the UI thread, so their callbacks run there
            // even though CompareAsync reports from a pool thread. That is what lets items be
            // added to the ObservableCollection as they arrive.
            var logProgress = new Progress<string>(Log);
            var itemProgress = new Progress<FileCompareItem>(item =>
            {
                _items.Add(item);
                StatusText.Text = $"Analizzati: {_items.Count}";
            });
            var percentProgress = new Progress<int>(p => ScanProgress.Value = p);

            await _compareService.CompareAsync(folderA, folderB, HashCheck.IsChecked == true, logProgress, itemProgress, percentProgress);

            // The SoloInA and SoloInB counts include both files and folders, while the two missing
            // counts split the same rows by IsDirectory.
            var soloA = _items.Count(x => x.State == CompareState.SoloInA);
            var soloB = _items.Count(x => x.State == CompareState.SoloInB);
            var diff = _items.Count(x => x.State == CompareState.Diverso);
            var uguali = _items.Count(x => x.State == CompareState.Uguale);
            var dirMissing = _items.Count(x => x.IsDirectory && (x.State == CompareState.SoloInA || x.State == CompareState.SoloInB));
            var fileMissing = _items.Count(x => !x.IsDirectory && (x.State == CompareState.SoloInA || x.State == CompareState.SoloInB));

            _itemsView?.Refresh();
            // This summary replaces the busy text. SetBusy(false) in finally keeps the current
            // status text, so the summary stays visible.
            StatusText.Text = $"Totale: {_items.Count} | Uguali: {uguali} | Diversi: {diff} | File mancanti: {fileMissing} | Cartelle mancanti: {dirMissing} | Solo A: {soloA} | Solo B: {soloB}";
            Log("Scansione completata.");
        }
        catch (Exception ex)
        {
            Log("ERRORE: " + ex.Message);
            MessageBox.Show(ex.Message);
        }
        finally
        {
            SetBusy(false);
        }
    }

    /// <summary>
    /// The whole _items list goes to the copy service, together with the folder B path as the text
    /// box reads now. Which rows get copied is decided inside the service.
    /// </summary>
    private async void CopyAToB_Click(object sender, RoutedEventArgs e)
    {
        if (!Confirm("Copiare tutti gli elementi selezionati presenti solo in A verso B?"))
            return;

        SetBusy(true);

        try
        {
            var log = new Progress<string>(Log);
            var progress = CreateCopyProgress("Copia A → B avviata...");
            var copied = await _copyService.CopyMissingAToBAsync(_items, FolderBText.Text.Trim(), log, progress);
            // Set to 100 on completion, whatever percent was last reported.
            CopyProgress.Value = 100;
            CopyEtaText.Text = $"Copia A → B completata. Elementi copiati: {copied}";
            Log($"Operazione completata. Elementi copiati: {copied}");
            MessageBox.Show($"Elementi copiati: {copied}");
        }
        finally { SetBusy(false); }
    }

    private async void CopyBToA_Click(object sender, RoutedEventArgs e)
    {
        if (!Confirm("Copiare tutti gli elementi selezionati presenti solo in B verso A?"))
            return;

        SetBusy(true);

        try
        {
            var log = new Progress<string>(Log);
            var progress = CreateCopyProgress("Copia B → A avviata...");
            var copied = await _copyService.CopyMissingBToAAsync(_items, FolderAText.Text.Trim(), log, progress);
            CopyProgress.Value = 100;
            CopyEtaText.Text = $"Copia B → A completata. Elementi copiati: {copied}";
            Log($"Operazione completata. Elementi copiati: {copied}");
            MessageBox.Show($"Elementi copiati: {copied}");
        }
        finally { SetBusy(false); }
    }

    private async void UpdateDifferent_Click(object sender, RoutedEventArgs e)
    {
        if (!Confirm("Aggiornare i file diversi copiando sempre quello più recente sull'altro?"))
            return;

        SetBusy(true);

        try
        {
            var log = new Progress<string>(Log);
            var progress = CreateCopyProgress("Aggiornamento file diversi avviato...");
            // The returned count is what the message reports as updated files.
            var copied = await _copyService.UpdateDifferentAsync(_items, true, log, progress);
            CopyProgress.Value = 100;
            CopyEtaText.Text = $"Aggiornamento completato. File aggiornati: {copied}";
            Log($"Aggiornamento completato. File aggiornati: {copied}");
            MessageBox.Show($"File aggiornati: {copied}");
        }
        finally { SetBusy(false); }
    }


    /// <summary>
    /// Resets the bar and label, then returns a handler that shows each report. Remaining uses a
    /// TimeSpan custom format with escaped colons, so 65 seconds shows as 00:01:05.
    /// </summary>
    private Progress<CopyProgressInfo> CreateCopyProgress(string startText)
    {
        CopyProgress.Value = 0;
        CopyEtaText.Text = startText;

        return new Progress<CopyProgressInfo>(p =>
        {
            CopyProgress.Value = p.Percent;
            CopyEtaText.Text = $"Copia: {p.Current}/{p.Total} - {p.Percent}% - " +
                               $"rimanente circa {p.Remaining:hh\\:mm\\:ss}";
        });
    }

    /// <summary>
    /// Only rows that pass the current filter are changed; hidden rows keep their Selected value.
    /// The grid refresh redraws the rows so the check boxes show the new values.
    /// </summary>
    private void SelectAll_Click(object sender, RoutedEventArgs e)
    {
        foreach (var item in GetVisibleItems())
            item.Selected = true;

        FilesGrid.Items.Refresh();
    }

    private void DeselectAll_Click(object sender, RoutedEventArgs e)
    {
        foreach (var item in GetVisibleItems())
            item.Selected = false;

        FilesGrid.Items.Refresh();
    }

    private IEnumerable<FileCompareItem> GetVisibleItems()
    {
        // The view yields only the rows that pass the filter. _items is used only while the view
        // is null.
        return _itemsView?.Cast<FileCompareItem>() ?? _items;
    }

    private void FilterCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        _itemsView?.Refresh();
    }

    /// <summary>
    /// Filter predicate, run for each item on every Refresh. The Tag of the selected combo item
    /// picks the rule, and no selection or an unknown tag shows everything. For example,
    /// 'MissingFiles' keeps a file row in state SoloInB but hides a folder row in the same state.
    /// </summary>
    private bool FilterItem(object obj)
    {
        if (obj is not FileCompareItem item)
            return false;

        var filter = (FilterCombo?.SelectedItem as ComboBoxItem)?.Tag?.ToString() ?? "All";

        return filter switch
        {
            "Different" => !item.IsDirectory && item.State == CompareState.Diverso,
            "MissingDirectories" => item.IsDirectory && (item.State == CompareState.SoloInA || item.State == CompareState.SoloInB),
            "MissingFiles" => !item.IsDirectory && (item.State == CompareState.SoloInA || item.State == CompareState.SoloInB),
            _ => true
        };
    }

    /// <summary>
    /// Writes every row of _items, not only the filtered ones, as semicolon-separated lines under a
    /// fixed header. A folder row has sizes 0, and a missing side gives an empty date and an empty
    /// path.
    /// </summary>
    private void ExportCsv_Click(object sender, RoutedEventArgs e)
    {
        var dlg = new Microsoft.Win32.SaveFileDialog
        {
            Filter = "CSV (*.csv)|*.csv",
            FileName = "report_comparazione.csv"
        };

        if (dlg.ShowDialog() != true)
            return;

        var sb = new StringBuilder();
        sb.AppendLine("Tipo;Stato;FileCartella;SizeA;SizeB;ModificaA;ModificaB;PathA;PathB");

        foreach (var item in _items)
        {
            sb.AppendLine($"{item.TypeText};{item.StateText};{Escape(item.RelativePath)};{item.SizeA};{item.SizeB};{item.ModifiedA};{item.ModifiedB};{Escape(item.PathA)};{Escape(item.PathB)}");
        }

        // Encoding.UTF8 also writes a byte order mark at the start of the file. A file that can't
        // be written, such as one open elsewhere or read-only, is reported instead of thrown.
        try
        {
            File.WriteAllText(dlg.FileName, sb.ToString(), Encoding.UTF8);
            MessageBox.Show("Report esportato.");
        }
        catch (Exception ex)
        {
            MessageBox.Show("Esportazione non riuscita: " + ex.Message);
        }
    }

    /// <summary>
    /// Semicolons are the field separator, so inside text fields they become commas: 'a;b.txt' is
    /// written as 'a,b.txt'.
    /// </summary>
    private static string Escape(string value)
    {
        return value.Replace(";", ",");
    }

    private void Log(string message)
    {
        // Invoke lets Log be called from any thread. The append runs on the UI thread, and a
        // caller on another thread waits until it finishes. Each line gets an HH:mm:ss stamp, and
        // the box scrolls to the end.
        Dispatcher.Invoke(() =>
        {
            LogText.AppendText($"[{DateTime.Now:HH:mm:ss}] {message}{Environment.NewLine}");
            LogText.ScrollToEnd();
        });
    }

    private void SetBusy(bool busy)
    {
        // A null cursor restores the default. The scan, copy and update buttons stay disabled
        // while busy, so none of them starts on a list that is still in use. On false the status
        // text is left as it is, so a summary the caller set stays.
        Cursor = busy ? System.Windows.Input.Cursors.Wait : null;
        ScanButton.IsEnabled = CopyAToBButton.IsEnabled = CopyBToAButton.IsEnabled = UpdateDifferentButton.IsEnabled = !busy;
        StatusText.Text = busy ? "Operazione in corso..." : StatusText.Text;
    }

    private static bool Confirm(string message)
    {
        return MessageBox.Show(message, "Conferma", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
    }
}
