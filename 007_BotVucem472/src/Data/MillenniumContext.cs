/*
 * Entity Framework Core context over a SQL Server database, built from a connection string passed
 * to the constructor. It exposes five table sets, and OnModelCreating names each set's table and
 * key, so queries and SaveChanges on the sets reach those tables.
 */
using Bot_Vucem_472.Models;
using Microsoft.EntityFrameworkCore;


namespace Bot_Vucem_472.Data
{
    internal class MillenniumContext : DbContext
    {
        /// <summary>
        /// Only OnConfiguring reads this, and that happens when the context is first used, not
        /// while it is being constructed.
        /// </summary>
        private readonly string _connectionString;

        public MillenniumContext(string connectionString)
        {
            _connectionString = connectionString;
        }

        public DbSet<VUC_DIGITALIZACION> VUC_DIGITALIZACION { get; set; }
        public DbSet<VUC_ERRORES> VUC_ERRORES { get; set; }
        public DbSet<VUC_CATEGORIAS> VUC_CATEGORIAS { get; set; }
        public DbSet<GLO_REFERE_UNICO> GLO_REFERE_UNICO { get; set; }
        public DbSet<DatosEmisor> DatosEmisor { get; set; }
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // The SQL Server provider is applied only if no provider has been set already, so an
            // existing configuration is not replaced.
            if (!optionsBuilder.IsConfigured)
            {
                optionsBuilder.UseSqlServer(_connectionString);
            }

        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // These keys repeat the [Key] attributes on the model classes; if the two ever differ,
            // the fluent call takes precedence.
            modelBuilder.Entity<VUC_DIGITALIZACION>().ToTable("VUC_DIGITALIZACION").HasKey(x => x.UNICO);
            // Only these two columns get a 500-character limit in the model; every other string
            // keeps EF Core's default string mapping.
            modelBuilder.Entity<VUC_DIGITALIZACION>().Property(x => x.RUTA_BINARIO).HasMaxLength(500);
            modelBuilder.Entity<VUC_DIGITALIZACION>().Property(x => x.NOMBRE_ARCHIVO).HasMaxLength(500);

            // DatosEmisor, mapped below with no key, can be queried but is not tracked, so its
            // rows cannot be inserted, updated or deleted through SaveChanges.
            modelBuilder.Entity<GLO_REFERE_UNICO>().ToTable("GLO_REFERE_UNICO").HasKey(x => x.UNICO);
            // Configurar la entidad DatosEmisor como sin clave
            modelBuilder.Entity<DatosEmisor>().ToTable("DatosEmisor").HasNoKey();

            modelBuilder.Entity<VUC_CATEGORIAS>().ToTable("VUC_CATEGORIAS").HasKey(x => x.Unico);
            modelBuilder.Entity<VUC_ERRORES>().ToTable("VUC_ERRORES").HasKey(x => x.UNICO);
        }

    }
}
