/*
 * Wraps table rows, keeping column 2 as Nazwa and the raw value of column 4; GetList maps every
 * row of a table.
 */
using System.Data;

namespace dorbenor.tools.ExcelObject;

public class ExcelObject(DataRow row)
{
    public string Nazwa { get; set; } = row[2].ToString();
    public object Object { get; set; } = row[4];

    public static List<ExcelObject> GetList(DataTable table) =>
        table.Rows
            .Cast<DataRow>()
            .Select(elem => new ExcelObject(elem))
            .ToList();
}
