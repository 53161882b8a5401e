/*
 * One row of the comparison: a relative path with what each side holds there. FileCompareService
 * creates it, MainWindow shows it in the grid and writes it to the CSV, and FileCopyService copies
 * the rows the user selected. A missing side has an empty path, size 0 and no write time.
 */
namespace FileComparerPro.Models;

public sealed class FileCompareItem
{
    public string RelativePath { get; set; } = "";
    public string PathA { get; set; } = "";
    public string PathB { get; set; } = "";
    public bool IsDirectory { get; set; }
    public long SizeA { get; set; }
    public long SizeB { get; set; }
    public DateTime? ModifiedA { get; set; }
    public DateTime? ModifiedB { get; set; }
    public CompareState State { get; set; }

    /// <summary>
    /// The row's check box. The select buttons set it and refresh the grid themselves, so it raises
    /// no change notification.
    /// </summary>
    public bool Selected { get; set; }

    public string TypeText => IsDirectory ? "Cartella" : "File";

    public string StateText => State switch
    {
        CompareState.SoloInA => "Solo in A",
        CompareState.SoloInB => "Solo in B",
        _ => State.ToString()
    };
}
