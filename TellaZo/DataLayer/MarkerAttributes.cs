using System;

namespace TellaZo.DataLayer
{
    // Markers on enum members; they carry no data and nothing reads them yet.

    /// <summary>An access level that is one part of the combined levels.</summary>
    public class AccessLevelPartAttribute : Attribute { }

    /// <summary>A code list shared by all item types.</summary>
    public class CommonCodeAttribute : Attribute { }

    /// <summary>A code list kept per item type.</summary>
    public class ItemCodeAttribute : Attribute { }

    public class GlobalMapAttribute : Attribute { }

    public class LocalMapAttribute : Attribute { }

    public class PublicEntryAttribute : Attribute { }

    public class TrailEntryAttribute : Attribute { }

    /// <summary>Used with living collections.</summary>
    public class LivingAttribute : Attribute { }

    /// <summary>Used with preserved collections.</summary>
    public class PreservedAttribute : Attribute { }
}
