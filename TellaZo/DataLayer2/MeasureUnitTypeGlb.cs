/*
 * Defines integer-backed enums for measurement units, status groups, damage risk and target
 * occupancy levels.
 */
namespace TellaZo.DataLayer2
{
    /// <summary>
    /// These must match exactly with the database seed values
    /// </summary>
    public enum MeasureUnitType
    {
        /// <summary>
        /// Numbering starts at 1, so a default-initialised value of 0 names no unit.
        /// </summary>
        Meter = 1,
        Foot_decimal = 2,
        Foot_inch = 3
    }

    public enum StatusTypeGroup
    {
        All = 0,
        Active = 1,
        NotExisting = 2,
        Unknown = 3
    }

    public enum RiskOfDamage
    {
        None = 0,
        Low = 1,
        Medium = 2,
        High = 3,
        Serious = 4
    }

    public enum RiskTargetOccupancy
    {
        None = 0,
        Intermittent = 1,
        Frequent = 2,
        Constant = 3,
    }
}
