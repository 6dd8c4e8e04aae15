namespace LorreLio.BusinessLayer.Post
{
    /// <summary>
    /// None is 0, the default for an unset status.
    /// </summary>
    public enum ExItemStatusType
    {
        None,
        Accepted,
        Error,
        Rejected
    }

    /// <summary>
    /// None is 0, meaning no change kind was set.
    /// </summary>
    public enum ExUpdKindType
    {
        None,
        Add,
        Update,
        Delete,
        /// <summary>
        /// A record the handheld imported; New is the name the inbox synchronisation uses for Add.
        /// </summary>
        Import,
        New = Add,
    }
}
