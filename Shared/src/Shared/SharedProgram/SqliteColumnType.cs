/*
 * Names of column types, written as they appear in SQLite declarations.
 */
namespace Shared
{
    public enum SqliteColumnType
    {
        INTEGER,
        FLOAT,
        UINT,
        TEXT,
        BLOB,
        REAL,
        NUMERIC
    }
}
