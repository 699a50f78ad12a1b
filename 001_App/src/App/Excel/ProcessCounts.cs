/*
 * Immutable pair of counts, notes replaced and notes kept, that the formula-note command shows in
 * its status message.
 */
namespace App.Excel;

internal sealed class ProcessCounts
{
    private readonly int _replaced;
    private readonly int _kept;

    public ProcessCounts(int replaced, int kept)
    {
        _replaced = replaced;
        _kept = kept;
    }

    public int ReplacedCount => _replaced;

    public int KeptCount => _kept;
}
