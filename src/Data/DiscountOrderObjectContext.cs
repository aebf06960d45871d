using System.Data;
using System.Data.Common;
using System.Linq;
using MelveVo.Plugin.Misc.DiscountOrder.Domain;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Nop.Core;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Data.Extensions;

namespace MelveVo.Plugin.Misc.DiscountOrder.Data
{
    /// <summary>
    /// 折扣訂單相關類別參考
    /// </summary>
    public class DiscountOrderObjectContext : DbContext, IDbContext
    {
        #region Ctor

        public DiscountOrderObjectContext(DbContextOptions<DiscountOrderObjectContext> options) : base(options)
        {
        }

        #endregion

        #region Overrides

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // 訂單產品類別setting
            modelBuilder.ApplyConfiguration(new DiscountOrderProductMap());

            // 訂單子類別setting
            modelBuilder.ApplyConfiguration(new DiscountOrderCategoryMap());

            base.OnModelCreating(modelBuilder);
        }

        /// <summary>
        /// 創建sql與其參數
        /// </summary>
        /// <param name="sql">sql</param>
        /// <param name="parameters">參數</param>
        /// <returns>sql與其參數</returns>
        protected virtual string CreateSqlWithParameters(string sql, params object[] parameters)
        {
            //add parameters to sql 增加sql語句依參數
            for (var i = 0; i <= (parameters?.Length ?? 0) - 1; i++)
            {
                if (!(parameters[i] is DbParameter parameter))
                    continue;

                sql += $"{(i > 0 ? "," : string.Empty)} @{parameter.ParameterName}";

                if (parameter.Direction != ParameterDirection.InputOutput && parameter.Direction != ParameterDirection.Output)
                    continue;

                //output parameter
                sql += " output";
            }

            return sql;
        }

        #endregion

        #region Methods

        /// <summary>
        /// 角色對應到的資料集
        /// </summary>
        /// <typeparam name="TEntity">角色類別</typeparam>
        /// <returns>角色類別資料集</returns>
        public virtual new DbSet<TEntity> Set<TEntity>() where TEntity : BaseEntity
        {
            return base.Set<TEntity>();
        }

        /// <summary>
        /// 產生資料表創造的sql
        /// </summary>
        /// <returns>產生資料表創造的sql</returns>
        public virtual string GenerateCreateScript()
        {
            return Database.GenerateCreateScript();
        }

        /// <summary>
        /// Creates a LINQ query for the query type based on a raw SQL query
        /// </summary>
        /// <typeparam name="TQuery">Query type</typeparam>
        /// <param name="sql">SQL query string</param>
        /// <param name="parameters">The values to be assigned to parameters</param>
        /// <returns>An IQueryable representing the raw SQL query</returns>
        public virtual IQueryable<TQuery> QueryFromSql<TQuery>(string sql, params object[] parameters) where TQuery : class
        {
            return Query<TQuery>().FromSql(sql, parameters);
        }

        /// <summary>
        /// Creates a LINQ query for the entity based on a raw SQL query
        /// </summary>
        /// <typeparam name="TEntity">Entity type</typeparam>
        /// <param name="sql">SQL query string</param>
        /// <param name="parameters">The values to be assigned to parameters</param>
        /// <returns>An IQueryable representing the raw SQL query</returns>
        public virtual IQueryable<TEntity> EntityFromSql<TEntity>(string sql, params object[] parameters) where TEntity : BaseEntity
        {
            sql = CreateSqlWithParameters(sql, parameters);

            return Set<TEntity>().FromSql(sql, parameters);
        }

        /// <summary>
        /// Executes the given SQL against the database within a transaction
        /// </summary>
        /// <param name="sql">The SQL to execute</param>
        /// <param name="doNotEnsureTransaction">Not used</param>
        /// <param name="timeout">Not used</param>
        /// <param name="parameters">Parameters to use with the SQL</param>
        /// <returns>The number of rows affected</returns>
        public virtual int ExecuteSqlCommand(RawSqlString sql, bool doNotEnsureTransaction = false, int? timeout = null, params object[] parameters)
        {
            int result;
            using (var transaction = Database.BeginTransaction())
            {
                result = Database.ExecuteSqlCommand(sql, parameters);
                transaction.Commit();
            }

            return result;
        }

        /// <summary>
        /// 安裝plugin上資料
        /// 增加plugin上所需資料表
        /// </summary>
        public void Install()
        {
            Uninstall();
            //create the table
            this.ExecuteSqlScript(GenerateCreateScript());
            //创建存储过程
            InsertScript();
        }

        /// <summary>
        /// 移除plugin上資料
        /// 刪除plugin上所需資料表
        /// </summary>
        public void Uninstall()
        {
            //delete some database objects
            var sql = @"IF EXISTS (SELECT 1 FROM SYSOBJECTS WHERE Id = OBJECT_ID(N'[DiscountOrder]') AND type in (N'P', N'PC'))
                            DROP PROCEDURE [DiscountOrder];";
            Database.ExecuteSqlCommand(sql);
            DropScript();
        }

        /// <summary>
        ///创建存储过程
        /// </summary>
        private void InsertScript()
        {
            var fileProvider = EngineContext.Current.Resolve<INopFileProvider>();

            this.ExecuteSqlScriptFromFile(fileProvider.MapPath(PluginLog.SaveSqlFile));
        }

        /// <summary>
        ///刪除
        /// </summary>
        private void DropScript()
        {
            var fileProvider = EngineContext.Current.Resolve<INopFileProvider>();
            this.ExecuteSqlScriptFromFile(fileProvider.MapPath(PluginLog.DropSqlFile));
        }

        public void UpdateInstallationScript(int version)
        {
            var installResource = new InstallLocaleResources($@".\Plugins\{PluginLog.SystemName}\Installation\Resources\", false);
            installResource.Update();
            var fileProvider = EngineContext.Current.Resolve<INopFileProvider>();
            if (version == 107)
            {
                this.ExecuteSqlScriptFromFile(fileProvider.MapPath(PluginLog.UpdateSqlFile107));
                InsertScript();
            }
        }

        #endregion
    }
}
