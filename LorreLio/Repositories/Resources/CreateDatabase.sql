-- Schema of the V4 (Iris) handheld file, also the V1 file of the change conversion: the tables
-- and columns that the repositories write, the columns the handheld fills (UpdateKind, BriefcaseID,
-- ItemConditionText) and that the conversion writes, and the tables and views it drops again.
-- IDENTITY is turned into AUTOINCREMENT when the script runs.

CREATE TABLE Briefcase (
    BriefcaseUuid TEXT,
    BriefcaseID INTEGER,
    CollID INTEGER,
    Status INTEGER,
    ModInit TEXT,
    ModDate DATETIME,
    RegInit TEXT,
    RegDate DATETIME
);

CREATE TABLE CodeList (
    CodeID INTEGER PRIMARY KEY,
    CodeListTypeID INTEGER,
    CodeValue TEXT,
    CodeName TEXT,
    IsDefault BOOLEAN,
    SortSeq INTEGER
);

CREATE TABLE CollEventEntry (
    EventEntryID INTEGER PRIMARY KEY,
    EventID INTEGER,
    EntryKind INTEGER,
    EntryName TEXT,
    ObjectID INTEGER,
    ItemID INTEGER,
    TaxonID INTEGER,
    PlaceID INTEGER,
    EntryStatus INTEGER,
    EntryStatusDate TEXT,
    EntryInfo1 TEXT,
    EntryInfo2 TEXT,
    Comment TEXT,
    ImageFull BLOB,
    SortSeq INTEGER,
    RegInit TEXT,
    RegDate DATETIME,
    ModInit TEXT,
    ModDate DATETIME,
    AccessionUuid TEXT,
    MaterialUuid TEXT,
    UpdateKind INTEGER,
    BriefcaseID INTEGER
);

CREATE TABLE CollEvent (
    EventID INTEGER PRIMARY KEY,
    EventKind INTEGER,
    EventNo INTEGER,
    EventName TEXT,
    EventNameFull TEXT,
    EventTypeID INTEGER,
    EventStatus INTEGER,
    EventStatusDate TEXT,
    EventEntryKind INTEGER,
    Descr TEXT,
    Priority INTEGER,
    OwnerInit TEXT,
    ExpCost NUMERIC,
    ActCost NUMERIC,
    StartDate TEXT,
    EndDate TEXT,
    Comment TEXT,
    RegInit TEXT,
    RegDate DATETIME,
    ModInit TEXT,
    ModDate DATETIME,
    AppEntityUuid TEXT,
    UpdateKind INTEGER,
    BriefcaseID INTEGER
);

CREATE TABLE CollInsp (
    InspID INTEGER PRIMARY KEY,
    EventID INTEGER,
    EntryKind INTEGER,
    EntryName TEXT,
    ObjectID INTEGER,
    ItemID INTEGER,
    EntryStatus INTEGER,
    EntryStatusDate TEXT,
    EntryInfo1 TEXT,
    EntryInfo2 TEXT,
    InspDate TEXT,
    OverallCondID INTEGER,
    OverallValueID INTEGER,
    AgeClassID INTEGER,
    LifeTimeID INTEGER,
    PhysCond INTEGER,
    StructCond INTEGER,
    WorkTypeIDs TEXT,
    WorkPriority INTEGER,
    SafetyRisk INTEGER,
    Management TEXT,
    RootDamage INTEGER,
    StemDamage INTEGER,
    BranchDamage INTEGER,
    DecayDamage INTEGER,
    DiseaseDamage INTEGER,
    PestDamage INTEGER,
    Height NUMERIC,
    Trunks INTEGER,
    StemDiam NUMERIC,
    StemGirth NUMERIC,
    CrownN NUMERIC,
    CrownS NUMERIC,
    CrownE NUMERIC,
    CrownW NUMERIC,
    Comment TEXT,
    SortSeq INTEGER,
    RegInit TEXT,
    RegDate DATETIME,
    ModInit TEXT,
    ModDate DATETIME,
    RiskOfDamage INTEGER,
    RiskTargetOccupancy INTEGER,
    RiskScore INTEGER,
    RiskComment TEXT,
    AccessionUuid TEXT,
    MaterialUuid TEXT,
    UpdateKind INTEGER,
    BriefcaseID INTEGER
);

