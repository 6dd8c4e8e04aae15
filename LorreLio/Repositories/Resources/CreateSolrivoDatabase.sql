-- Schema of the V5 (Solrivo) handheld file: one table per class that BriefcaseDataRepoV2 writes,
-- its public properties as columns, and the DatabaseVersion row.

CREATE TABLE AccessRole (
    accessRoleUuid GUID,
    accessRoleName TEXT
);

CREATE TABLE AccessionApp (
    accessionUuid GUID,
    collectionUuid GUID,
    collectionSiteUuid GUID,
    taxonUuid GUID,
    identificationQualifierCode TEXT,
    accessionNumber TEXT,
    alternativeAccessionNumber INTEGER,
    accessionDate DATETIME,
    accessionDateTo DATETIME,
    geographicLocationUuid GUID,
    collectionHabitat TEXT,
    collectionProperties TEXT,
    otherCatalogNumbers TEXT,
    donorDetails TEXT,
    provenanceCategoryCode TEXT,
    propagationHistoryUuid GUID,
    collectionRecordedBy TEXT,
    collectionDate DATETIME,
    collectionDateTo DATETIME,
    collectionRecordNumber TEXT,
    individualCount TEXT,
    accessionMaterialTypeUuid GUID,
    sexCode TEXT,
    notes TEXT,
    staffTeamUuid GUID,
    localityDigest TEXT,
    identifiedBy TEXT,
    identifiedDate DATETIME,
    identifiedDateTo DATETIME,
    identificationRemarks TEXT,
    identificationVerificationStatusCode TEXT,
    significanceRankUuid GUID,
    insertedBy TEXT,
    insertedUTC DATETIME,
    changedBy TEXT,
    changedUTC DATETIME,
    updateKind INTEGER
);

CREATE TABLE AccessionMaterialApp (
    materialUuid GUID,
    accessionUuid GUID,
    materialGroupUuid GUID,
    materialQualifier TEXT,
    materialNumber TEXT,
    collectionLocationUuid GUID,
    locationReference TEXT,
    locationSecondaryReference TEXT,
    statusUuid GUID,
    statusDate DATETIME,
    statusDateTo DATETIME,
    statusRecordedBy TEXT,
    permitUuid GUID,
    quantityAvailable TEXT,
    quantityReceived TEXT,
    originalCoordX REAL,
    originalCoordY REAL,
    decimalLatitude REAL,
    decimalLongitude REAL,
    sinDecimalLatitude REAL,
    cosDecimalLatitude REAL,
    sinDecimalLongitude REAL,
    cosDecimalLongitude REAL,
    externalReferenceNumber TEXT,
    alternativeMaterialNumber TEXT,
    conditionCode TEXT,
    notes TEXT,
    height NUMERIC,
    numberOfTrunks INTEGER,
    diameter NUMERIC,
    girth NUMERIC,
    altitude NUMERIC,
    crownSizeNorth NUMERIC,
    crownSizeSouth NUMERIC,
    crownSizeEast NUMERIC,
    crownSizeWest NUMERIC,
    environment TEXT,
    treatment TEXT,
    medium TEXT,
    containerType TEXT,
    treatmentDuration TEXT,
    propagule TEXT,
    treatmentNote TEXT,
    labelTypeUuid GUID,
    labelStatusUuid GUID,
    labelQuantity INTEGER,
    labelTypeUuid2 GUID,
    labelStatusUuid2 GUID,
    labelQuantity2 INTEGER,
    materialContent TEXT,
    insertedBy TEXT,
    insertedUTC DATETIME,
    changedBy TEXT,
    changedUTC DATETIME,
    updateKind INTEGER
);

CREATE TABLE AccessionMaterialType (
    accessionMaterialTypeUuid GUID,
    shortCode TEXT,
    name TEXT
);

CREATE TABLE AgeClass (
    ageClassUuid GUID,
    shortCode TEXT,
    name TEXT
);

CREATE TABLE AmenityClass (
    amenityClassUuid GUID,
    shortCode TEXT,
    name TEXT
);

