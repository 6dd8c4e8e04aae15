/*
 * Defines how CsvHelper writes collection inspection records as CSV rows, one column per mapped
 * property of ExportCollInsp. The first column is placed by position, and the rest are placed by
 * header name. Several numeric ID properties are turned into display values by looking up their
 * CodeID in a static code list, and the entry status becomes an enum name. LoadCodeLists must
 * supply that list before any row is written, because every lookup converter reads it without a
 * null check.
 */
using CsvHelper.Configuration;
using TellaZo.DataLayer;
using LorreLio.BusinessLayer.Post.Pocos;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SolbeTo.Services.ExportMaps
{
    public class CollInspMap364 : ClassMap<ExportCollInsp>
    {
        /// <summary>
        /// Static, so one list is shared by every instance of this map and by every export until
        /// LoadCodeLists replaces it.
        /// </summary>
        private static List<CodeList> _codeLists;
        public CollInspMap364()
        {
            // Index(0) fixes this column's position instead of giving it a header name like the
            // other columns.
            Map(m => m.Action, true).Index(0);
            Map(m => m.InspID, true).Name("InspID");
            Map(m => m.EventID, true).Name("EventID");
            Map(m => m.EntryName, true).Name("InspItemAccNo");
            Map(m => m.EntryStatus, true).Name("InspStatus").ConvertUsing(ConvertToStatusName);
            Map(m => m.InspDate, true).Name("InspDate");
            Map(m => m.OverallCondID, true).Name("InspOverallCond").ConvertUsing(ConvertOverallCond);
            Map(m => m.OverallValueID, true).Name("InspOverallValue").ConvertUsing(ConvertInspOverallValue);
            Map(m => m.AgeClassID, true).Name("InspAgeClass").ConvertUsing(ConvertInspAgeClass);
            Map(m => m.LifeTimeID, true).Name("InspLifeTime").ConvertUsing(ConvertInspLifeTime);
            Map(m => m.PhysCond, true).Name("InspPhysCond");
            Map(m => m.StructCond, true).Name("InspStructCond");
            Map(m => m.WorkTypeIDs, true).Name("InspWorkTypeCodes").ConvertUsing(ConvertInspWorkTypeCodes);
            Map(m => m.WorkPriority, true).Name("InspWorkPriority");
            Map(m => m.SafetyRisk, true).Name("InspSafetyRisk");
            Map(m => m.Management, true).Name("InspManagement");
            Map(m => m.RootDamage, true).Name("InspRootDamage");
            Map(m => m.StemDamage, true).Name("InspStemDamage");
            Map(m => m.BranchDamage, true).Name("InspBranchDamage");
            Map(m => m.DecayDamage, true).Name("InspDecayDamage");
            Map(m => m.DiseaseDamage, true).Name("InspDiseaseDamage");
            Map(m => m.PestDamage, true).Name("InspPestDamage");
            Map(m => m.Height, true).Name("InspHeight");
            Map(m => m.Trunks, true).Name("InspTrunks");
            Map(m => m.StemDiam, true).Name("InspStemDiam");
            Map(m => m.StemGirth, true).Name("InspStemGirth");
            Map(m => m.CrownN, true).Name("InspCrownN");
            Map(m => m.CrownS, true).Name("InspCrownS");
            Map(m => m.CrownE, true).Name("InspCrownE");
            Map(m => m.CrownW, true).Name("InspCrownW");
            Map(m => m.Comment, true).Name("InspComment");
            Map(m => m.ChangeUuId, true).Name("ChangeUuId");

        }

        /// <summary>
        /// Turns a pipe-delimited list of IDs into comma-separated code values. For example, "3||7"
        /// splits to 3 and 7; if only 3 has a matching code "A", the result is "A".
        /// </summary>
        private string ConvertInspWorkTypeCodes(ExportCollInsp arg)
        {
            if (arg.WorkTypeIDs == null)
            {
                return string.Empty;
            }

            var workTypeCodes = arg.WorkTypeIDs.Split("|".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            var workCodeNames = new List<string>();

            // A piece that is not an integer makes Convert.ToInt32 throw, which stops the row from
            // being written.
            foreach (var id in workTypeCodes.Select(x => Convert.ToInt32(x)))
            {
                var code = _codeLists.FirstOrDefault(c => c.CodeID == id);
                // IDs with no matching code are dropped without notice rather than written as
                // blanks.
                if (code != null)
                {
                    workCodeNames.Add(code.CodeValue);
                }
            }

            return string.Join(",", workCodeNames) ?? "";
        }

        /// <summary>
        /// Returns the code value for the ID, or an empty cell when no code has that ID. The three
        /// converters below follow the same pattern.
        /// </summary>
        private string ConvertInspLifeTime(ExportCollInsp arg)
        {
            var code = _codeLists.FirstOrDefault(c => c.CodeID == arg.LifeTimeID);
            return (code == null) ? string.Empty : code.CodeValue; ;
        }
        private string ConvertInspAgeClass(ExportCollInsp arg)
        {
            var code = _codeLists.FirstOrDefault(c => c.CodeID == arg.AgeClassID);
            return (code == null) ? string.Empty : code.CodeValue; ;
        }
        private string ConvertInspOverallValue(ExportCollInsp arg)
        {
            var code = _codeLists.FirstOrDefault(c => c.CodeID == arg.OverallValueID);
            return (code == null) ? string.Empty : code.CodeValue; ;
        }
        private string ConvertOverallCond(ExportCollInsp arg)
        {
            var code = _codeLists.FirstOrDefault(c => c.CodeID == arg.OverallCondID);
            return (code == null) ? string.Empty : code.CodeValue;
        }
        /// <summary>
        /// Casts the stored number to EventEntryStatus and writes the constant's name. Enum.GetName
        /// returns null for a number that matches no constant.
        /// </summary>
        private string ConvertToStatusName(ExportCollInsp arg)
        {
            if (arg.EntryStatus != null)
            {
                var status = (EventEntryStatus)(int)arg.EntryStatus;
                return Enum.GetName(status.GetType(), status);
            }
            return string.Empty;

        }

        /// <summary>
        /// Replaces the shared list that every converter searches, so it must be called before rows
        /// are written.
        /// </summary>
        public static void LoadCodeLists(List<CodeList> codeLists)
        {
            _codeLists = codeLists;
        }
    }
}
