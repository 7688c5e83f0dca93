// Stand-in for SQL Server, reached through EF Core's UseSqlServer (Microsoft.EntityFrameworkCore.SqlServer): it hands
// on to SQLite. The connection string's Database=X opens X.db in the working directory; Server and credentials are read
// and not used. Decimal properties are stored as REAL, so that Max and comparisons translate.
using System;
using System.Data.Common;
using System.IO;
using System.Linq;
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace Microsoft.EntityFrameworkCore
{
    public static class SqlServerDbContextOptionsExtensions
    {
        public static DbContextOptionsBuilder UseSqlServer(this DbContextOptionsBuilder optionsBuilder,
            string connectionString, Action<SqlServerDbContextOptionsBuilder> sqlServerOptionsAction = null)
        {
            var cadena = new DbConnectionStringBuilder { ConnectionString = connectionString };
            var baseDatos = (string)cadena["Database"];
            sqlServerOptionsAction?.Invoke(new SqlServerDbContextOptionsBuilder());

            var ruta = Path.Combine(Directory.GetCurrentDirectory(), baseDatos + ".db");
            optionsBuilder.UseSqlite("Data Source=" + ruta);
            optionsBuilder.ReplaceService<IModelCustomizer, DecimalComoReal>();
            return optionsBuilder;
        }
    }

    /// <summary>Runs the context's OnModelCreating, then stores every decimal property as a double (REAL).</summary>
    public class DecimalComoReal : ModelCustomizer
    {
        public DecimalComoReal(ModelCustomizerDependencies dependencies) : base(dependencies) { }

        public override void Customize(ModelBuilder modelBuilder, DbContext context)
        {
            base.Customize(modelBuilder, context);
            foreach (var entidad in modelBuilder.Model.GetEntityTypes().ToList())
                foreach (var propiedad in entidad.GetProperties().ToList())
                    if (propiedad.ClrType == typeof(decimal) || propiedad.ClrType == typeof(decimal?))
                        modelBuilder.Entity(entidad.ClrType).Property(propiedad.Name).HasConversion<double>();
        }
    }
}

namespace Microsoft.EntityFrameworkCore.Infrastructure
{
    public class SqlServerDbContextOptionsBuilder
    {
        /// <summary>SQLite has no compatibility levels: the level is taken and not used.</summary>
        public SqlServerDbContextOptionsBuilder UseCompatibilityLevel(int compatibilityLevel) => this;
    }
}
