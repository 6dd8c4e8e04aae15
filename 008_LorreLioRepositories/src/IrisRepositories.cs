using TellaZo.DataLayer;
using TellaZo.DataLayer.Repositories;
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
        SolrivoVersion
    }
}
