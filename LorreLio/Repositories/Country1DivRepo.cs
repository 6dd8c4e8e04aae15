/*
 * Supplies the insert statement for Country1Div rows, keyed by Div1ID, and leaves every other
 * statement kind to RepositoryBase. It sits between CountryRepo and Country2DivRepo in the chain
 * of country repositories.
 */
using Dapper;

using TellaZo.DataLayer;
using TellaZo.DataLayer.Model;

namespace LorreLio.Repositories
{
	public class Country1DivRepo : RepositoryBase
	{
		private const string sqlInsert = @"INSERT INTO Country1Div(Div1ID,CountryCode,Div1Code,Div1Name) VALUES(@Div1ID,@CountryCode,@Div1Code,@Div1Name) ";
		private const string sqlUpdate = @"UPDATE Country1Div SET CountryCode = @CountryCode,Div1Code = @Div1Code,Div1Name = @Div1Name WHERE Div1ID = @Div1ID ";
		private const string sqlDelete = "DELETE Country1Div WHERE Div1ID = @Div1ID ";

		public override string SQLStatement(SQLUpdateType _updateType)
		{
            return _updateType == SQLUpdateType.Insert ? sqlInsert : base.SQLStatement(_updateType);
        }
		
		public Country1DivRepo(string _domainID) : base(_domainID)
		{
			// Registers a Country2DivRepo for the same domain ID as this repository's detail, so
			// second-level divisions follow the first-level ones.
			DetailRepositories.Add(new Country2DivRepo(_domainID));
		}
	};
}
