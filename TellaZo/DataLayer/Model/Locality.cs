/*
 * Entity describing one locality: country, ocean, two division levels, free text, an altitude
 * range, coordinates, an external reference, a comment and registration and modification stamps.
 * Each property is a thin wrapper over a private field. Every setter passes that field by
 * reference to SetProperty, inherited from NotifiedEntityBase, so all writes go through the base
 * class.
 */
using System;

namespace TellaZo.DataLayer.Model
{
  public class Locality : NotifiedEntityBase
  {
    private int _locID;
    private string _localityFull;
    private string _countryCode;
    private int? _oceanID;

    // State/Province etc.
    private int? _div1ID;
    private string _div1Name;

    // County/District etc.
    private int? _div2ID;
    private string _div2Name;

    private string _localityText;
    /// <summary>
    /// Both altitude bounds are nullable shorts, so either end can be missing on its own, and
    /// values outside -32768 to 32767 cannot be held.
    /// </summary>
    private short? _altitudeFrom;
    private short? _altitudeTo;
    private string _altitudeUnit;
    private int? _geoDatum;
    private string _coordSource;
    private int? _coordFormat;
    /// <summary>
    /// CoordOrgX and CoordOrgY are kept as strings, separate from the numeric CoordLatDD and
    /// CoordLongDD; nothing in this class keeps the two forms in step.
    /// </summary>
    private string _coordOrgX;
    private string _coordOrgY;
    private bool? _coordOk;
    private float? _coordPrecision;
    private float? _coordTrueness;
    private double? _coordLatDD;
    private double? _coordLongDD;
    private string _externalRef;
    private string _comment;
    private string _regInit;
    /// <summary>
    /// The registration and modification dates are not nullable, so an entity whose dates were
    /// never set holds DateTime.MinValue.
    /// </summary>
    private DateTime _regDate;
    private string _modInit;
    private DateTime _modDate;
    private UpdateKind? _updateKind;
    /// <summary>
    /// This field backs BriefcaseID even though it is spelled differently.
    /// </summary>
    private int? _breifcaseID;

    /// <summary>
    /// The getters return the field unchanged, and each setter hands the field by reference to
    /// SetProperty instead of assigning it directly.
    /// </summary>
    public int LocID { get => _locID; set => SetProperty(ref _locID, value); }
    public string LocalityFull { get => _localityFull; set => SetProperty(ref _localityFull, value); }
    public string CountryCode { get => _countryCode; set => SetProperty(ref _countryCode, value); }
    public int? OceanID { get => _oceanID; set => SetProperty(ref _oceanID, value); }
    public int? Div1ID { get => _div1ID; set => SetProperty(ref _div1ID, value); }
    public string Div1Name { get => _div1Name; set => SetProperty(ref _div1Name, value); }
    public int? Div2ID { get => _div2ID; set => SetProperty(ref _div2ID, value); }
    public string Div2Name { get => _div2Name; set => SetProperty(ref _div2Name, value); }
    public string LocalityText { get => _localityText; set => SetProperty(ref _localityText, value); }
    public short? AltitudeFrom { get => _altitudeFrom; set => SetProperty(ref _altitudeFrom, value); }
    public short? AltitudeTo { get => _altitudeTo; set => SetProperty(ref _altitudeTo, value); }
    public string AltitudeUnit { get => _altitudeUnit; set => SetProperty(ref _altitudeUnit, value); }
    public int? GeoDatum { get => _geoDatum; set => SetProperty(ref _geoDatum, value); }
    public string CoordSource { get => _coordSource; set => SetProperty(ref _coordSource, value); }
    public int? CoordFormat { get => _coordFormat; set => SetProperty(ref _coordFormat, value); }
    public string CoordOrgX { get => _coordOrgX; set => SetProperty(ref _coordOrgX, value); }
    public string CoordOrgY { get => _coordOrgY; set => SetProperty(ref _coordOrgY, value); }
    public bool? CoordOk { get => _coordOk; set => SetProperty(ref _coordOk, value); }
    public float? CoordPrecision { get => _coordPrecision; set => SetProperty(ref _coordPrecision, value); }
    public float? CoordTrueness { get => _coordTrueness; set => SetProperty(ref _coordTrueness, value); }

    /// <summary>
    /// Decimal latitude and longitude are nullable doubles, so a locality with no coordinates has
    /// both set to null, not to 0.
    /// </summary>
    public double? CoordLatDD { get => _coordLatDD; set => SetProperty(ref _coordLatDD, value); }
    public double? CoordLongDD { get => _coordLongDD; set => SetProperty(ref _coordLongDD, value); }

    public string ExternalRef { get => _externalRef; set => SetProperty(ref _externalRef, value); }
    public string Comment { get => _comment; set => SetProperty(ref _comment, value); }
    public string RegInit { get => _regInit; set => SetProperty(ref _regInit, value); }
    public DateTime RegDate { get => _regDate; set => SetProperty(ref _regDate, value); }
    public string ModInit { get => _modInit; set => SetProperty(ref _modInit, value); }
    public DateTime ModDate { get => _modDate; set => SetProperty(ref _modDate, value); }

    /// <summary>
    /// Both are nullable, so a locality that has never had them set reports null for each.
    /// </summary>
    public UpdateKind? UpdateKind { get => _updateKind; set => SetProperty(ref _updateKind, value); }
    public int? BriefcaseID { get => _breifcaseID; set => SetProperty(ref _breifcaseID, value); }
  }
}
