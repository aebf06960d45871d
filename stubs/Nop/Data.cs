// Stand-in for the host platform's Nop.Data library: repositories over one SQLite file (linq2db),
// table names from INameCompatibility, and FluentMigrator table building from entities and their builders.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FluentMigrator;
using FluentMigrator.Builders.Create;
using FluentMigrator.Builders.Create.Table;
using LinqToDB;
using LinqToDB.Async;
using LinqToDB.Data;
using LinqToDB.DataProvider.SQLite;
using LinqToDB.Mapping;
using Nop.Core;
using Nop.Core.Events;
using Nop.Core.Infrastructure;
using Nop.Data.Mapping;
using Nop.Data.Mapping.Builders;
using Nop.Services.Events;

namespace Nop.Data
{
    public interface IRepository<TEntity> where TEntity : BaseEntity
    {
        Task<TEntity> GetByIdAsync(int? id);
        Task<IList<TEntity>> GetAllAsync(Func<IQueryable<TEntity>, IQueryable<TEntity>> func = null);
        Task<IPagedList<TEntity>> GetAllPagedAsync(Func<IQueryable<TEntity>, IQueryable<TEntity>> func = null, int pageIndex = 0, int pageSize = int.MaxValue, bool getOnlyTotalCount = false);
        Task InsertAsync(TEntity entity, bool publishEvent = true);
        Task UpdateAsync(TEntity entity, bool publishEvent = true);
        Task DeleteAsync(TEntity entity, bool publishEvent = true);
    }

    /// <summary>The connection of a request scope to the host's SQLite file</summary>
    public class NopDataConnection : DataConnection
    {
        public static MappingSchema EntityMappingSchema { get; private set; }

        public NopDataConnection(string connectionString)
            : base(new DataOptions().UseSQLite(connectionString, SQLiteProvider.Microsoft).UseMappingSchema(EntityMappingSchema))
        {
        }

        /// <summary>Maps every entity type to its table, Id as identity key</summary>
        public static void BuildMappingSchema(IEnumerable<Type> entityTypes)
        {
            var builder = new FluentMappingBuilder(new MappingSchema());
            var map = typeof(NopDataConnection).GetMethod(nameof(MapEntity), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            foreach (var type in entityTypes)
                map.MakeGenericMethod(type).Invoke(null, new object[] { builder });
            builder.Build();
            EntityMappingSchema = builder.MappingSchema;
        }

        private static void MapEntity<T>(FluentMappingBuilder builder) where T : BaseEntity =>
            builder.Entity<T>().HasTableName(NameCompatibilityManager.GetTableName(typeof(T))).Property(e => e.Id).IsPrimaryKey().IsIdentity();
    }

    public class EntityRepository<TEntity> : IRepository<TEntity> where TEntity : BaseEntity
    {
        private readonly NopDataConnection _dataConnection;
        private readonly IEventPublisher _eventPublisher;

        public EntityRepository(NopDataConnection dataConnection, IEventPublisher eventPublisher)
        {
            _dataConnection = dataConnection;
            _eventPublisher = eventPublisher;
        }

        private IQueryable<TEntity> Table => _dataConnection.GetTable<TEntity>();

        public async Task<TEntity> GetByIdAsync(int? id) => id is null or 0 ? null : await Table.FirstOrDefaultAsync(e => e.Id == id);

        public async Task<IList<TEntity>> GetAllAsync(Func<IQueryable<TEntity>, IQueryable<TEntity>> func = null) =>
            await (func?.Invoke(Table) ?? Table).ToListAsync();

        public async Task<IPagedList<TEntity>> GetAllPagedAsync(Func<IQueryable<TEntity>, IQueryable<TEntity>> func = null, int pageIndex = 0, int pageSize = int.MaxValue, bool getOnlyTotalCount = false)
        {
            var query = func?.Invoke(Table) ?? Table;
            var count = await query.CountAsync();
            var items = getOnlyTotalCount ? new List<TEntity>() : await query.Skip(pageIndex * pageSize).Take(pageSize).ToListAsync();
            return new PagedList<TEntity>(items, count);
        }

        public async Task InsertAsync(TEntity entity, bool publishEvent = true)
        {
            entity.Id = await _dataConnection.InsertWithInt32IdentityAsync(entity);
            if (publishEvent)
                await _eventPublisher.PublishAsync(new EntityInsertedEvent<TEntity>(entity));
        }

