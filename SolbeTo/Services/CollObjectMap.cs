/*
 * Describes the CSV column layout for exported collection object records, turning code and
 * restriction ids into their code values as each record is written. LoadCodeLists fills two static
 * lists through OrmLite, and the converters set up in the constructor read those lists.
 * LoadCodeLists must therefore be called before a CollObjectMap writes any record.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CsvHelper.Configuration;
using LorreLio.BusinessLayer.Post.Pocos;
using ServiceStack.OrmLite;

namespace SolbeTo.Services
{
    public class CollObjectMap: ClassMap<ExportCollObject>
    {
        /// <summary>
        /// Holds rows of every code list type. Each converter picks its list by a fixed
        /// CodeListTypeID, so the same CodeID can produce different values in different columns.
        /// </summary>
        private static List<CodeList> _codeLists;
        private static List<Restriction> _restrictions;

        public CollObjectMap()
        {
            Map(m => m.Action).Index(0);
            Map(m => m.Repeat).Index(1);
            Map(m => m.ObjectId).Index(2);
            Map(m => m.AccYear).Index(3);
            Map(m => m.AccNo).Index(4);
            Map(m => m.TaxonID).Index(5);
            Map(m => m.DetDate).Index(6);
            // An AccTypeId matches only a row with that CodeID and list type 17. When there is no
            // match, including an id found only under another list type, the cell is empty.
            Map(m => m.AccTypeId).ConvertUsing(arg => _codeLists.FirstOrDefault(c => c.CodeID == arg.AccTypeId && c.CodeListTypeID == 17)?.CodeValue ?? string.Empty).Name("AccTypeCode");
            Map(m => m.DetTypeId).ConvertUsing(arg => _codeLists.FirstOrDefault(c => c.CodeID == arg.DetTypeId && c.CodeListTypeID == 10)?.CodeValue ?? string.Empty).Name("DetType");
            Map(m => m.DetLevelId).ConvertUsing(arg => _codeLists.FirstOrDefault(c => c.CodeID == arg.DetLevelId && c.CodeListTypeID == 9)?.CodeValue ?? string.Empty).Name("DetLevelCode");
            Map(m => m.OriginName).Name("OriginName");
            Map(m => m.ProvenanceId).ConvertUsing(arg => _codeLists.FirstOrDefault(c => c.CodeID == arg.ProvenanceId && c.CodeListTypeID == 14)?.CodeValue ?? string.Empty).Name("ProvenanceCode");
            Map(m => m.PropHistId).ConvertUsing(arg => _codeLists.FirstOrDefault(c => c.CodeID == arg.PropHistId && c.CodeListTypeID == 15)?.CodeValue ?? string.Empty).Name("PropHistCode");
            Map(m => m.MatTypeId).ConvertUsing(arg => _codeLists.FirstOrDefault(c => c.CodeID == arg.MatTypeId && c.CodeListTypeID == 2)?.CodeValue ?? string.Empty).Name("MaterialCode");
            Map(m => m.SexTypeId).ConvertUsing(arg => _codeLists.FirstOrDefault(c => c.CodeID == arg.SexTypeId && c.CodeListTypeID == 1)?.CodeValue ?? string.Empty).Name("SexCodeAcc");
            Map(m => m.SpecCount).Name("SpecCount");
            Map(m => m.RestrictId).ConvertUsing(arg => _restrictions.FirstOrDefault(c => c.RestrictID == arg.RestrictId)?.RestrictCode ?? string.Empty).Name("AccRestrictCode");
            Map(m => m.Comment).Name("AccComment");
        }

        /// <summary>
        /// Loads both lookup lists in full. Calling it again replaces them for every CollObjectMap
        /// instance.
        /// </summary>
        public static void LoadCodeLists(IDbConnection dbConnection)
        {
            _codeLists = dbConnection.Select<CodeList>().ToList();
            _restrictions = dbConnection.Select<Restriction>().ToList();
        }
    }
}
