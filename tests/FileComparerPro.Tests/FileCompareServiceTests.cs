/*
 * Tests of the compare job: FileCompareService.CompareAsync on small trees made in a temp folder.
 */
using FileComparerPro.Models;

namespace FileComparerPro.Tests;

/// <summary>
/// Runs CompareAsync through TempTrees on small trees and checks the rows it reports: one per
/// relative path, in name order, each with the state its two sides earn. The second test scans the
/// same trees twice, first by write time and then with useHash, to show which differences each mode
/// sees.
/// </summary>
public sealed class FileCompareServiceTests
{
    [Fact]
    public async Task CompareAsync_ListsEachPathOnceWithItsState()
    {
        using var trees = new TempTrees();
        trees.Write(trees.A, "onlyA.txt", "a");
        Directory.CreateDirectory(Path.Combine(trees.B, "dirB"));
        trees.Write(trees.A, "same.txt", "same");
        trees.Write(trees.B, "same.txt", "same");
        trees.Write(trees.A, "changed.txt", "old");
        trees.Write(trees.B, "changed.txt", "newer");

        var items = await trees.CompareAsync();

        // changed.txt comes first although it was written last, so the rows come in path order and
        // not in the order the files were made.
        Assert.Equal(new[] { "changed.txt", "dirB", "onlyA.txt", "same.txt" }, items.Select(x => x.RelativePath));
        Assert.Equal(
            new[] { CompareState.Diverso, CompareState.SoloInB, CompareState.SoloInA, CompareState.Uguale },
            items.Select(x => x.State));
        Assert.True(items[1].IsDirectory);
        Assert.Equal(100, trees.Percents.Reports.Last());
    }

    [Fact]
    public async Task CompareAsync_AppliesTimeHashTypeAndCaseRules()
    {
        using var trees = new TempTrees();
        trees.Write(trees.A, "near.txt", "x");
        // B's copy is 1.5 seconds newer and still counts as equal, while far.txt at 3 seconds
        // counts as different, so the time check allows a gap somewhere between those two values.
        trees.Write(trees.B, "near.txt", "x", TempTrees.Noon.AddSeconds(1.5));
        trees.Write(trees.A, "far.txt", "x");
        trees.Write(trees.B, "far.txt", "x", TempTrees.Noon.AddSeconds(3));
        // These have the same size and the same time but different bytes, so they are equal by
        // time and different only with the hash.
        trees.Write(trees.A, "bytes.txt", "abc");
        trees.Write(trees.B, "bytes.txt", "abd");
        // A folder in A and a file in B under one name give a single row marked different.
        Directory.CreateDirectory(Path.Combine(trees.A, "mixed"));
        trees.Write(trees.B, "mixed", "a file");
        // Names that differ only in case make one row, keyed by A's spelling, which is why byTime
        // holds six entries.
        trees.Write(trees.A, "Doc.txt", "d");
        trees.Write(trees.B, "doc.txt", "d");
        trees.Write(trees.A, "locked.txt", "one");
        trees.Write(trees.B, "locked.txt", "two");

        var byTime = (await trees.CompareAsync()).ToDictionary(x => x.RelativePath, x => x.State);
        // Held open with no sharing, so the hash can't read either file.
        using var lockA = File.Open(Path.Combine(trees.A, "locked.txt"), FileMode.Open, FileAccess.Read, FileShare.None);
        using var lockB = File.Open(Path.Combine(trees.B, "locked.txt"), FileMode.Open, FileAccess.Read, FileShare.None);
        var byHash = (await trees.CompareAsync(useHash: true)).ToDictionary(x => x.RelativePath, x => x.State);

        Assert.Equal(6, byTime.Count);
        Assert.Equal(CompareState.Uguale, byTime["near.txt"]);
        Assert.Equal(CompareState.Diverso, byTime["far.txt"]);
        Assert.Equal(CompareState.Uguale, byTime["bytes.txt"]);
        Assert.Equal(CompareState.Diverso, byTime["mixed"]);
        Assert.Equal(CompareState.Uguale, byTime["Doc.txt"]);
        Assert.Equal(CompareState.Diverso, byHash["bytes.txt"]);
        Assert.Equal(CompareState.Uguale, byHash["far.txt"]);
        Assert.Equal(CompareState.Diverso, byHash["locked.txt"]);
    }
}
