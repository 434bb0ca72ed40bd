/*
 * Two enumerations, listing SQLite value kinds and R-tree value kinds.
 */
namespace NorvoTix.MapKit.Layers
{
    public enum SqliteDataType
    {
        Null,
        Integer,
        Real,
        Text,
        Blob
    }

    public enum SqliteRTreeValueType
    {
        Default,
        Float,
        Integer
    }
}
