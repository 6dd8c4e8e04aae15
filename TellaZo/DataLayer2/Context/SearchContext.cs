/*
 * Runs read-only searches over two database views through Entity Framework Core, building filters
 * piece by piece with LinqKit. Each public static search opens a context from a path via Get,
 * builds a query and returns a materialized list. Find passes one ExpressionStarter through a
 * fixed chain of helpers in this order: identifier lookup, material number, general field filters,
 * proximity, then status group. Some of these steps return early. Ticket and assessment searches
 * start from raw SQL joins and apply the same predicate on top, and a final in-memory regex pass
 * narrows wildcard material-number searches and rewrites options.MaterialNumber.
 */
using System;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.Threading.Tasks;
using TellaZo.DataLayer2.Views;
using TellaZo.DataLayer2.Helpers;
using System.Linq;
using Microsoft.Extensions.Logging;
using System.Text.RegularExpressions;
using LinqKit;

// ReSharper disable RedundantBoolCompare

namespace TellaZo.DataLayer2.Context
{
    /// <summary>
    /// Context over the accession search views; every query in it uses AsNoTracking, so returned
    /// rows are not tracked for saving.
    /// </summary>
    public class SearchContext : DbContext
    {
        /// <summary>
        /// Static so every context configured in OnConfiguring shares one factory, which sends
        /// Entity Framework log output, such as generated SQL, to the debug output.
        /// </summary>
        public static readonly LoggerFactory MyLoggerFactory = new LoggerFactory(new[] { new Microsoft.Extensions.Logging.Debug.DebugLoggerProvider() });
        public SearchContext(DbContextOptions<SearchContext> options) : base(options)
        {
        }
        /// <summary>
        /// Declares accessionUuid as the key of each view type, which Entity Framework needs in
        /// order to map them as ordinary entity sets.
        /// </summary>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {

            modelBuilder.Entity<AccessionAppChildlessView01>()
                .HasKey(m => new {m.accessionUuid});
            modelBuilder.Entity<AccessionAppSearchView01>()
                .HasKey(m => new { m.accessionUuid });

            base.OnModelCreating(modelBuilder);
        }

