namespace TiaOpennessHelper.Enums
{
    /// <summary>
    /// Enum saving the different types of handled PLC datatypes
    /// </summary>
    public enum TiaXmlType
    {
        /// <summary>
        /// Values follow declaration order from zero, so inserting a member shifts every later
        /// value.
        /// </summary>
        Block,
        DataBlock,
        PlcTagTable,
        PlcType
    }

    /// <summary>
    /// Enum saving the different types of datablocks
    /// </summary>
    public enum DatablockType
    {
        ArrayDB,
        IDBofFB,
        SharedDB,
        DBofUDT
    }
}
