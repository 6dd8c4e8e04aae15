/*
 * Builds EF Core options that point context type T at the SQLite file given by path; each call
 * returns a new options object.
 */
using System;
using Microsoft.EntityFrameworkCore;

namespace TellaZo.DataLayer2.Helpers
{
    public static class Options<T> where T : DbContext
    {
        public static DbContextOptions<T> Get(String path)
        {
            var connect = $"Data Source={path}";
            var dbContextOptionsBuilder = new DbContextOptionsBuilder<T>();
            dbContextOptionsBuilder.UseSqlite(connect);
        
            return dbContextOptionsBuilder.Options;
        }
    }
}
