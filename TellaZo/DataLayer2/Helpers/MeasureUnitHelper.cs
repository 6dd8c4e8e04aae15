/*
 * Translates between the MeasureUnitType enum and its short text codes m, fd and ft, in both
 * directions.
 */
using System;

namespace TellaZo.DataLayer2.Helpers
{
    public static class MeasureUnitHelper
    {
        public static string ConvertToString(MeasureUnitType measureUnit)
        {
    
            switch (measureUnit)
            {
                case MeasureUnitType.Meter: return "m";
                case MeasureUnitType.Foot_decimal: return "fd";
                case MeasureUnitType.Foot_inch: return "ft";
                default:
                    // Throws for any value outside the three members, including an int cast
                    // through the overload below.
                    throw new ArgumentOutOfRangeException(nameof(measureUnit), measureUnit, null);
            }
        }
        
        public static string ConvertToString(int measureUnit)
        {
            return ConvertToString((MeasureUnitType)measureUnit);
        }

        public static MeasureUnitType ConvertToEnum(string measureUnit)
        {
            // Matching is case-sensitive, so "M" or null throws ArgumentOutOfRangeException.
            switch (measureUnit)
            {
                case "m": return MeasureUnitType.Meter;
                case "fd": return MeasureUnitType.Foot_decimal;
                case "ft": return MeasureUnitType.Foot_inch;
                default:
                    throw new ArgumentOutOfRangeException(nameof(measureUnit), measureUnit, null);
            }
        }
    }
}
