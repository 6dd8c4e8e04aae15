/*
 * A plain container of lists with no logic: the propagation and location-reference properties hold
 * SelfPopList entries, while location names, statuses, conditions and the two label type and
 * status pairs hold strings.
 */
using TellaZo.DataLayer.Model;
using System.Collections.Generic;

namespace LorreLio.Repositories
{
    public class BarcodeLists
    {
        /// <summary>
        /// Nothing here initialises the lists, so each property is null until a caller assigns it.
        /// </summary>
        public List<SelfPopList> Propagule { get; set; }
        public List<SelfPopList> PropTreatment { get; set; }
        public List<SelfPopList> PropEnvironment { get; set; }
        public List<SelfPopList> PropMedium { get; set; }
        public List<SelfPopList> PropContainer { get; set; }
        public List<string> ItemLocationName { get; set; }
        public List<string> ItemLocation { get; set; }
        public List<SelfPopList> ItemLocationRef { get; set; }
        public List<SelfPopList> ItemLocationSubRef { get; set; }
        public List<string> ItemStatus { get; set; }
        public List<string> ItemCondition { get; set; }
        public List<string> ItemLabelType1 { get; set; }
        public List<string> ItemLabelType2 { get; set; }
        public List<string> ItemLabelStatus1 { get; set; }
        public List<string> ItemLabelStatus2 { get; set; }

    }
}
