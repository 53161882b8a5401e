/*
 * Copies rows of the last scan between the two folders on a thread-pool thread: the selected rows
 * that exist only in A go to B, those only in B go to A, and of each different file the newer side
 * is copied over the older one. MainWindow passes every row; the service picks the ones to act on
 * before the work starts. A row that fails is logged and skipped while the others go on, so nothing
 * throws to the window. A CopyProgressInfo is reported after each row.
 */
using System.Diagnostics;
using System.IO;
using FileComparerPro.Models;

namespace FileComparerPro.Services;

public sealed class FileCopyService
{
    public Task<int> CopyMissingAToBAsync(
        IEnumerable<FileCompareItem> items,
        string folderB,
        IProgress<string>? log = null,
        IProgress<CopyProgressInfo>? progress = null)
    {
        return CopyMissingAsync(items, CompareState.SoloInA, item => item.PathA, folderB, log, progress);
    }

    public Task<int> CopyMissingBToAAsync(
        IEnumerable<FileCompareItem> items,
        string folderA,
        IProgress<string>? log = null,
        IProgress<CopyProgressInfo>? progress = null)
    {
        return CopyMissingAsync(items, CompareState.SoloInB, item => item.PathB, folderA, log, progress);
    }

    /// <summary>
    /// Copies the newer side of each different file over the older one, going by the write times
    /// that the scan recorded. Folder rows are left out, and with onlySelected so are the rows that
    /// are not selected. Equal times copy nothing. Returns how many files were updated.
    /// </summary>
    public Task<int> UpdateDifferentAsync(
        IEnumerable<FileCompareItem> items,
        bool onlySelected,
        IProgress<string>? log = null,
        IProgress<CopyProgressInfo>? progress = null)
    {
        var rows = items
            .Where(x => x.State == CompareState.Diverso && !x.IsDirectory && (!onlySelected || x.Selected))
            .ToList();

        return RunAsync(rows, item =>
        {
            if (item.ModifiedA == item.ModifiedB)
            {
                log?.Report("Stessa data di modifica, nessuna copia: " + item.RelativePath);
                return false;
            }

            var newerIsA = item.ModifiedA > item.ModifiedB;
            File.Copy(newerIsA ? item.PathA : item.PathB, newerIsA ? item.PathB : item.PathA, true);
            log?.Report((newerIsA ? "Aggiornato A → B: " : "Aggiornato B → A: ") + item.RelativePath);
            return true;
        }, log, progress);
    }

    /// <summary>
    /// Serves both copy directions: each selected row in the given state goes to targetRoot joined
    /// with its relative path. A folder row creates the folder; a file row copies the file, creating
    /// its parent folder. A target that already exists, as a file or a folder, is left as it is and
    /// not counted.
    /// </summary>
    private static Task<int> CopyMissingAsync(
        IEnumerable<FileCompareItem> items,
        CompareState state,
        Func<FileCompareItem, string> sourcePath,
        string targetRoot,
        IProgress<string>? log,
        IProgress<CopyProgressInfo>? progress)
    {
        var rows = items.Where(x => x.Selected && x.State == state).ToList();

        return RunAsync(rows, item =>
        {
            var target = Path.Combine(targetRoot, item.RelativePath);

            if (File.Exists(target) || Directory.Exists(target))
            {
                log?.Report("Già presente, non sovrascritto: " + target);
                return false;
            }

            if (item.IsDirectory)
                Directory.CreateDirectory(target);
            else
            {
                Directory.CreateDirectory(Path.GetDirectoryName(target)!);
                File.Copy(sourcePath(item), target);
            }

            log?.Report("Copiato: " + item.RelativePath);
            return true;
        }, log, progress);
    }

    /// <summary>
    /// Runs copyRow on each row on a pool thread and counts the rows for which it returns true. An
    /// exception is logged and skips only its own row.
    /// </summary>
    private static Task<int> RunAsync(
        List<FileCompareItem> rows,
        Func<FileCompareItem, bool> copyRow,
        IProgress<string>? log,
        IProgress<CopyProgressInfo>? progress)
    {
        return Task.Run(() =>
        {
            var copied = 0;
            var watch = Stopwatch.StartNew();

            for (var done = 1; done <= rows.Count; done++)
            {
                var item = rows[done - 1];

                try
                {
                    if (copyRow(item))
                        copied++;
                }
                catch (Exception ex)
                {
                    log?.Report("Copia non riuscita: " + item.RelativePath + " - " + ex.Message);
                }

                progress?.Report(new CopyProgressInfo
                {
                    Current = done,
                    Total = rows.Count,
                    Percent = (int)(done * 100.0 / rows.Count),
                    Remaining = watch.Elapsed / done * (rows.Count - done)
                });
            }

            return copied;
        });
    }
}
