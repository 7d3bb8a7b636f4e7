/*
 * Entity Framework Core context over the SQLite file named by DatabaseInfo.FILENAME in the temp
 * folder, where MainWindow unzips the archive. Each DbSet property name serves as its table name.
 */
using Microsoft.EntityFrameworkCore;
using System.IO;

namespace DorleVo {
    internal class WordContext: DbContext {
        public DbSet<Lexicalentry> Lexicalentry { get; set; }
        public DbSet<Sense> Sense { get; set; }
        public DbSet<Statement> Statement { get; set; }
        public DbSet<Synset> Synset { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder) {
            optionsBuilder.UseSqlite(@"DataSource=" + Path.GetTempPath() + Helper.DatabaseInfo.FILENAME);

        }
    }
}
