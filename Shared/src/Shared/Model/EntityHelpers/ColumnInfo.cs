/*
 * Plain property bag for one column's metadata, with no behaviour of its own.
 */
namespace Shared.Model;
public class ColumnInfo
{
    public int cid { get; set; }
    public string name { get; set; }
    public string type { get; set; }
    public int @notnull { get; set; }
    public object dfflt_value { get; set; }
    public int pk { get; set; }
}
