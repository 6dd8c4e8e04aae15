using System.Linq;
using System.Text;

namespace LorreLio.Repositories
{
    /// <summary>
    /// Builds WHERE clauses: the first condition comes after " WHERE ", later ones after " AND ".
    /// With usePrefix, the table alias prefix is put before the condition.
    /// </summary>
    public static class StringBuilderHelper
    {
        public static void AddWhereStmt(StringBuilder sb, string stmt, string prefix = null, bool usePrefix = false)
        {
            sb.Append(sb.ToString().Contains(" WHERE ") ? " AND " : " WHERE ");
            sb.Append(usePrefix ? prefix + stmt : stmt);
        }

        public static void AddAndStmt(StringBuilder sb, string stmt, string prefix = null, bool usePrefix = false)
        {
            sb.Append(" AND ");
            sb.Append(usePrefix ? prefix + stmt : stmt);
        }
    }

    public static class StringHelper
    {
        /// <summary>
        /// True when any of the values is null, empty or white space.
        /// </summary>
        public static bool AnyNullOrWhiteSpace(params string[] values)
        {
            return values.Any(string.IsNullOrWhiteSpace);
        }
    }

    /// <summary>
    /// Parameter object of a query by object id: its value binds to @ObjectID.
    /// </summary>
    public class ObjectIdParameter<T>
    {
        public ObjectIdParameter(T objectID)
        {
            ObjectID = objectID;
        }

        public T ObjectID { get; }
    }
}
