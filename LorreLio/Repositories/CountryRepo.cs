/*
 * Reads and writes countries together with their first- and second-level divisions. The
 * constructor registers Country1DivRepo, which in turn registers Country2DivRepo, and lists the
 * three tables. FetchAll runs one joined select chosen by connection type and folds the flat rows
 * into Country objects. Each country holds a list of Country1Div objects, and each of those holds
 * a list of Country2Div objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dapper;

using TellaZo.DataLayer;
using TellaZo.DataLayer.Model;

namespace LorreLio.Repositories
{
	public class CountryRepo : RepositoryBase
	{
		/// <summary>
		/// Used for STANDARD connections. Only divisions with Active = 1 are joined. CountryName is
		/// cut at its first char(30) and the separator is removed, so 'A'+char(30)+'B' becomes 'A'.
		/// For a name without char(30), NULLIF yields NULL and COALESCE returns the name whole.
		/// </summary>
		private const string sqlSelectService = @"SELECT c.CountryCode, c.CountryCode2, c.CountryNo, REPLACE(COALESCE(SUBSTRING(c.CountryName ,1,NULLIF(CHARINDEX(char(30),c.CountryName ),0)), c.CountryName ), char(30), '') AS CountryName , c.LocalName, c.ContinentID, d1.Div1ID, d1.CountryCode, d1.Div1Code, d1.Div1Name, d2.Div2ID, d2.Div1ID, d2.Div2Code, d2.Div2Name FROM Country c LEFT JOIN Country1Div d1 on c.CountryCode = d1.CountryCode AND d1.Active = 1 LEFT JOIN Country2Div d2 on d1.Div1ID = d2.Div1ID AND d2.Active = 1";

		/// <summary>
		/// Used for other connections. Divisions are joined whatever their Active flag, and
		/// CountryName is returned as stored.
		/// </summary>
		private const string sqlSelectLocal = @"SELECT c.CountryCode, c.CountryCode2, c.CountryNo, c.CountryName, c.LocalName, c.ContinentID, d1.Div1ID, d1.CountryCode, d1.Div1Code, d1.Div1Name, d2.Div2ID, d2.Div1ID, d2.Div2Code, d2.Div2Name FROM Country c LEFT JOIN Country1Div d1 on c.CountryCode = d1.CountryCode LEFT JOIN Country2Div d2 on d1.Div1ID = d2.Div1ID ";
		
		public CountryRepo(string _domainID) : base(_domainID)
		{
			DetailRepositories.Add(new Country1DivRepo(_domainID));

            if (ConnectionType == ConnectionType.STANDARD)
            {
                TableName.Add(nameof(Country));
                TableName.Add(nameof(Country1Div));
                TableName.Add(nameof(Country2Div));
            }
            else
            {
                TableName.Add(nameof(Country));
                TableName.Add(nameof(Country1Div));
                TableName.Add(nameof(Country2Div));
            }
        }

        // need so we can use the view in Service connections
        public string sqlSelect => ConnectionType == ConnectionType.STANDARD ? sqlSelectService : sqlSelectLocal;

        private const string sqlInsert = @"INSERT INTO Country(CountryCode,CountryCode2,CountryNo,CountryName,LocalName,ContinentID) VALUES(@CountryCode,@CountryCode2,@CountryNo,@CountryName,@LocalName,@ContinentID) ";

        private const string sqlUpdate = @"UPDATE Country SET CountryCode2 = @CountryCode2,CountryNo = @CountryNo,CountryName = @CountryName,LocalName = @LocalName,ContinentID = @ContinentID WHERE CountryCode = @CountryCode";

        private const string sqlDelete = "DELETE Country WHERE CountryCode = @CountryCode ";
        
        public override string SQLStatement(SQLUpdateType _updateType)
		{
            return _updateType == SQLUpdateType.Insert ? sqlInsert : base.SQLStatement(_updateType);
		}


        public List<Country> FetchAll()
        {
            // unlike most RepositoryBase classes we dont return the data from the
            // Query<> call directly because we must join the Country sections to the Country1Div sections
            var lookup = new Dictionary<String, Country>();
            // Maps Div1ID to the division already attached to the current country, so a division
            // that repeats across its Country2Div rows is added only once.
            var lookupD1 = new Dictionary<int, Country1Div>();
            Db.Query<Country, Country1Div, Country2Div, Country>(
                sqlSelect,
                (c, d1, d2) =>  // created delegates for each matching column in ColumnNames parameter # of columns in sqlSelect must equal # of columns in this parameter
                {
                    Country country;
                    // Each row is one country, division and subdivision combination. The first row
                    // for a country code keeps its Country object, and later rows reuse it.
                    // Division de-duplication relies on each country's rows arriving one after
                    // another, because lookupD1 is emptied when a new country code first appears.
                    if (!lookup.TryGetValue(c.CountryCode, out country))
                    {
                        lookup.Add(c.CountryCode, country = c);
                        lookupD1.Clear();       // reset the child Country1Div lookup dictionary on change of each Country
                    }
                    if (d1 != null)
                    {
                        Country1Div d1Ret;
                        if (!lookupD1.TryGetValue(d1.Div1ID, out d1Ret))
                        {
                            lookupD1.Add(d1.Div1ID, d1Ret = d1);
                            country.Country1Divs.Add(d1Ret);
                        }
                        // Every division ends up with a list, which stays empty when the LEFT JOIN
                        // found no second-level division for it.
                        if (d1Ret.Country2Divs == null)
                            d1Ret.Country2Divs = new List<Country2Div>();
                        if (d2 != null)
                        {
                            d1Ret.Country2Divs.Add(d2);
                        }
                    }

                    return country;
                }, null, null, true, "CountryCode,Div1ID,Div2ID"
            );
            // now eliminate duplicates
            return lookup.Values.ToList<Country>();
        }
    };
}