CREATE TABLE Assessment (
    assessmentUuid GUID,
    collectionSiteUuid GUID,
    assessmentTypeUuid GUID,
    assessmentEntryType INTEGER,
    number INTEGER,
    title TEXT,
    status INTEGER,
    statusChangedDate DATETIME,
    priority INTEGER,
    description TEXT,
    notes TEXT,
    requestedBy TEXT,
    assignedTo TEXT,
    externalResourceContactUuid GUID,
    approvedBy TEXT,
    startDate DATETIME,
    finishDate DATETIME,
    sort INTEGER,
    insertedBy TEXT,
    insertedUTC DATETIME,
    changedBy TEXT,
    changedUTC DATETIME,
    updateKind INTEGER
);

CREATE TABLE AssessmentCondition (
    assessmentConditionUuid GUID,
    shortCode TEXT,
    name TEXT
);

CREATE TABLE AssessmentEntry (
    assessmentEntryUuid GUID,
    assessmentUuid GUID,
    assessmentEntryType INTEGER,
    accessionUuid GUID,
    materialUuid GUID,
    assessmentDate DATETIME,
    assessmentDateTo DATETIME,
    title TEXT,
    assessedAsScientificName TEXT,
    assessedInCollectionLocation TEXT,
    status INTEGER,
    statusChangedDate DATETIME,
    followUpBy DATETIME,
    retentionCategoryUuid GUID,
    amenityClassUuid GUID,
    ageClassUuid GUID,
    safeUsefulLifeExpectancyUuid GUID,
    physicalConditionUuid GUID,
    structuralConditionUuid GUID,
    unitOfMeasurement TEXT,
    height NUMERIC,
    numberOfTrunks INTEGER,
    diameter NUMERIC,
    diameterMeasurementLocation TEXT,
    girth NUMERIC,
    crownSize NUMERIC,
    crownSizeNorth NUMERIC,
    crownSizeSouth NUMERIC,
    crownSizeEast NUMERIC,
    crownSizeWest NUMERIC,
    rootProtectionArea NUMERIC,
    failureRiskPotentialUuid GUID,
    damageRiskPotentialUuid GUID,
    riskOccupancyFrequencyUuid GUID,
    riskScore INTEGER,
    riskNotes TEXT,
    rootDamageExtentUuid GUID,
    stemDamageExtentUuid GUID,
    branchDamageExtentUuid GUID,
    decayDamageExtentUuid GUID,
    diseaseDamageExtentUuid GUID,
    diseaseDescription TEXT,
    pestDamageExtentUuid GUID,
    pestDescription TEXT,
    workRecommendationUuids TEXT,
    workPriority INTEGER,
    workDescription TEXT,
    notes TEXT,
    sort INTEGER,
    insertedBy TEXT,
    insertedUTC DATETIME,
    changedBy TEXT,
    changedUTC DATETIME,
    updateKind INTEGER
);

CREATE TABLE AssessmentWorkType (
    workTypeUuid GUID,
    shortCode TEXT,
    name TEXT
);

CREATE TABLE CollectionLocation (
    collectionLocationUuid GUID,
    collectionSiteUuid GUID,
    shortCode TEXT,
    shortCodePath TEXT,
    name TEXT,
    parentCollectionLocationUuid GUID,
    decimalLatitude REAL,
    decimalLongitude REAL,
    sinDecimalLatitude REAL,
    sinDecimalLongitude REAL,
    cosDecimalLatitude REAL,
    cosDecimalLongitude REAL,
    altitude REAL,
    activeFromUTC DATETIME,
    activeToUTC DATETIME,
    materialGroupUuid GUID
);

CREATE TABLE CollectionOwner (
    ownerUuid GUID,
    consortiumUuid GUID,
    shortCode TEXT,
    name TEXT,
    addressLine1 TEXT,
    addressLine2 TEXT,
    addressLine3 TEXT,
    city TEXT,
    postalcode TEXT,
    cityAndPostalCode TEXT,
    countryCode TEXT,
    website TEXT,
    telephone TEXT,
    email TEXT,
    notes TEXT,
    datasetOwnerUuid GUID
);

