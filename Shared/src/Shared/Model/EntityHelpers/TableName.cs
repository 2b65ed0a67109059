/*
 * Plain holder for a single table name string, with no behaviour.
 */
namespace Shared.Model;
public class TableName
{
    public string Name { get; set; }
}