CREATE TABLE CollItem (
    ItemId INTEGER PRIMARY KEY,
    ItemIdMain INTEGER,
    ItemTypeID INTEGER,
    ObjectId INTEGER,
    ItemNo INTEGER,
    ItemAccNoFull TEXT,
    PlaceId INTEGER,
    PlaceRef TEXT,
    PlaceSubRef TEXT,
    ItemConsNo TEXT,
    ExternalRef TEXT,
    StorageNo TEXT,
    StatusId INTEGER,
    StatusDate TEXT,
    StatusPerson TEXT,
    SpecimenCount TEXT,
    LabelTypeID INTEGER,
    LabelCount INTEGER,
    LabelStatusID INTEGER,
    LabelTypeID2 INTEGER,
    LabelCount2 INTEGER,
    LabelStatusID2 INTEGER,
    MapCoordX REAL,
    MapCoordY REAL,
    CoordLatDD REAL,
    CoordLongDD REAL,
    Altitude NUMERIC,
    CoordPrecision NUMERIC,
    RestrictID INTEGER,
    Comment TEXT,
    Height NUMERIC,
    Trunks INTEGER,
    StemDiam NUMERIC,
    StemGirth NUMERIC,
    CrownN NUMERIC,
    CrownS NUMERIC,
    CrownE NUMERIC,
    CrownW NUMERIC,
    Condition INTEGER,
    PropEnvironment TEXT,
    PropTreatment TEXT,
    PropMedium TEXT,
    PropContainer TEXT,
    PropDuration TEXT,
    PropMaterial TEXT,
    PropQuantity TEXT,
    PropFailure TEXT,
    PropComment TEXT,
    RegInit TEXT,
    RegDate DATETIME,
    ModInit TEXT,
    ModDate DATETIME,
    CosLat REAL,
    SinLat REAL,
    CosLong REAL,
    SinLong REAL,
    ItemConditionText TEXT,
    Content TEXT,
    ItemUuid TEXT,
    AppEntityUuid TEXT,
    UpdateKind INTEGER,
    BriefcaseID INTEGER
);

CREATE TABLE CollLocation (
    PlaceId INTEGER PRIMARY KEY,
    PlaceIdParent INTEGER,
    PlaceCode TEXT,
    PlaceName TEXT,
    PlaceCodeTree TEXT,
    MapCoordX REAL,
    MapCoordY REAL,
    CoordLatDD REAL,
    CoordLongDD REAL,
    ItemTypeID INTEGER,
    PlaceTypeID INTEGER,
    PlaceKindType INTEGER,
    Publish INTEGER,
    Active BOOLEAN,
    CosLat REAL,
    SinLat REAL,
    CosLong REAL,
    SinLong REAL
);

CREATE TABLE CollMap (
    CollMapID INTEGER PRIMARY KEY,
    MapType INTEGER,
    CenterX REAL,
    CenterY REAL,
    CenterLatDD REAL,
    CenterLongDD REAL,
    DefaultZoom INTEGER,
    MarkerTypeItem INTEGER,
    MarkerTypeLoc INTEGER,
    GeoDatum INTEGER,
    CoordFormat INTEGER,
    CoordPrefix TEXT,
    UseAzimDist INTEGER
);

CREATE TABLE CollObject (
    ObjectId INTEGER PRIMARY KEY,
    CollID INTEGER,
    TaxonId INTEGER,
    AccNoFull TEXT,
    AccYear TEXT,
    AccNo INTEGER,
    AccTypeID INTEGER,
    DetTypeID INTEGER,
    DetLevelID INTEGER,
    DetDate TEXT,
    DetPerson TEXT,
    DetComment TEXT,
    LocID INTEGER,
    Habitat TEXT,
    Aspect TEXT,
    Slope TEXT,
    OriginName TEXT,
    OriginRef TEXT,
    Collector TEXT,
    CollDate TEXT,
    CollNo TEXT,
    CollDescr TEXT,
    ProvenanceID INTEGER,
    PropHistID INTEGER,
    SpecCount TEXT,
    MatTypeID INTEGER,
    SexTypeID INTEGER,
    RestrictID INTEGER,
    Comment TEXT,
    RegInit TEXT,
    RegDate DATETIME,
    ModInit TEXT,
    ModDate DATETIME,
    CollDateEnd TEXT,
    AccUuId TEXT,
    UpdateKind INTEGER,
    BriefcaseID INTEGER
);