CREATE TABLE CollectionSite (
    collectionSiteUuid GUID,
    collectionId TEXT,
    ownerUuid GUID,
    shortCode TEXT,
    name TEXT,
    DefaultUnitOfMeasurement TEXT,
    accessionNumberFormat TEXT,
    materialGroupNames TEXT,
    decimalLatitude REAL,
    decimalLongitude REAL,
    geodeticDatum TEXT,
    coordinatesFormat TEXT,
    defaultZoomLevel REAL,
    datasetUuid GUID
);

CREATE TABLE Country (
    countryCode TEXT,
    countryCodeISO2 TEXT,
    countryCodeISONum TEXT,
    name TEXT,
    continent TEXT
);

CREATE TABLE DamageExtent (
    damageExtentUuid GUID,
    shortCode TEXT,
    name TEXT
);

CREATE TABLE Feature (
    featureUuid GUID,
    collectionSiteUuid GUID,
    featureTypeUuid GUID,
    shortCode TEXT,
    name TEXT,
    decimalLatitude REAL,
    decimalLongitude REAL,
    altitude TEXT,
    activeFromUTC DATETIME,
    activeToUTC DATETIME,
    notes TEXT
);

CREATE TABLE FeatureType (
    featureTypeUuid GUID,
    shortCode TEXT,
    name TEXT
);

CREATE TABLE IdentificationQualifier (
    identificationQualifierCode TEXT,
    name TEXT
);

CREATE TABLE IdentificationVerificationStatus (
    identificationVerificationStatusCode TEXT,
    name TEXT
);

CREATE TABLE LifeStage (
    lifeStageUuid GUID,
    shortCode TEXT,
    name TEXT
);

CREATE TABLE MaterialGroup (
    materialGroupUuid GUID,
    shortCode TEXT,
    name TEXT,
    materialCategory INTEGER
);

CREATE TABLE MaterialLabelStatus (
    labelStatusUuid GUID,
    value TEXT,
    title TEXT
);

CREATE TABLE MaterialLabelType (
    materialLabelTypeUuid GUID,
    materialGroupUuid GUID,
    shortCode TEXT,
    name TEXT,
    description TEXT,
    dataEntrySettings TEXT
);

CREATE TABLE MaterialStatusType (
    statusTypeUuid GUID,
    materialGroupUuid GUID,
    shortCode TEXT,
    name TEXT,
    groupName TEXT,
    namePath TEXT,
    collectionStatus TEXT,
    dataEntrySettings TEXT
);

CREATE TABLE Multimedia (
    multimediaUuid GUID,
    taxonUuid GUID,
    accessionUuid GUID,
    materialUuid GUID,
    dataSourcePrimaryKey TEXT,
    type TEXT,
    format TEXT,
    thumbnail BLOB,
    content BLOB,
    exifData TEXT,
    numberOfBytes INTEGER,
    numberOfPixels INTEGER,
    identifier TEXT,
    description TEXT,
    created DATETIME,
    createdTo DATETIME,
    creator TEXT,
    ranking INTEGER,
    rightsHolder TEXT,
    license TEXT,
    decimalLatitude TEXT,
    decimalLongitude TEXT,
    originalFilename TEXT,
    notes TEXT,
    digitalAssetIdentity TEXT,
    recordStatus TEXT,
    approvedBy TEXT,
    approvedUTC TEXT,
    insertedBy TEXT,
    insertedUTC DATETIME,
    changedBy TEXT,
    changedUTC DATETIME,
    updateKind INTEGER
);

CREATE TABLE OccupancyFrequency (
    occupancyFrequencyUuid GUID,
    shortCode TEXT,
    score INTEGER,
    name TEXT
);

CREATE TABLE Person (
    personUuid GUID,
    initials TEXT,
    username TEXT,
    firstName TEXT,
    lastName TEXT,
    fullName TEXT,
    collectorName TEXT,
    emailWork TEXT,
    emailPrivate TEXT,
    staffTeamUuid GUID,
    passwordHash TEXT,
    activeFromUTC DATETIME,
    activeToUTC DATETIME
);

CREATE TABLE PropagationHistory (
    propagationHistoryUuid GUID,
    shortCode TEXT,
    name TEXT
);

