namespace DatabaseHandler
{
    /// <summary>
    /// Marks the handler of the device database.
    /// </summary>
    public interface ISqliteDatabaseHandler
    {
    }
}
