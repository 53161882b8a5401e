/*
 * One progress report of a FileCopyService action, sent after each row. MainWindow shows it in the
 * copy bar and as 'Copia: 3/10 - 30% - rimanente circa 00:00:05'.
 */
namespace FileComparerPro.Models;

public sealed class CopyProgressInfo
{
    public int Current { get; init; }
    public int Total { get; init; }

    /// <summary>
    /// Truncated like the scan's percent, so 1 row of 3 gives 33.
    /// </summary>
    public int Percent { get; init; }

    /// <summary>
    /// Estimated from the mean time per row done so far, times the rows still to do.
    /// </summary>
    public TimeSpan Remaining { get; init; }
}