CREATE TABLE Collection (
    CollId INTEGER PRIMARY KEY,
    CollCode TEXT,
    CollUuid TEXT,
    CollName TEXT,
    AccNoType INTEGER,
    AccNoFormat TEXT,
    ObjectNoFormat TEXT,
    ItemNoFormat TEXT,
    CollMapID INTEGER,
    CollType INTEGER,
    ItemTypes TEXT,
    MeasureUnit INTEGER
);

CREATE TABLE Country1Div (
    Div1ID INTEGER PRIMARY KEY,
    CountryCode TEXT,
    Div1Code TEXT,
    Div1Name TEXT
);

CREATE TABLE Country2Div (
    Div2ID INTEGER PRIMARY KEY,
    Div1ID INTEGER,
    Div2Code TEXT,
    Div2Name TEXT
);

CREATE TABLE Country (
    CountryCode TEXT,
    CountryCode2 TEXT,
    CountryNo TEXT,
    CountryName TEXT,
    LocalName TEXT,
    ContinentID TEXT
);

CREATE TABLE Image (
    ImageID INTEGER PRIMARY KEY,
    ObjectID INTEGER,
    ItemID INTEGER,
    TaxonID INTEGER,
    ImageType TEXT,
    StatusType INTEGER,
    ImageFull BLOB,
    ImageThumb BLOB,
    Origin TEXT,
    Provider TEXT,
    ImageSizePix INTEGER,
    ImageSizeByte INTEGER,
    ImageDate TEXT,
    Comment TEXT,
    RegInit TEXT,
    RegDate DATETIME,
    ModInit TEXT,
    ModDate DATETIME,
    UpdateKind INTEGER,
    BriefcaseID INTEGER
);

CREATE TABLE Institution (
    InstID INTEGER PRIMARY KEY,
    InstUuid TEXT,
    InstCode TEXT,
    InstName TEXT,
    Address TEXT,
    PostOffice TEXT,
    CountryCode TEXT,
    ContactPersInit TEXT,
    EMail TEXT,
    WebSiteUrl TEXT,
    Comment TEXT
);

CREATE TABLE ItemStatus (
    StatusId INTEGER PRIMARY KEY,
    ItemTypeID INTEGER,
    StatusCode TEXT,
    StatusText TEXT,
    StatusType INTEGER,
    StatusContext INTEGER,
    IsDefault BOOLEAN,
    Sortseq INTEGER
);

CREATE TABLE ItemType (
    ItemTypeID INTEGER PRIMARY KEY,
    ItemTypeCode TEXT,
    ItemTypeName TEXT,
    ItemKindType INTEGER,
    ItemImage BLOB
);

CREATE TABLE LabelType (
    LabelTypeID INTEGER PRIMARY KEY,
    LabelCode TEXT,
    LabelName TEXT,
    LabelDescr TEXT,
    ItemTypeID INTEGER,
    LabelUsage INTEGER
);

CREATE TABLE MapProvider (
    DbID INTEGER PRIMARY KEY,
    Guid TEXT,
    ProviderType INTEGER,
    ProviderName TEXT,
    ServiceUrl TEXT,
    Layer TEXT,
    Zoom TEXT,
    Bounds TEXT,
    TileFormat TEXT,
    Wkt TEXT,
    BaseDbID INTEGER,
    SortSeq INTEGER,
    Active BOOLEAN
);

CREATE TABLE Personnel (
    PersInit TEXT,
    LogonInit TEXT,
    FullName TEXT,
    Phone TEXT,
    EMail TEXT
);

