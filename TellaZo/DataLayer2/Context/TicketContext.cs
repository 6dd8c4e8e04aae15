/*
 * EF Core context for tickets, their entries and ticket types, with static helpers that each open
 * a context for a database path, run a query and dispose it. Lists come back untracked, ordered by
 * sort and then newest insertedUTC first. Other helpers count rows awaiting upload by updateKind,
 * delete a ticket with its entries inside one transaction, and find the lowest ticket number for
 * numbering new checklists.
 */
using TellaZo.DataLayer2.Helpers;
using TellaZo.DataLayer2.Model;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace TellaZo.DataLayer2.Context {
	public class TicketContext : DbContext {
		public TicketContext(DbContextOptions<TicketContext> options) : base(options) { }
		protected override void OnModelCreating(ModelBuilder modelBuilder) {
			modelBuilder.Entity<Ticket>().HasKey(new string[] { "ticketUuid" });
			modelBuilder.Entity<TicketEntry>().HasKey(new string[] { "ticketEntryUuid" });
			modelBuilder.Entity<TicketType>().HasKey(new string[] { "ticketTypeUuid" });
			base.OnModelCreating(modelBuilder);
		}

		public static TicketContext GetContext(string path) {
			return new TicketContext(Options<TicketContext>.Get(path));
		}

		public DbSet<Ticket> Ticket { get; set; }

		public static async Task<List<Ticket>> GetAllTicketsAsync(string path) {
			using TicketContext ct = GetContext(path);
			return await ct.Ticket.OrderBy(t => t.sort).ThenByDescending(t => t.insertedUTC).AsNoTracking().ToListAsync();
		}

		public static async Task<List<Ticket>> GetAllTicketsAsync(string path, EventEntryKind kind) {
			using TicketContext ct = GetContext(path);
			// Compares ticketEntryType with the enum's integer value, so Any matches only rows
			// stored as 100, not every ticket.
			return await ct.Ticket.Where(t => t.ticketEntryType == (int)kind).OrderBy(t => t.sort)
					.ThenByDescending(t => t.insertedUTC).AsNoTracking().ToListAsync();
		}

		public static async Task<Ticket> GetTicketAsync(Guid ticketUuid, string path) {
			using TicketContext ct = GetContext(path);
			return await ct.Ticket
					.Where(t => t.ticketUuid == ticketUuid)
					.FirstOrDefaultAsync();
		}

		public static async Task<Ticket> GetTicketByNameFullWithOwnerAndNumberAsync(string nameFullWithOwnerAndNumber, string path) {
			using TicketContext ct = GetContext(path);
			// Rebuilds the display name inside the query and compares it upper-cased: number 7,
			// title "Shelf" and assignedTo "ab" give "7 - SHELF (AB)", which matches the input "7
			// - shelf (ab)".
			return await ct.Ticket
					.Where(t => t.number + " - " + t.title.ToUpper() + " (" + t.assignedTo.ToUpper() + ")" == nameFullWithOwnerAndNumber.ToUpper())
					.FirstOrDefaultAsync();
		}

		public DbSet<TicketEntry> TicketEntry { get; set; }

		public static async Task<List<TicketEntry>> GetTicketsEntriesAsync(Guid ticketUuid, string path) {
			using TicketContext ct = GetContext(path);
			return await ct.TicketEntry
					.Where(e => e.ticketUuid == ticketUuid)
					.OrderBy(t => t.sort).ThenByDescending(t => t.insertedUTC)
					.AsNoTracking().ToListAsync();
		}

		public DbSet<TicketType> TicketType { get; set; }

		public static async Task<List<TicketType>> GetTicketsTypesAsync(string path) {
			using TicketContext ct = GetContext(path);
			return await ct.TicketType.OrderBy(t => t.name).AsNoTracking().ToListAsync();
		}

		public static async Task<int> GetChangedCount(string path) {
			using TicketContext ct = GetContext(path);
			// Pending rows are those with updateKind Insert, Update or InsertSaved; tickets and
			// entries are counted separately and then summed.
			var ticketChanges = await ct.Ticket.CountAsync(a => a.updateKind == (int) UpdateKind.Insert || a.updateKind == (int) UpdateKind.Update || a.updateKind == (int) UpdateKind.InsertSaved);
			var entryChanges = await ct.TicketEntry.CountAsync(a => a.updateKind == (int) UpdateKind.Insert || a.updateKind == (int) UpdateKind.Update || a.updateKind == (int) UpdateKind.InsertSaved);
			int changes = ticketChanges + entryChanges;
			return changes;
		}

		public static async Task<bool> DeleteTicket(Guid ticketUuid, string path) {
			using TicketContext ct = GetContext(path);
			using var trans = await ct.Database.BeginTransactionAsync();
			try {
				// Entries are removed together with the ticket in one save, and any exception
				// rolls back and returns false instead of throwing.
				List<TicketEntry> entries = await ct.TicketEntry.Where(e => e.ticketUuid == ticketUuid).ToListAsync();
				ct.RemoveRange(entries);
				Ticket ticket = await ct.Ticket.Where(e => e.ticketUuid == ticketUuid).FirstOrDefaultAsync();
				if (ticket != null) ct.Remove(ticket);
				await ct.SaveChangesAsync();
				trans.Commit();
				return true;
			}
			catch {
				trans.Rollback();
				return false;
			}
		}

		public static async Task<int> GetLastNumberForNewChecklists(string path) {
			using TicketContext ct = GetContext(path);
			int? nullableMin = await ct.Ticket.MinAsync(c => c.number);
			// Yields the smallest existing number only when it is zero or negative, otherwise 0:
			// numbers {-3, 5} give -3, while {2, 5} give 0.
			if (nullableMin == null || nullableMin > 0) return 0;
			return (int)nullableMin;
		}
	}
}
