namespace TellaZo.DataLayer2
{
    /// <summary>
    /// These App.Core related values are returned in the error/validation structures (see: HandlerResult) \n
    /// For an object/record group.
    /// </summary>
    public enum SysModule
    {
        All = 0,
        /// <summary>
        /// Values are grouped in hundreds by record area; new members should keep their number
        /// stable, since callers receive them in error results.
        /// </summary>
        Accessions = 100,
        Localities = 101,
        AccessionDetails = 150,
        AccessionItems = 151,
        AccessionImages = 153,
        Taxa = 200,
        TaxonomicGroups = 201,
        Tasks = 508,
        Inspections = 509
    }

    /// <summary>
    /// These are used in the output by the UpdateManager for the AppCore. This status is returned in the HandlerResult.
    /// </summary>
    public enum UpdateKind
    {
        None = 0,
        Insert = 1,  //Adding a child object and saving it at the same time.
        Update = 2,
        Delete = 3,
        /// <summary>
        /// Values beyond Delete are spaced apart from the basic edit kinds, so callers must not
        /// treat the enum as a contiguous range.
        /// </summary>
        ParentNone = 25, //A modified object exists within a unmodified aggregate.
        InsertSaved = 50, //Confirmation that a new child object,/alone/, is saved.
        Locked = 100,

        /// <summary>
        /// The name the App Manager's conversion uses for a record added on the handheld.
        /// </summary>
        ObjectAdded = Insert
    }

    public enum ToggleResultEnum
    {
        None = 0,
        Removed = 1,
        Added = 2,
        Error = 3
    }
}
