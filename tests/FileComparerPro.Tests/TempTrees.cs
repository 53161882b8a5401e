/*
 * Test helpers: two folder trees A and B in a new temp folder, deleted on Dispose, compared through
 * FileCompareService as MainWindow calls it; and an IProgress that records each report at once,
 * since Progress<T> posts its reports late when there is no UI thread.
 */
using FileComparerPro.Models;
using FileComparerPro.Services;

namespace FileComparerPro.Tests;

public sealed class TempTrees : IDisposable
{
    public static readonly DateTime Noon = new(2024, 5, 1, 12, 0, 0);

    private readonly string _root = Directory.CreateTempSubdirectory().FullName;

    public TempTrees()
    {
        Directory.CreateDirectory(A);
        Directory.CreateDirectory(B);
    }

    public string A => Path.Combine(_root, "A");
    public string B => Path.Combine(_root, "B");
    public ListProgress<int> Percents { get; } = new();

    /// <summary>
    /// Writes text to root joined with relativePath, creating its folder, and sets its write time
    /// (Noon when none is given).
    /// </summary>
    public void Write(string root, string relativePath, string text, DateTime? time = null)
    {
        var path = Path.Combine(root, relativePath);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, text);
        File.SetLastWriteTime(path, time ?? Noon);
    }

    public async Task<List<FileCompareItem>> CompareAsync(bool useHash = false)
    {
        var items = new ListProgress<FileCompareItem>();
        await new FileCompareService().CompareAsync(A, B, useHash, new ListProgress<string>(), items, Percents);
        return items.Reports;
    }

    public void Dispose()
    {
        Directory.Delete(_root, true);
    }
}

public sealed class ListProgress<T> : IProgress<T>
{
    public List<T> Reports { get; } = new();

    public void Report(T value)
    {
        Reports.Add(value);
    }
}