CREATE TABLE ProvenanceCategory (
    provenanceCategoryCode TEXT,
    name TEXT,
    isDefault BOOLEAN
);

CREATE TABLE RetentionCategory (
    retentionCategoryUuid GUID,
    shortCode TEXT,
    name TEXT
);

CREATE TABLE RiskPotential (
    riskPotentialUuid GUID,
    shortCode TEXT,
    score INTEGER,
    name TEXT
);

CREATE TABLE ScientificNameAcceptedApp (
    taxonUuid GUID,
    scientificName TEXT,
    scientificNameShort TEXT,
    taxonomicGroupUuid GUID,
    parentTaxonomicGroupUuid GUID,
    scientificNameSortable TEXT
);

CREATE TABLE SelfPopListV2 (
    selfPopId INTEGER,
    columnName TEXT,
    dropDownValue TEXT
);

CREATE TABLE Sex (
    sexCode TEXT,
    name TEXT
);

CREATE TABLE SignificanceRank (
    significanceRankUuid GUID,
    shortCode TEXT,
    name TEXT,
    dataSharingRestrictions TEXT,
    target TEXT,
    significanceWeight TEXT
);

CREATE TABLE StaffTeam (
    staffTeamUuid GUID,
    shortCode TEXT,
    name TEXT
);

CREATE TABLE TaxonomicGroup (
    taxonomicGroupUuid GUID,
    taxonomicRankCode TEXT,
    name TEXT,
    nameShort TEXT,
    nameAuthorship TEXT,
    namePath TEXT,
    nameSortable TEXT,
    parentTaxonomicGroupUuid GUID
);

CREATE TABLE Ticket (
    ticketUuid GUID,
    collectionSiteUuid GUID,
    ticketTypeUuid GUID,
    ticketEntryType INTEGER,
    number INTEGER,
    title TEXT,
    status INTEGER,
    statusChangedDate DATETIME,
    priority INTEGER,
    description TEXT,
    notes TEXT,
    requestedBy TEXT,
    assignedTo TEXT,
    externalResourceContactUuid GUID,
    approvedBy TEXT,
    startDate DATETIME,
    finishDate DATETIME,
    sort INTEGER,
    insertedBy TEXT,
    insertedUTC DATETIME,
    changedBy TEXT,
    changedUTC DATETIME,
    updateKind INTEGER
);

CREATE TABLE TicketEntry (
    ticketEntryUuid GUID,
    ticketUuid GUID,
    ticketEntryType INTEGER,
    status INTEGER,
    statusChangedDate DATETIME,
    title TEXT,
    subtitle TEXT,
    detail TEXT,
    entryNumber INTEGER,
    accessionUuid GUID,
    materialUuid GUID,
    taxonUuid GUID,
    collectionLocationUuid GUID,
    labelUuid GUID,
    notes TEXT,
    sort INTEGER,
    insertedBy TEXT,
    insertedUTC DATETIME,
    changedBy TEXT,
    changedUTC DATETIME,
    updateKind INTEGER
);

CREATE TABLE TicketType (
    ticketTypeUuid GUID,
    shortCode TEXT,
    name TEXT
);

CREATE TABLE UsefulLifeExpectancy (
    usefulLifeExpectancyUuid GUID,
    shortCode TEXT,
    name TEXT
);

CREATE TABLE UserAccessRole (
    userAccessRoleUuid GUID,
    personUuid GUID,
    accessRoleUuid GUID,
    collectionSiteUuid GUID,
    activeFromUTC DATETIME,
    activeToUTC DATETIME
);

CREATE TABLE UserRoleAuthV2 (
    userRoleUuid GUID,
    personUuid GUID,
    collectionSiteUuid GUID,
    module INTEGER,
    accessLevel INTEGER,
    validFrom DATETIME,
    validTo DATETIME
);

CREATE TABLE DatabaseVersion (
    VersionId INTEGER PRIMARY KEY IDENTITY,
    AppManagerVersion TEXT,
    HandheldVersion TEXT,
    SchemaVersion TEXT,
    IrisDbVersion TEXT
);