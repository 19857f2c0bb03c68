/*
 * Reads an .xlsx file from the given path with ExcelDataReader and returns its first worksheet as
 * a DataTable, taking the first row as column names and keeping cell types.
 */
using System.Data;
using ExcelDataReader;

namespace dorbenor.tools.ExcelObject;

public class ExcelData(string path)
{
    /// <summary>
    /// The stream and reader are disposed on return, but the DataSet is fully loaded before that,
    /// so it stays usable.
    /// </summary>
    private DataSet GetExcelDataAsDataSet()
    {
        using var stream = File.Open(path,
            FileMode.Open,
            FileAccess.Read);

        using var reader = ExcelReaderFactory.CreateOpenXmlReader(stream);
        var conf = new ExcelDataSetConfiguration()
        {
            ConfigureDataTable = _ => new ExcelDataTableConfiguration()
            {
                UseHeaderRow = true
            },
            UseColumnDataType = true
        };

        return reader.AsDataSet(conf);
    }

    public DataTable GetExcelWorkSheet()
    {
        var table = GetExcelDataAsDataSet().Tables[0];
        return table ?? throw new Exception(
            "The worksheet does not exist, has an incorrect name, or does not have any data in the worksheet");
    }
}
