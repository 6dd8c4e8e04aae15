/*
 * Supplies the insert statement for Country2Div rows, keyed by Div2ID and tied to a parent by
 * Div1ID, and leaves every other statement kind to RepositoryBase. It registers no detail
 * repository of its own, so it ends the chain that CountryRepo and Country1DivRepo start.
 */
using Dapper;

using TellaZo.DataLayer;
using TellaZo.DataLayer.Model;

namespace LorreLio.Repositories
{
	public class Country2DivRepo : RepositoryBase
	{
		private const string sqlInsert = @"INSERT INTO Country2Div(Div2ID,Div1ID,Div2Code,Div2Name) VALUES(@Div2ID,@Div1ID,@Div2Code,@Div2Name) ";
		private const string sqlUpdate = @"UPDATE Country2Div SET Div1ID = @Div1ID,Div2Code = @Div2Code,Div2Name = @Div2Name WHERE Div2ID = @Div2ID ";
		private const string sqlDelete = "DELETE Country2Div WHERE Div2ID = @Div2ID ";

		public override string SQLStatement(SQLUpdateType _updateType)
		{
            return _updateType == SQLUpdateType.Insert ? sqlInsert : base.SQLStatement(_updateType);
        }
		
		public Country2DivRepo(string _domainID) : base(_domainID)
		{
		}
	}
}
