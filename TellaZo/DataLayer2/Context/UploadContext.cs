/*
 * EF Core context mapping the accession, material, multimedia, ticket, ticket entry, assessment,
 * assessment entry and upload-info tables together, so they can be read or saved through one
 * context. It defines only keys and one DbSet per table, with no queries of its own.
 */
using TellaZo.DataLayer2.Helpers;
using TellaZo.DataLayer2.Model;
using Microsoft.EntityFrameworkCore;

namespace TellaZo.DataLayer2.Context {
	public class UploadContext : DbContext {
		public UploadContext(DbContextOptions<UploadContext> options) : base(options) { }
		protected override void OnModelCreating(ModelBuilder modelBuilder) {
			modelBuilder.Entity<AccessionApp>().HasKey(new string[] { "accessionUuid" });
			modelBuilder.Entity<AccessionMaterialApp>().HasKey(new string[] { "materialUuid" });
			modelBuilder.Entity<Multimedia>().HasKey(new string[] { "multimediaUuid" });
			modelBuilder.Entity<Ticket>().HasKey(new string[] { "ticketUuid" });
			modelBuilder.Entity<TicketEntry>().HasKey(new string[] { "ticketEntryUuid" });
			modelBuilder.Entity<Assessment>().HasKey(new string[] { "assessmentUuid" });
			modelBuilder.Entity<AssessmentEntry>().HasKey(new string[] { "assessmentEntryUuid" });
			// Keyed by uploaderInitials, so the table holds at most one row per set of initials.
			modelBuilder.Entity<UploadInfo>().HasKey(new string[] { "uploaderInitials" });
			base.OnModelCreating(modelBuilder);
		}

		public static UploadContext GetContext(string path) {
			return new UploadContext(Options<UploadContext>.Get(path));
		}
		public DbSet<AccessionApp> AccessionApp { get; set; }
		public DbSet<AccessionMaterialApp> AccessionMaterialApp { get; set; }
		public DbSet<Multimedia> Multimedia { get; set; }
		public DbSet<Ticket> Ticket { get; set; }
		public DbSet<TicketEntry> TicketEntry { get; set; }
		public DbSet<Assessment> Assessment { get; set; }
		public DbSet<AssessmentEntry> AssessmentEntry { get; set; }
		public DbSet<UploadInfo> UploadInfo { get; set; }
	}
}
