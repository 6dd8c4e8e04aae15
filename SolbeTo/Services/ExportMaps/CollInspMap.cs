/*
 * Defines the CSV column layout for exported inspection rows with CsvHelper. Most columns copy
 * properties directly. Status becomes an enum member name, and the condition, value, age class,
 * lifetime and work-type columns turn stored code IDs into code values. Those lookups read a
 * static code list that LoadCodeLists sets and every instance of the map shares, so it must be
 * loaded before any row is written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorreLio.BusinessLayer.Post.Pocos;

namespace SolbeTo.Services.ExportMaps
{
    public class CollInspMap : CsvHelper.Configuration.ClassMap<ExportCollInsp>
    {
        /// <summary>
        /// Flat list searched by CodeID for every lookup column; it is set only by LoadCodeLists
        /// and stays null until then.
        /// </summary>
        private static List<CodeList> _codeLists;
        public CollInspMap()
        {
            // As in the event entry map, Action sits at index 0 with no header name.
            Map(m => m.Action, true).Index(0,-1);
            Map(m => m.InspID, true).Name("InspID");
            Map(m => m.EventID, true).Name("EventID");
            // The entry name is written under the item accession number header.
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
            Map(m => m.SafetyRisk, true).Name("InspFailureRisk");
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
            Map(m => m.RiskOfDamage, true).Name("InspDamageRisk");
            Map(m => m.RiskTargetOccupancy, true).Name("InspTargetOccupancy");
            Map(m => m.RiskComment, true).Name("InspRiskComment");
            Map(m => m.ChangeUuId, true).Name("ChangeUuId");
        }

        /// <summary>
        /// Splits the pipe-separated ID string, dropping empty pieces, and joins the matching code
        /// values with commas. For "4||9" with only 9 in the list, the cell holds that one code's
        /// value. A null string gives an empty cell, and a piece that is not an integer makes
        /// Convert.ToInt32 throw.
        /// </summary>
        private string ConvertInspWorkTypeCodes(ExportCollInsp arg)
        {
            if (arg.WorkTypeIDs == null)
                return string.Empty;
            var workTypeIDStrings = arg.WorkTypeIDs.Split("|".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            var workTypeList = new List<string>();
            foreach (var id in workTypeIDStrings.Select((x) => Convert.ToInt32(x)))
            {
                // IDs with no matching code are skipped rather than written as blanks.
                var code = _codeLists.FirstOrDefault(c => c.CodeID == id);
                if (code != null)
                    workTypeList.Add(code.CodeValue);
            }

            return string.Join(",", workTypeList) ?? "";
        }

        /// <summary>
        /// The four single-ID converters share one rule: the first code whose CodeID equals the ID
        /// supplies the cell, and no match gives an empty string, so IDs must be unique across all
        /// loaded lists for the intended value to be picked.
        /// </summary>
        private string ConvertInspLifeTime(ExportCollInsp arg)
        {
            var code = _codeLists.FirstOrDefault(c => c.CodeID == arg.LifeTimeID);
            if (code == null)
                return string.Empty;
            return code.CodeValue;
        }

        private string ConvertInspAgeClass(ExportCollInsp arg)
        {
            var code = _codeLists.FirstOrDefault(c => c.CodeID == arg.AgeClassID);
            if (code == null)
                return string.Empty;
            return code.CodeValue;
        }

        private string ConvertInspOverallValue(ExportCollInsp arg)
        {
            var code = _codeLists.FirstOrDefault(c => c.CodeID == arg.OverallValueID);
            if (code == null)
                return string.Empty;
            return code.CodeValue;
        }

        private string ConvertOverallCond(ExportCollInsp arg)
        {
            var code = _codeLists.FirstOrDefault(c => c.CodeID == arg.OverallCondID);
            if (code == null)
                return string.Empty;
            return code.CodeValue;
        }

        /// <summary>
        /// Same conversion as in the event entry map: a null status gives an empty cell.
        /// </summary>
        private string ConvertToStatusName(ExportCollInsp arg)
        {
            if (arg.EntryStatus.HasValue)
            {
                var entryStatus = (TellaZo.DataLayer.EventEntryStatus)arg.EntryStatus.Value;
                return Enum.GetName(typeof(TellaZo.DataLayer.EventEntryStatus), entryStatus);
            }

            return string.Empty;
        }

        /// <summary>
        /// Replaces the shared list for all instances; call it before writing records, since every
        /// lookup converter reads _codeLists.
        /// </summary>
        public static void LoadCodeLists(List<CodeList> codeLists)
        {
            _codeLists = codeLists;
        }
    }
}
