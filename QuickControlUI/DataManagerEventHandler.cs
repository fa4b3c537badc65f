namespace QuickControlUI
{
    /// <summary>
    /// Raised by DataManager when a setting cannot be read or given its default value.
    /// </summary>
    public delegate void DataManagerEventHandler();
}
