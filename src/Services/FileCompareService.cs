/*
 * Compares two folder trees by relative path on a thread-pool thread. ScanFolder turns each root
 * into a case-insensitive map from relative path to entry. The union of both key sets is then
 * walked in sorted order, and each key becomes one FileCompareItem whose state depends on which
 * sides have the path and how they match. Items, log lines and percentages go out through the
 * optional IProgress arguments as they are produced.
 */
using System.IO;
using System.Security.Cryptography;
using FileComparerPro.Models;

namespace FileComparerPro.Services;

public sealed class FileCompareService
{
    public async Task CompareAsync(
        string folderA,
        string folderB,
        bool useHash,
        IProgress<string>? log = null,
        IProgress<FileCompareItem>? itemProgress = null,
        IProgress<int>? percentProgress = null)
    {
        await Task.Run(() =>
        {
            var mapA = ScanFolder(folderA, log);
            var mapB = ScanFolder(folderB, log);

            // The case-insensitive union merges 'Doc.txt' in A and 'doc.txt' in B into one key.
            // Sorting puts a folder's key before the keys inside it, because a prefix sorts first.
            var allKeys = mapA.Keys
                .Union(mapB.Keys, StringComparer.OrdinalIgnoreCase)
                .OrderBy(x => x, StringComparer.OrdinalIgnoreCase)
                .ToList();

            var total = allKeys.Count;
            var done = 0;

            foreach (var key in allKeys)
            {
                mapA.TryGetValue(key, out var a);
                mapB.TryGetValue(key, out var b);

                // A decides the type when both sides exist, so a path that is a folder in A and a
                // file in B is listed as a folder.
                var isDir = a?.IsDirectory ?? b?.IsDirectory ?? false;

                var item = new FileCompareItem
                {
                    RelativePath = key,
                    PathA = a?.FullPath ?? "",
                    PathB = b?.FullPath ?? "",
                    IsDirectory = isDir,
                    SizeA = a is { IsDirectory: false } ? a.Length : 0,
                    SizeB = b is { IsDirectory: false } ? b.Length : 0,
                    ModifiedA = a?.LastWriteTime,
                    ModifiedB = b?.LastWriteTime
                };

                if (a is not null && b is null)
                    item.State = CompareState.SoloInA;
                else if (a is null && b is not null)
                    item.State = CompareState.SoloInB;
                else if (a is not null && b is not null)
                {
                    // A folder on one side and a file on the other count as different. Two folders
                    // at the same path always count as equal, whatever they contain.
                    if (a.IsDirectory != b.IsDirectory)
                        item.State = CompareState.Diverso;
                    else if (a.IsDirectory)
                        item.State = CompareState.Uguale;
                    else
                    {
                        // Different lengths mean Diverso at once. With equal lengths, the hash
                        // decides if hashing is on, and a file that can't be read counts as
                        // different. Otherwise the write times must be under 2 seconds apart:
                        // 10:00:00 and 10:00:01.5 count as equal, but 10:00:00 and 10:00:03 do not.
                        bool same = a.Length == b.Length;

                        if (same && useHash)
                        {
                            log?.Report($"Hash: {key}");
                            same = GetSha256Safe(a.FullPath) is { Length: > 0 } hashA && hashA == GetSha256Safe(b.FullPath);
                        }
                        else if (same)
                            same = Math.Abs((a.LastWriteTime - b.LastWriteTime).TotalSeconds) < 2;

                        item.State = same ? CompareState.Uguale : CompareState.Diverso;
                    }
                }

                done++;
                itemProgress?.Report(item);

                // The percent is truncated, so 1 of 3 keys reports 33. The guard skips reports
                // when neither tree has any entries.
                if (total > 0)
                    percentProgress?.Report((int)(done * 100.0 / total));
            }
        });
    }

    /// <summary>
    /// Walks the tree depth-first with an explicit stack instead of recursion. Keys are relative to
    /// root, so the file C:\A\x\y.txt under root C:\A gets the key x\y.txt, and the root itself
    /// gets no entry.
    /// </summary>
    private static Dictionary<string, ScanEntry> ScanFolder(string root, IProgress<string>? log)
    {
        var result = new Dictionary<string, ScanEntry>(StringComparer.OrdinalIgnoreCase);
        var stack = new Stack<string>();
        stack.Push(root);

        while (stack.Count > 0)
        {
            var current = stack.Pop();

            string[] dirs;
            try
            {
                dirs = Directory.GetDirectories(current);
            }
            catch (Exception ex)
            {
                // When the subfolders can't be listed, the files of this folder are still tried
                // below.
                log?.Report("Sottocartelle non leggibili: " + current + " - " + ex.Message);
                dirs = Array.Empty<string>();
            }
            foreach (var dir in dirs)
            {
                try
                {
                    var attr = File.GetAttributes(dir);

                    // Links and junctions get no entry and are never pushed, so the walk doesn't
                    // follow them.
                    if ((attr & FileAttributes.ReparsePoint) != 0)
                    {
                        log?.Report("Link/Junction ignorato: " + dir);
                        continue;
                    }

                    var rel = Path.GetRelativePath(root, dir);
                    var info = new DirectoryInfo(dir);

                    result[rel] = new ScanEntry
                    {
                        FullPath = dir,
                        IsDirectory = true,
                        LastWriteTime = info.LastWriteTime
                    };

                    stack.Push(dir);
                }
                catch (Exception ex)
                {
                    log?.Report("Cartella ignorata: " + dir + " - " + ex.Message);
                }
            }

            string[] files;
            try
            {
                files = Directory.GetFiles(current);
            }
            catch (Exception ex)
            {
                log?.Report("Cartella non leggibile: " + current + " - " + ex.Message);
                // Skips only this folder's files; the loop goes on with the folders still on the
                // stack.
                continue;
            }
            foreach (var file in files)
            {
                try
                {
                    var rel = Path.GetRelativePath(root, file);

                    // Keys ignore case, so two names that differ only in case collide here. The
                    // first one recorded wins, and the later file is logged and dropped.
                    if (result.ContainsKey(rel))
                    {
                        log?.Report("DUPLICATO IGNORATO: " + rel);
                        continue;
                    }

                    var info = new FileInfo(file);

                    result.Add(rel, new ScanEntry
                    {
                        FullPath = file,
                        IsDirectory = false,
                        Length = info.Length,
                        LastWriteTime = info.LastWriteTime
                    });
                }
                catch (Exception ex)
                {
                    log?.Report("File ignorato: " + file + " - " + ex.Message);
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Returns the SHA-256 of the file contents as uppercase hex. Any failure to open or read the
    /// file is caught, and an empty string is returned instead of throwing.
    /// </summary>
    private static string GetSha256Safe(string path)
    {
        try
        {
            using var sha = SHA256.Create();
            using var stream = File.OpenRead(path);
            return Convert.ToHexString(sha.ComputeHash(stream));
        }
        catch
        {
            return "";
        }
    }

    private sealed class ScanEntry
    {
        public required string FullPath { get; init; }
        public required bool IsDirectory { get; init; }
        public long Length { get; init; }
        public DateTime LastWriteTime { get; init; }
    }
}
