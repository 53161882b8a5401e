/*
 * How a relative path compares between folder A and folder B. FileCompareService sets it on each
 * FileCompareItem; the grid's filter, the copy actions and the update action read it.
 */
namespace FileComparerPro.Models;

public enum CompareState
{
    Uguale,
    Diverso,
    SoloInA,
    SoloInB
}