        public async Task UpdateAsync(TEntity entity, bool publishEvent = true)
        {
            await _dataConnection.UpdateAsync(entity);
            if (publishEvent)
                await _eventPublisher.PublishAsync(new EntityUpdatedEvent<TEntity>(entity));
        }

        /// <summary>
        /// The row is always deleted here; nopCommerce instead marks an entity that supports soft
        /// deletion as deleted and keeps its row.
        /// </summary>
        public async Task DeleteAsync(TEntity entity, bool publishEvent = true)
        {
            await _dataConnection.DeleteAsync(entity);
            if (publishEvent)
                await _eventPublisher.PublishAsync(new EntityDeletedEvent<TEntity>(entity));
        }
    }
}

namespace Nop.Data.Mapping
{
    public interface INameCompatibility
    {
        Dictionary<Type, string> TableNames { get; }
        Dictionary<(Type, string), string> ColumnName { get; }
    }

    /// <summary>Table names from every INameCompatibility found, else the type name</summary>
    public static class NameCompatibilityManager
    {
        public static IList<INameCompatibility> Compatibilities { get; set; } = new List<INameCompatibility>();

        public static string GetTableName(Type type) =>
            Compatibilities.Select(c => c.TableNames.TryGetValue(type, out var name) ? name : null).FirstOrDefault(n => n != null) ?? type.Name;
    }
}

namespace Nop.Data.Mapping.Builders
{
    public interface IEntityBuilder
    {
        void MapEntity(CreateTableExpressionBuilder table);
    }

    public abstract class NopEntityBuilder<TEntity> : IEntityBuilder where TEntity : BaseEntity
    {
        public abstract void MapEntity(CreateTableExpressionBuilder table);
    }
}

namespace Nop.Data.Migrations
{
    [AttributeUsage(AttributeTargets.Class)]
    public class SkipMigrationOnUpdateAttribute : Attribute
    {
    }

    public class NopMigrationAttribute : MigrationAttribute
    {
        public NopMigrationAttribute(string dateTime, string description)
            : base(DateTime.ParseExact(dateTime, "yyyy/MM/dd HH:mm:ss:fffffff", System.Globalization.CultureInfo.InvariantCulture).Ticks, description)
        {
        }
    }

    public interface IMigrationManager
    {
        void BuildTable<TEntity>(ICreateExpressionRoot create) where TEntity : BaseEntity;
    }

    public class MigrationManager : IMigrationManager
    {
        private readonly ITypeFinder _typeFinder;

        public MigrationManager(ITypeFinder typeFinder) => _typeFinder = typeFinder;

        public void BuildTable<TEntity>(ICreateExpressionRoot create) where TEntity : BaseEntity => BuildTable(typeof(TEntity), create);

        /// <summary>Creates the entity's table: Id key, the columns of its builder, then one column for each other property</summary>
        public void BuildTable(Type type, ICreateExpressionRoot create)
        {
            var table = (CreateTableExpressionBuilder)create.Table(NameCompatibilityManager.GetTableName(type));
            table.WithColumn(nameof(BaseEntity.Id)).AsInt32().PrimaryKey().Identity();
            var builderType = _typeFinder.FindClassesOfType(typeof(IEntityBuilder)).FirstOrDefault(t => t.BaseType?.GetGenericArguments().FirstOrDefault() == type);
            if (builderType != null)
                ((IEntityBuilder)Activator.CreateInstance(builderType)).MapEntity(table);

            foreach (var property in type.GetProperties().Where(p => p.CanWrite && table.Expression.Columns.All(c => c.Name != p.Name)))
            {
                var propertyType = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                var column = table.WithColumn(property.Name);
                // Only string, bool, decimal and DateTime get their own column types here, and any
                // other property type, such as long, Guid or byte[], becomes an Int32 column;
                // nopCommerce's migration manager maps those types to matching columns.
                var typed = propertyType == typeof(string) ? column.AsString(int.MaxValue)
                    : propertyType == typeof(bool) ? column.AsBoolean()
                    : propertyType == typeof(decimal) ? column.AsDecimal(18, 4)
                    : propertyType == typeof(DateTime) ? column.AsDateTime2()
                    : column.AsInt32();
                if (propertyType == typeof(string) || propertyType != property.PropertyType)
                    typed.Nullable();
                else
                    typed.NotNullable();
            }
        }
    }
}