        /// <summary>
        /// Builds a context from the options produced for the given path; the returned context
        /// belongs to the caller, who must dispose it.
        /// </summary>
        public static SearchContext Get(string path)
        {

            var ct = new SearchContext(Options<SearchContext>.Get(path));
            return (ct);
        }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            optionsBuilder.UseLoggerFactory(MyLoggerFactory);
        }


        public DbSet<AccessionAppChildlessView01> AccessionAppChildlessView01 { get; set; }
        /// <summary>
        /// A non-empty accession number takes precedence over the taxon and matches as a
        /// case-insensitive substring, e.g. "12" finds "A-0123". Otherwise a non-empty taxon must
        /// equal scientificName ignoring case. With neither given, every qualifying row is
        /// returned. When onlyPendingChanges is set, only rows whose updateKind is Insert or
        /// InsertSaved qualify.
        /// </summary>
        public static async Task<List<AccessionAppChildlessView01>> FindChildlessAccessions(string accessionNumber, bool onlyPendingChanges,
            string taxon, string path)
        {
            // The using block disposes the context once the awaited query has completed.
            using (var context = Get(path))
            {
                if (onlyPendingChanges)
                {
                    if (!string.IsNullOrEmpty(accessionNumber))
                    {
                        // Accession-number branch; the taxon argument is ignored here.
                        var names = await context.AccessionAppChildlessView01.Where(c =>
                                (c.updateKind == (int) UpdateKind.Insert || c.updateKind == (int) UpdateKind.InsertSaved) &&
                                c.accessionNumber.ToUpper().Contains(accessionNumber.ToUpper()))
                            .AsNoTracking()
                            .ToListAsync(); 
                        return names;
                    }
                    if (string.IsNullOrEmpty(taxon))
                    {
                        var names = await context.AccessionAppChildlessView01.Where(c =>
                                (c.updateKind == (int) UpdateKind.Insert || c.updateKind == (int) UpdateKind.InsertSaved))
                            .AsNoTracking()
                            .ToListAsync();
                        return names;
                    }
                    else
                    {
                        var names = await context.AccessionAppChildlessView01.Where(c =>
                            (c.updateKind == (int) UpdateKind.Insert || c.updateKind == (int) UpdateKind.InsertSaved) && c.scientificName.ToUpper() == taxon.ToUpper())
                            .AsNoTracking()
                            .ToListAsync();
                        return names;
                    }
                }
                // Same three-way choice as above, without the pending-changes restriction.
                if (!string.IsNullOrEmpty(accessionNumber))
                {
                    var names = await context.AccessionAppChildlessView01.Where(c =>
                        c.accessionNumber.ToUpper().Contains(accessionNumber.ToUpper()))
                        .AsNoTracking()
                        .ToListAsync();
                    return names;    
                }
                if (string.IsNullOrEmpty(taxon))
                {
                    var names = await context.AccessionAppChildlessView01
                        .AsNoTracking()
                        .ToListAsync();
                    return names;
                }
                else
                {
                    var names = await context.AccessionAppChildlessView01.Where(c => c.scientificName.ToUpper() ==
                        taxon.ToUpper())
                        .AsNoTracking()
                        .ToListAsync();
                    return names;
                }
            }
        }


        public DbSet<AccessionAppSearchView01> AccessionAppSearchView01 { get; set; }

        /// <summary>
        /// Searches the main view. It returns early for an accession or material-qualifier lookup,
        /// and for a material number without wildcards or spaces. Otherwise all remaining filters
        /// are ANDed together, the rows are ordered by material number, and a regex pass narrows
        /// them for wildcard material numbers.
        /// </summary>
        public static async Task<IEnumerable<AccessionAppSearchView01>> Find(SearchParams options, string path)
        {
            var context = Get(path);



            var predicate = PredicateBuilder.New<AccessionAppSearchView01>();

            // An accession UUID or material qualifier identifies rows directly, so when either is
            // set all other options, the status group and the ordering are skipped.
            predicate = AddObjectIdItemNoPredicates(options, predicate, out var objIdItemNoCalled);
            if (objIdItemNoCalled)
            {
                var resultsByObjIdItemNo = await context.AccessionAppSearchView01.Where(predicate)
                    .AsNoTracking()
                    .ToListAsync();
                return resultsByObjIdItemNo;
            }

           
            
            // The material-number condition added here stays in the predicate for every later
            // step.
            predicate = AddAccNoPredicate(options, predicate, out var searchHasWildCard);
            if (!string.IsNullOrEmpty(options.MaterialNumber))
            {
                // Without wildcards the condition is a plain prefix match that needs no regex
                // pass, so the search ends here and the later filters are not applied.
                if (!searchHasWildCard)
                {
                    var resultsByAccNo = await context.AccessionAppSearchView01.Where(predicate)
                        .AsNoTracking()
                        .ToListAsync();
                    return resultsByAccNo;
                }
            }
            predicate = ComposeQuery(options, predicate);

            predicate = AddProximitySearch(options, predicate);

            predicate = AddStatusGroupPredicate(options, predicate);
            // Ticket and assessment searches start from a different row source, so only plain
            // searches query the view directly.
            if (options.Ticket == null && options.Assessment == null)
            {
                // The ordering runs in the database; the later in-memory Where keeps that order.
                var results = context.AccessionAppSearchView01.Where(predicate).OrderBy(r => r.materialNumber).AsNoTracking();
                var returnResult = ApplyRegexToSearchResults(options, results);
                return returnResult;
            }

            // When both Ticket and Assessment are set, Ticket is used.
            var eventSearches = EventSearches(options, context, predicate);
            var eventSearchesResults = ApplyRegexToSearchResults(options, eventSearches);
            return eventSearchesResults;


        }

        /// <summary>
        /// Adds equality conditions for AccessionUuid and MaterialQualifier. The added flag reports
        /// whether at least one was set, and when both are set both must match.
        /// </summary>
        static ExpressionStarter<AccessionAppSearchView01> AddObjectIdItemNoPredicates(SearchParams options, ExpressionStarter<AccessionAppSearchView01> predicate, out bool added)
        {
            added = false;
            if (options.AccessionUuid != null)
            {
                predicate = predicate.And(i => i.accessionUuid.Equals(options.AccessionUuid));
                added = true;
            }
            if (options.MaterialQualifier != null)
            {
                predicate = predicate.And(i => i.materialQualifier.Equals(options.MaterialQualifier));
                added = true;
            }

            return predicate;
        }
        /// <summary>
        /// Adds a material-number condition and reports through searchHasWildCard whether the input
        /// holds a wildcard or a space; both act as term separators. Terms are uppercased and
        /// compared with the uppercased materialNumber. For several terms the condition is an OR of
        /// alternatives, and ApplyRegexToSearchResults later requires the terms in order.
        /// </summary>
        static ExpressionStarter<AccessionAppSearchView01> AddAccNoPredicate(SearchParams options,
            ExpressionStarter<AccessionAppSearchView01> predicate, out bool searchHasWildCard)
        {
            searchHasWildCard = false;
            if (string.IsNullOrEmpty(options.MaterialNumber))
            {
                return predicate;
            }

            searchHasWildCard = options.MaterialNumber.ContainsWildCard() != WildCardUsage.None || options.MaterialNumber.Any(c => c == ' ');
            var orPredicate = PredicateBuilder.New<AccessionAppSearchView01>();

            if (searchHasWildCard)
            {
                // Percent signs become spaces so both separators are handled alike, e.g. "AB%12"
                // becomes "AB 12" and splits into AB and 12. Repeated separators yield empty
                // items, which the lookups below skip.
                var mat = options.MaterialNumber.ToUpper().Replace("%", " ");
                var materialNoItems = mat.Trim().Split(' ');

                // A single term wrapped at both ends, e.g. "%AB%" giving " AB ", becomes one
                // substring match.
                if (mat.StartsWith(" ") == true && mat.EndsWith(" ") == true && mat.Trim().Contains(' ') == false)
                {
                    var clause = materialNoItems.First(e => string.IsNullOrEmpty(e) == false);
                    orPredicate = orPredicate.Or(i => i.materialNumber.ToUpper().Contains(clause));


                    return (predicate.And(orPredicate));
                }


                // A leading separator anchors the first term to the end of the number, e.g. "%AB"
                // gives EndsWith("AB"). With more than one item the code falls through and adds
                // further alternatives.
                if (mat.StartsWith(" "))
                {

                    var clause = materialNoItems.First(e => string.IsNullOrEmpty(e) == false);
                    orPredicate = orPredicate.Or(i => i.materialNumber.ToUpper().EndsWith(clause));


                    if (materialNoItems.Length == 1) return (predicate.And(orPredicate));
                }

                // A trailing separator anchors the last term to the start of the number, e.g.
                // "AB%" gives StartsWith("AB").
                if (mat.EndsWith(" "))
                {
                    var clause = materialNoItems.Last(e => string.IsNullOrEmpty(e) == false);


                    orPredicate = orPredicate.Or(i => i.materialNumber.ToUpper().StartsWith(clause));


                    if (materialNoItems.Length == 1) return (predicate.And(orPredicate));
                }

                // Each non-empty term adds a substring alternative, e.g. "AB 12" matches any
                // number containing AB or 12. The regex pass later keeps only numbers with AB
                // before 12.
                foreach (var item in materialNoItems)
                {
                    if (string.IsNullOrEmpty(item) == false)
                    {
                        orPredicate = orPredicate.Or(i => i.materialNumber.ToUpper().Contains(item));
                    }
                }
            }
            else
            {
                // Without separators the input is a case-insensitive prefix, e.g. "AB1" matches
                // both "AB12" and "ab100".
                orPredicate = orPredicate.Or(i => i.materialNumber.ToUpper().StartsWith(options.MaterialNumber.ToUpper()));
            }

            return (predicate.And(orPredicate));
        }
        /// <summary>
        /// ANDs one condition for each option that is supplied; null or blank options add nothing.
        /// Text fields compare uppercased values, and the location path and reference match as
        /// prefixes.
        /// </summary>
        static ExpressionStarter<AccessionAppSearchView01> ComposeQuery(SearchParams options, ExpressionStarter<AccessionAppSearchView01> predicate)
        {
           

            if (options.CollectionUuid!=null)
            {
                predicate = predicate.And(i => i.collectionUuid.Equals(options.CollectionUuid));
            }
            if (!string.IsNullOrWhiteSpace(options.TaxonName))
            {
                // A taxon containing a wildcard becomes a substring match on the value returned by
                // WithoutWildCard; otherwise it is a prefix match on scientificName.
                predicate = options.TaxonName.ContainsWildCard() != WildCardUsage.None ?
                    predicate.And(i => i.scientificName.ToUpper().Contains(options.TaxonName.ToUpper().WithoutWildCard())) :
                    predicate.And(i => i.scientificName.ToUpper().StartsWith(options.TaxonName.ToUpper()));
            }
            if (options.MaterialGroupUuid!=null)
            {
                predicate = predicate.And(i => i.materialGroupUuid.Equals(options.MaterialGroupUuid));
            }

            if (options.TaxonomicGroupUuid!=null)
            {
                predicate = predicate.And(i => i.taxonomicGroupUuid.Equals(options.TaxonomicGroupUuid));
            }

            if (options.ParentTaxonomicGroupUuid != null)
            {
                predicate = predicate.And(i => i.parentTaxonomicGroupUuid.Equals(options.ParentTaxonomicGroupUuid));
            }

            if (options.TaxonUuid != null)
            {
                predicate = predicate.And(i => i.taxonUuid.Equals(options.TaxonUuid));
            }

            if (options.LocationUuid != null)
            {
                predicate = predicate.And(i => i.collectionLocationUuid.Equals(options.LocationUuid));
            }

            if (!string.IsNullOrWhiteSpace(options.LocationShortCodePath))
            {
                predicate = predicate.And(i =>
                    i.locationShortCodePath.ToUpper().StartsWith(options.LocationShortCodePath.ToUpper()));
            }

            if (!string.IsNullOrWhiteSpace(options.LocationReference))
            {
                predicate = predicate.And(i =>
                    i.locationReference.ToUpper().StartsWith(options.LocationReference.ToUpper()));
            }

            if (options.AccessionUuid!=null)
            {
                predicate = predicate.And(i => i.accessionUuid.Equals(options.AccessionUuid));
            }

            if (options.MaterialUuid!=null)
            {
                predicate = predicate.And(i => i.materialUuid.Equals(options.MaterialUuid));
            }
            // A pending change means the material's update kind is anything other than None.
            if (options.HasPendingChanges)
            {
                predicate = predicate.And(i => i.materialUpdateKind!=UpdateKind.None);
            }
            // A null HasMapCoordinates leaves coordinates unfiltered.
            if (options.HasMapCoordinates!=null)
            {
                predicate = options.HasMapCoordinates == true ? predicate.And(i => i.decimalLatitude != null) : predicate.And(i => i.decimalLongitude == null);
            }
            
            return predicate;
        }

        /// <summary>
        /// Adds a distance test only when the radius, latitude and longitude are all set; otherwise
        /// the predicate is returned unchanged.
        /// </summary>
        static ExpressionStarter<AccessionAppSearchView01> AddProximitySearch(SearchParams options, ExpressionStarter<AccessionAppSearchView01> predicate)
        {

            if (options.SearchWithinRadius!=null)
            {
                if (options.CurrentDecimalLatitude!=null)
                {
                    if (options.CurrentDecimalLongitude!=null)
                    {

                        // The sines and cosines of the current position are computed once here, in
                        // radians, so the database only multiplies them with the view's sine and
                        // cosine columns.
                        double curCosLat = Math.Cos((((double)options.CurrentDecimalLatitude) * Math.PI / 180));
                        double curSinLat = Math.Sin((((double)options.CurrentDecimalLatitude) * Math.PI / 180));
                        double curCosLong = Math.Cos((((double)options.CurrentDecimalLongitude) * Math.PI / 180));
                        double curSinLong = Math.Sin((((double)options.CurrentDecimalLongitude) * Math.PI / 180));
                        var radius = (double)options.SearchWithinRadius;
                        // By the spherical law of cosines, the cosine of the central angle is
                        // sinφ1·sinφ2 + cosφ1·cosφ2·cos(Δλ), where cos(Δλ) expands to cosλ1·cosλ2
                        // + sinλ1·sinλ2. Dividing the radius by 6371000, the Earth's mean radius
                        // in metres, gives the angle limit. Cosine falls as the angle grows, so a
                        // row is inside the radius when its cosine exceeds this value. For
                        // example, 1000 m gives about 0.000157 rad and a limit of about
                        // 0.9999999877.
                        var distance = Math.Cos(radius / 6371000);
                        predicate = predicate.And(i =>
                            (curSinLat * i.sinDecimalLatitude +
                             curCosLat * i.cosDecimalLatitude * (i.cosDecimalLongitude * curCosLong + i.sinDecimalLongitude * curSinLong)) > distance);
                    }
                }
            }
            return predicate;
        }

        /// <summary>
        /// Restricts collectionStatus codes by group. The default group value admits the four codes
        /// C, S, O and D; Active admits C and S, NotExisting only D, and Unknown only O. Any other
        /// group value adds no status condition.
        /// </summary>
        static ExpressionStarter<AccessionAppSearchView01> AddStatusGroupPredicate(SearchParams options, ExpressionStarter<AccessionAppSearchView01> predicate)
        {
            if (options.StatusGroup == default(StatusTypeGroup))
            {
                var orPred = PredicateBuilder.New<AccessionAppSearchView01>();
                orPred = orPred.Or(i => i.collectionStatus.Equals("C"));
                orPred = orPred.Or(i => i.collectionStatus.Equals("S"));
                orPred = orPred.Or(i => i.collectionStatus.Equals("O"));
                orPred = orPred.Or(i => i.collectionStatus.Equals("D"));
                predicate = predicate.And(orPred);
            }
            else
            {
                switch (options.StatusGroup)
                {
                    case StatusTypeGroup.Active:
                        var actPred = PredicateBuilder.New<AccessionAppSearchView01>();
                        actPred = actPred.Or(i => i.collectionStatus.Equals("C"));
                        actPred = actPred.Or(i => i.collectionStatus.Equals("S"));
                        predicate = predicate.And(actPred);
                        break;
                    case StatusTypeGroup.NotExisting:
                        predicate = predicate.And(i => i.collectionStatus.Equals("D"));
                        break;
                    case StatusTypeGroup.Unknown:
                        predicate = predicate.And(i => i.collectionStatus.Equals("O"));
                        break;
                }
            }
            return predicate;

        }

        /// <summary>
        /// Runs in memory over rows already read from the database. It first rewrites
        /// options.MaterialNumber in place, so callers see the collapsed value afterwards.
        /// </summary>
        static List<AccessionAppSearchView01> ApplyRegexToSearchResults(SearchParams options, IEnumerable<AccessionAppSearchView01> results)
        {

            if (!string.IsNullOrEmpty(options.MaterialNumber))
            {
                // Collapses double spaces and doubled percent signs into a single percent sign.
                // The loop repeats because one Replace pass can leave new pairs, e.g. "AB%%%12"
                // needs two passes to become "AB%12".
                while (options.MaterialNumber.Contains("  ") || options.MaterialNumber.Contains("%%"))
                {
                    options.MaterialNumber = options.MaterialNumber.Replace("  ", "%");
                    options.MaterialNumber = options.MaterialNumber.Replace("%%", "%");
                }



                string pattern = options.MaterialNumber.ToUpper().Replace(" ", "%").ToUpper();

                // Escaping keeps all other characters literal, and each percent sign then becomes
                // .*. The regex is unanchored, so "AB%12" gives AB.*12, which matches any number
                // with AB somewhere before 12, e.g. "XAB-512".
                var regex = new Regex(Regex.Escape(pattern).Replace("%", ".*"));

                results = results.Where(i => regex.IsMatch(i.materialNumber.ToUpper()));

            }

            // On the plain search path, this ToList is where the database query actually runs.
            return results.ToList();
        }

        /// <summary>
        /// Ticket takes precedence; otherwise an assessment is used, since Find calls this only
        /// when one of the two is set.
        /// </summary>
        static IEnumerable<AccessionAppSearchView01> EventSearches(SearchParams options, SearchContext context, ExpressionStarter<AccessionAppSearchView01> predicate)
        {
            if (options.Ticket != null)
            {
                return TicketSearches(options, context, predicate);
            }

            return AssessmentSearches(options, context, predicate);

        }

        /// <summary>
        /// Starts from raw SQL over the ticket's entries, and FromSqlRaw passes the {0} placeholder
        /// as a database parameter. Item entries join on materialUuid, so only the listed materials
        /// come back. Any other entry kind returns every row of each accession named in the
        /// ticket's entries.
        /// </summary>
        static IEnumerable<AccessionAppSearchView01> TicketSearches(SearchParams options, SearchContext context, ExpressionStarter<AccessionAppSearchView01> predicate)
        {

            if ((EventEntryKind)options.Ticket.ticketEntryType is EventEntryKind entryType)
            {

                IQueryable<AccessionAppSearchView01> entriesQuery = null;
                if (entryType == EventEntryKind.Item)
                {
                    entriesQuery = context.AccessionAppSearchView01
                        .FromSqlRaw("SELECT se.* FROM AccessionAppSearchView01 AS se INNER JOIN TicketEntry AS ee ON se.materialUuid = ee.materialUuid WHERE ee.ticketUuid = {0}",
                            options.Ticket.ticketUuid).AsNoTracking();
                }
                else
                {
                    entriesQuery = context.AccessionAppSearchView01.
                        FromSqlRaw("select * from AccessionAppSearchView01 where accessionUuid in (select accessionUuid from TicketEntry WHERE ticketUuid = {0})",
                            options.Ticket.ticketUuid).AsNoTracking();

                }

                // Entity Framework composes the predicate over the raw SQL; when nothing was added
                // to the predicate, the raw rows are only ordered.
                if (predicate.IsStarted)
                {
                    var resultsFiltered = entriesQuery.Where(predicate).OrderBy(r => r.materialNumber).ToList();
                    return resultsFiltered;
                }

                return entriesQuery.OrderBy(r => r.materialNumber).ToList();
            }
            else
            {
                // Reached only when the pattern match on the entry type fails, and gives an empty
                // result.
                return new List<AccessionAppSearchView01>();
            }
        }

        /// <summary>
        /// Assessment entries join on materialUuid and take the same optional predicate and
        /// ordering as ticket searches.
        /// </summary>
        static IEnumerable<AccessionAppSearchView01> AssessmentSearches(SearchParams options, SearchContext context, ExpressionStarter<AccessionAppSearchView01> predicate)
        {

            var entriesQuery = context.AccessionAppSearchView01
                .FromSqlRaw("SELECT se.* FROM AccessionAppSearchView01 AS se INNER JOIN AssessmentEntry AS ee ON se.materialUuid = ee.materialUuid WHERE ee.assessmentUuid = {0}",
                    options.Assessment.assessmentUuid).AsNoTracking();

            if (predicate.IsStarted)
            {
                var resultsFilteredByPredicate = entriesQuery.Where(predicate).OrderBy(r => r.materialNumber).ToList();
                return resultsFilteredByPredicate;
            }

            var results = entriesQuery.OrderBy(r => r.materialNumber).ToList();
            return results;
        }
    }
}
