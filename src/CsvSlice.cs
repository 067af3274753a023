/// <summary>
/// Describes a rectangular window onto a Csv by base row, base column and size. Get adds the base
/// offsets and reads the shared table, and checks only the table's own bounds.
/// </summary>
public struct CsvSlice
{
    public Csv Reference { get; private set; }

    public int BaseRow { get; private set; }
    public int NRow { get; private set; }

    public int BaseColumn { get; private set; }
    public int NColumn { get; private set; }

    internal CsvSlice(Csv csv) : this(csv, 0, csv.NRow, 0, csv.NColumn)
    {
    }

    internal CsvSlice(Csv csv, int baseRow, int nrow, int baseCol, int ncol)
    {
        Reference = csv;
        BaseRow = baseRow;
        NRow = nrow;
        BaseColumn = baseCol;
        NColumn = ncol;
    }

    /// <summary>
    /// Takes an absolute column start, not one relative to this slice's BaseColumn.
    /// </summary>
    public CsvSlice Columns(int baseCol, int ncol)
    {
        return new CsvSlice(this.Reference, this.BaseRow, this.NRow, baseCol, ncol);
    }

    public CsvSlice Rows(int baseRow, int nrow)
    {
        return new CsvSlice(this.Reference, baseRow, nrow, this.BaseColumn, this.NColumn);
    }

    public string this[int row, int col] => Get(row, col);

    public string Get(int row, int col)
    {
        return Reference[BaseRow + row, BaseColumn + col];
    }

}
