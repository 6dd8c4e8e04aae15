/*
 * Writes ExportCollObject records as CSV rows through CsvHelper. Most fields are written as they
 * are, while numeric code and restriction ids are replaced by their text codes. The lookups read
 * two static lists that LoadCodeLists fills, so it must run before any record is written, and
 * every map instance shares what it loaded.
 */
using CsvHelper.Configuration;
using LorreLio.BusinessLayer.Post.Pocos;
using ServiceStack.OrmLite;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using TellaZo.DataLayer;

namespace SolbeTo.Services.ExportMaps
{
    public class CollObjectMap : ClassMap<ExportCollObject>
    {
        /// <summary>
        /// It starts empty, so before loading every code column comes out as an empty string.
        /// </summary>
        public static List<CodeList> CodeLists = new List<CodeList>();
        /// <summary>
        /// Unlike CodeLists, this starts unset, so only LoadCodeLists gives the restriction lookup
        /// a list to search.
        /// </summary>
        private static List<Restriction> _restrictions;

        public CollObjectMap()
        {
            // The first six fields are placed by position 0 to 5, and the later ones by header
            // name.
            Map(m => m.Action).Index(0);
            Map(m => m.ObjectId).Index(1);
            Map(m => m.AccYear).Index(2);
            Map(m => m.AccNo).Index(3);
            Map(m => m.TaxonID).Index(4);
            Map(m => m.DetDate).Index(5);

            // An id matches only a row of the same code list type. For AccTypeId 5, a row with
            // CodeID 5 under AccessionType supplies its CodeValue, and a CodeID 5 row under
            // another type is ignored. No match gives an empty string. The later code columns
            // follow this pattern with their own type.
            Map(m => m.AccTypeId).ConvertUsing(m => CodeLists.FirstOrDefault(c => c.CodeID == m.AccTypeId && c.CodeListTypeID == (int) CodeListType.AccessionType)?.CodeValue ?? string.Empty).Name("AccTypeCode");
            Map(m => m.DetTypeId).ConvertUsing(m => CodeLists.FirstOrDefault(c => c.CodeID == m.DetTypeId && c.CodeListTypeID == (int) CodeListType.DetType)?.CodeValue ?? string.Empty).Name("DetType");
            
            Map(m => m.DetLevelId).ConvertUsing(m => CodeLists.FirstOrDefault(c => c.CodeID == m.DetLevelId && c.CodeListTypeID == (int) CodeListType.DetLevel)?.CodeValue ?? string.Empty).Name("DetLevelCode");
            Map(m => m.DetPerson).Name("DetPerson");
            Map(m => m.DetComment).Name("DetComment");
            Map(m => m.OriginName).Name("OriginName");
            Map(m => m.ProvenanceId).ConvertUsing(m => CodeLists.FirstOrDefault(c => c.CodeID == m.ProvenanceId && c.CodeListTypeID == (int) CodeListType.Provenance)?.CodeValue ?? string.Empty).Name("ProvenanceCode");
            Map(m => m.PropHistId).ConvertUsing(m => CodeLists.FirstOrDefault(c => c.CodeID == m.PropHistId && c.CodeListTypeID == (int) CodeListType.PropHist)?.CodeValue ?? string.Empty).Name("PropHistCode");

            Map(m => m.MatTypeId).ConvertUsing(m => CodeLists.FirstOrDefault(c => c.CodeID == m.MatTypeId && c.CodeListTypeID == (int) CodeListType.MaterialType)?.CodeValue ?? string.Empty).Name("MaterialCode");
            Map(m => m.SexTypeId).ConvertUsing(m => CodeLists.FirstOrDefault(c => c.CodeID == m.SexTypeId && c.CodeListTypeID == (int) CodeListType.Sex)?.CodeValue ?? string.Empty).Name("SexCodeAcc");
            Map(m => m.SpecCount).Name("SpecCount");

            // Restrictions are matched on id alone, with no list type.
            Map(m => m.RestrictId).ConvertUsing(m => _restrictions.FirstOrDefault(c => c.RestrictID == m.RestrictId)?.RestrictCode ?? string.Empty).Name("AccRestrictCode");
            Map(m => m.Comment).Name("AccComment");

            Map(m => m.AccUuId).Name("AccUuId");
            Map(m => m.ChangeUuId).Name("ChangeUuId");
            Map(m => m.AppEntityUuid).Name("AppEntityUuid");
        }

        public static void LoadCodeLists(IDbConnection dbConnection)
        {
            // Reads the whole tables and replaces the previous lists.
            CodeLists = dbConnection.Select<CodeList>().ToList();
            _restrictions = dbConnection.Select<Restriction>().ToList();
        }
    }
}
