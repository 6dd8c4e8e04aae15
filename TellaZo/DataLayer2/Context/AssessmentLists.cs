/*
 * Holds nine lists, one per assessment-related model type, as settable properties with no logic
 * and no initial values. Each list stays null until a caller assigns it, so readers must check for
 * null before iterating.
 */
using System.Collections.Generic;

using Microsoft.EntityFrameworkCore;

using TellaZo.DataLayer2.Model;

namespace TellaZo.DataLayer2.Context
{
    public class AssessmentLists
    {
        public List<RetentionCategory> RetentionCategories { get; set; }
        public List<AmenityClass> AmenityClasses { get; set; }
        public List<AgeClass> AgeClasses { get; set; }
        public List<UsefulLifeExpectancy> UsefulLifeExpectancies { get; set; }
        public List<AssessmentCondition> AssessmentConditions { get; set; }
        public List<RiskPotential> RiskPotentials { get; set; }
        public List<DamageExtent> DamageExtents { get; set; }
        public List<OccupancyFrequency> OccupancyFrequencies { get; set; }
        public List<AssessmentWorkType> AssessmentWorkTypes { get; set; }
    }
}
