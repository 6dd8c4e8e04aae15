using TellaZo.DataLayer;
using LorreLio.Repositories.SolrivoV2;
using ServiceStack.OrmLite;

namespace LorreLio.Repositories
{
    public enum SQLUpdateType
    {
        /// <summary>
        /// Unknown is first, so it is the default value (0) of an unset SQLUpdateType.
        /// </summary>
        Unknown,
        Insert,
        Update,
        Delete
    }
}

namespace LorreLio.Repositories.SolrivoV2
{
    public enum DataSetModelEnum
    {
        IrisVersion,
        SolrivoVersion,
        /// <summary>
        /// The names the callers use: the Iris schema (V1, V4) and the Solrivo schema (V5).
        /// </summary>
        IRIS = IrisVersion,
        V1 = IrisVersion,
        V4 = IrisVersion,
        Default = V4,
        V5 = SolrivoVersion,
        ClassSolrivo2 = SolrivoVersion
    }
}