CREATE TABLE Restriction (
    RestrictID INTEGER PRIMARY KEY,
    RestrictCode TEXT,
    RestrictName TEXT,
    BlockType INTEGER,
    IsDefault BOOLEAN,
    Comment TEXT,
    Publish INTEGER,
    Usage INTEGER
);

CREATE TABLE SelfPopList (
    ColumnName TEXT,
    DropdownValue TEXT,
    SelfPopID INTEGER PRIMARY KEY IDENTITY
);

CREATE TABLE SysConfig (
    SysKey TEXT,
    SysValue TEXT,
    SysDescr TEXT,
    SysAccess INTEGER
);

CREATE TABLE TaxGroup (
    GroupID INTEGER,
    GroupIDParent INTEGER,
    GroupName TEXT,
    SortName TEXT,
    RankID INTEGER
);

CREATE TABLE Taxon (
    TaxonId INTEGER,
    TaxonName TEXT,
    RestrictID INTEGER,
    GroupId INTEGER,
    GroupIDParent INTEGER,
    SortName TEXT
);

CREATE TABLE UserAuth (
    PersInit TEXT,
    FullName TEXT,
    Password TEXT
);

CREATE TABLE UserRoleAuth (
    PersInit TEXT,
    CollID INTEGER,
    Module INTEGER,
    AccLevel INTEGER,
    ValidFrom DATETIME,
    ValidTo DATETIME
);

CREATE TABLE Locality (
    LocID INTEGER PRIMARY KEY,
    LocalityFull TEXT,
    CountryCode TEXT,
    OceanID INTEGER,
    Div1ID INTEGER,
    Div1Name TEXT,
    Div2ID INTEGER,
    Div2Name TEXT,
    LocalityText TEXT,
    AltitudeFrom INTEGER,
    AltitudeTo INTEGER,
    AltitudeUnit TEXT,
    GeoDatum INTEGER,
    CoordSource TEXT,
    CoordFormat INTEGER,
    CoordOrgX TEXT,
    CoordOrgY TEXT,
    CoordOk BOOLEAN,
    CoordPrecision REAL,
    CoordTrueness REAL,
    CoordLatDD REAL,
    CoordLongDD REAL,
    ExternalRef TEXT,
    Comment TEXT,
    RegInit TEXT,
    RegDate DATETIME,
    ModInit TEXT,
    ModDate DATETIME,
    UpdateKind INTEGER,
    BriefcaseID INTEGER
);

CREATE TABLE User (
    PersInit TEXT,
    FullName TEXT
);

CREATE TABLE DatabaseVersion (
    VersionId INTEGER PRIMARY KEY IDENTITY,
    AppManagerVersion TEXT,
    HandheldVersion TEXT,
    SchemaVersion TEXT,
    IrisDbVersion TEXT
);

CREATE VIEW CollItem_HH01 AS
SELECT i.*, o.CollID, o.TaxonID, o.AccNoFull
FROM CollItem i INNER JOIN CollObject o ON o.ObjectID = i.ObjectID;

CREATE VIEW CollObject_HH01 AS
SELECT o.ObjectID, i.ItemNo, i.ItemID, i.ItemAccNoFull, t.TaxonName, l.PlaceCode AS Placecode, l.PlaceCodeTree,
    l.PlaceName, i.CoordLatDD, i.CoordLongDD, l.CoordLatDD AS PlaceCoordLatDD, l.CoordLongDD AS PlaceCoordLongDD,
    i.StatusID, i.StatusDate, s.StatusText, i.PlaceID, o.TaxonID, t.GroupID, t.GroupIDParent, i.ItemTypeID,
    s.StatusType, o.CollID, i.CosLat, i.SinLat, i.CosLong, i.SinLong, i.PlaceRef,
    i.UpdateKind AS CollItemUpdateKind, o.UpdateKind AS CollObjectUpdateKind
FROM CollObject o
    LEFT JOIN CollItem i ON i.ObjectID = o.ObjectID
    LEFT JOIN Taxon t ON t.TaxonID = o.TaxonID
    LEFT JOIN CollLocation l ON l.PlaceID = i.PlaceID
    LEFT JOIN ItemStatus s ON s.StatusID = i.StatusID;