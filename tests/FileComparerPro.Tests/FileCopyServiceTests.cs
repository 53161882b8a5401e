/*
 * Tests of the copy and update jobs: FileCopyService on trees made in a temp folder, acting on the
 * rows of a real FileCompareService scan as MainWindow does.
 */
using FileComparerPro.Models;
using FileComparerPro.Services;

namespace FileComparerPro.Tests;

/// <summary>
/// Each test scans a pair of temp trees with TempTrees and selects rows as the grid's check boxes
/// would. It then hands the full row list to one FileCopyService action and checks the returned
/// count and the files on disk. The last two tests cover rows the service must leave alone:
/// unselected rows, targets that already exist, equal write times and a row whose copy throws.
/// </summary>
public sealed class FileCopyServiceTests
{
    [Fact]
    public async Task CopyMissingAToBAsync_CopiesSelectedRowsOnlyInA()
    {
        using var trees = new TempTrees();
        trees.Write(trees.A, Path.Combine("sub", "x.txt"), "x");
        trees.Write(trees.B, "onlyB.txt", "b");
        var items = await trees.CompareAsync();
        items.ForEach(x => x.Selected = true);

        var copied = await new FileCopyService().CopyMissingAToBAsync(items, trees.B);

        // The count is two because the scan lists the folder sub before sub/x.txt, so the folder
        // row creates the folder and is counted, and the file row then copies into it. If the file
        // came first, its parent would already exist and the folder row would be skipped.
        Assert.Equal(2, copied);
        Assert.Equal("x", File.ReadAllText(Path.Combine(trees.B, "sub", "x.txt")));
        // Selecting every row still moves only the SoloInA rows, so onlyB.txt stays where it was.
        Assert.False(File.Exists(Path.Combine(trees.A, "onlyB.txt")));
    }

    [Fact]
    public async Task CopyMissingBToAAsync_CopiesSelectedRowsOnlyInB()
    {
        using var trees = new TempTrees();
        trees.Write(trees.A, "onlyA.txt", "a");
        trees.Write(trees.B, "onlyB.txt", "b");
        var items = await trees.CompareAsync();
        items.ForEach(x => x.Selected = true);

        var copied = await new FileCopyService().CopyMissingBToAAsync(items, trees.A);

        Assert.Equal(1, copied);
        Assert.Equal("b", File.ReadAllText(Path.Combine(trees.A, "onlyB.txt")));
        Assert.False(File.Exists(Path.Combine(trees.B, "onlyA.txt")));
    }

    [Fact]
    public async Task UpdateDifferentAsync_CopiesNewerOverOlderBothWays()
    {
        using var trees = new TempTrees();
        // A's file is an hour newer here, and B's file is newer in b.txt, so one call copies in
        // each direction.
        trees.Write(trees.A, "a.txt", "new A", TempTrees.Noon.AddHours(1));
        trees.Write(trees.B, "a.txt", "old");
        trees.Write(trees.A, "b.txt", "old");
        trees.Write(trees.B, "b.txt", "new B", TempTrees.Noon.AddHours(1));
        var items = await trees.CompareAsync();
        items.ForEach(x => x.Selected = true);

        var updated = await new FileCopyService().UpdateDifferentAsync(items, true);

        Assert.Equal(2, updated);
        Assert.Equal("new A", File.ReadAllText(Path.Combine(trees.B, "a.txt")));
        Assert.Equal("new B", File.ReadAllText(Path.Combine(trees.A, "b.txt")));
    }

    [Fact]
    public async Task CopyMissing_SkipsUnselectedRowsAndExistingTargets_CreatesFolders_ReportsToTheEnd()
    {
        using var trees = new TempTrees();
        trees.Write(trees.A, "skip.txt", "s");
        trees.Write(trees.A, "taken.txt", "mine");
        Directory.CreateDirectory(Path.Combine(trees.A, "empty"));
        var items = await trees.CompareAsync();
        items.ForEach(x => x.Selected = x.RelativePath != "skip.txt");
        // This file is written after the scan, so its row still says SoloInA while the target now
        // exists, and the service leaves it unchanged and does not count it.
        trees.Write(trees.B, "taken.txt", "theirs");
        var progress = new ListProgress<CopyProgressInfo>();

        var copied = await new FileCopyService().CopyMissingAToBAsync(items, trees.B, null, progress);

        Assert.Equal(1, copied);
        Assert.True(Directory.Exists(Path.Combine(trees.B, "empty")));
        Assert.False(File.Exists(Path.Combine(trees.B, "skip.txt")));
        Assert.Equal("theirs", File.ReadAllText(Path.Combine(trees.B, "taken.txt")));
        // Only the two selected SoloInA rows enter the run, and a report follows each of them,
        // including the skipped one, so the last report shows 2 of 2 at 100.
        var last = progress.Reports.Last();
        Assert.Equal((2, 2, 100), (last.Current, last.Total, last.Percent));
    }

    [Fact]
    public async Task UpdateDifferentAsync_SkipsUnselectedAndEqualTimes_LogsAFailedRowAndGoesOn()
    {
        using var trees = new TempTrees();
        trees.Write(trees.A, "unselected.txt", "new", TempTrees.Noon.AddHours(1));
        trees.Write(trees.B, "unselected.txt", "old");
        trees.Write(trees.A, "sameTime.txt", "abc");
        // Both sides have the same write time, so nothing is copied even though the contents
        // differ, and B keeps abcd.
        trees.Write(trees.B, "sameTime.txt", "abcd");
        // The folder in B is newer than the file in A, and a folder can't be copied over a file.
        trees.Write(trees.A, "clash", "a file");
        Directory.CreateDirectory(Path.Combine(trees.B, "clash"));
        // z.txt sorts after clash, so its successful copy shows the run goes on past the failed
        // row.
        trees.Write(trees.A, "z.txt", "new", TempTrees.Noon.AddHours(1));
        trees.Write(trees.B, "z.txt", "old");
        var items = await trees.CompareAsync();
        items.ForEach(x => x.Selected = x.RelativePath != "unselected.txt");
        var log = new ListProgress<string>();

        var updated = await new FileCopyService().UpdateDifferentAsync(items, true, log);

        Assert.Equal(1, updated);
        Assert.Equal("new", File.ReadAllText(Path.Combine(trees.B, "z.txt")));
        Assert.Equal("old", File.ReadAllText(Path.Combine(trees.B, "unselected.txt")));
        Assert.Equal("abcd", File.ReadAllText(Path.Combine(trees.B, "sameTime.txt")));
        Assert.Single(log.Reports, x => x.StartsWith("Copia non riuscita"));
    }
}
