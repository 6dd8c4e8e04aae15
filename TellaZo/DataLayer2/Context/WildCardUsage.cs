namespace TellaZo.DataLayer2.Context
{
    //This is going to be used to hydrate options to the fuzzy search filter context.
    public enum WildCardUsage
    {
        /// <summary>
        /// None, the default, applies no wildcard to the search term.
        /// </summary>
        None = 0,
        Start = 1,
        ContainsOne = 2,
        StartAndContains = 3,
        ContainsMulti = 4
    }
}
