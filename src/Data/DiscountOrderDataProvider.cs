using Nop.Data;
using Nop.Core.Infrastructure;

namespace MelveVo.Plugin.Misc.DiscountOrder.Data
{
    /// <summary>
    /// Provider for operations with database
    /// </summary>
    public class DiscountOrderDataProvider
    {
        private readonly INopDataProvider _dataProvider;
        private readonly INopFileProvider _fileProvider;

        /// <summary>
        /// Constructor for database operations
        /// </summary>
        /// <param name="nopDataProvider"></param>
        /// <param name="fileProvider"></param>
        public DiscountOrderDataProvider(INopDataProvider nopDataProvider, INopFileProvider fileProvider)
        {
            _dataProvider = nopDataProvider;
            _fileProvider = fileProvider;
        }

        /// <summary>
        /// Getting the SQL script from a file
        /// </summary>
        /// <param name="name">The name of the SQL script file</param>
        /// <returns>SQL script</returns>
        private string GetSqlScriptFromFile(string name)
        {
            string path = _fileProvider.MapPath(PluginLog.Folder + "/Installation_SQL/" + name);
            if (!_fileProvider.FileExists(path))
                return "";
            return _fileProvider.ReadAllText(path, System.Text.Encoding.Default);
        }

        /// <summary>
        /// Executing an SQL script
        /// </summary>
        /// <param name="sql">SQL script</param>
        private void ExecuteSqlScript(string sql)
        {
            if (string.IsNullOrWhiteSpace(sql))
                return;
            if (_dataProvider is MsSqlNopDataProvider msSqlDataProvider)
                msSqlDataProvider.ExecuteSqlScript(sql);
        }

        /// <summary>
        /// Executing an SQL script from a file
        /// </summary>
        /// <param name="name">The name of the SQL script file</param>
        private void ExecuteSqlScriptFromFile(string name)
        {
            ExecuteSqlScript(GetSqlScriptFromFile(name));
        }

        /// <summary>
        /// Creating new tables
        /// </summary>
        private void CreateTables()
        {
        }

        /// <summary>
        /// Deleting tables
        /// </summary>
        private void DropTables()
        {
        }

        /// <summary>
        /// Installing and creating tables
        /// </summary>
        public void Install()
        {
            CreateTables();
        }

        /// <summary>
        /// Uninstalling and deleting tables
        /// </summary>
        public void Uninstall()
        {
            string sql = "";
            if (_dataProvider is MsSqlNopDataProvider)
                sql = "";
            if (!string.IsNullOrWhiteSpace(sql))
                ExecuteSqlScript(sql);

            DropTables();
        }

        /// <summary>
        /// Plugin update
        /// </summary>
        /// <param name="version">Plugin version number</param>
        public void Update(int version)
        {
            //Updating resource strings
            InstallLocaleResources installResource = new InstallLocaleResources(PluginLog.Folder + "/Resources", false);
            installResource.Update();

            switch (version)
            {
                case 107:
                    ExecuteSqlScriptFromFile("Update_107.sql");
                    CreateTables();
                    break;
            }
        }
    }
}
