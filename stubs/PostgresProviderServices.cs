// Stand-in: SQL Server can't be had on these machines, so PostgreSQL serves in its place.
// This small EF6 provider lets EF's own SQL Server provider build each command, adapts the
// command text to PostgreSQL and runs it with Npgsql. operators.sql is its part in the database.
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.SqlServer;
using System.Text.RegularExpressions;
using Npgsql;

namespace HandymanAPI.Stubs
{
    public class PostgresProviderServices : DbProviderServices
    {
        public static readonly PostgresProviderServices Instance = new PostgresProviderServices();

        private static DbProviderServices SqlServer
        {
            get { return SqlProviderServices.Instance; }
        }

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest manifest, DbCommandTree tree)
        {
            return new PostgresCommandDefinition(SqlServer.CreateCommandDefinition(manifest, tree).CreateCommand());
        }

        protected override string GetDbProviderManifestToken(DbConnection connection)
        {
            // Gives the fixed token 2008 without looking at the connection, unlike EF's SQL Server
            // provider, which reads the server's version from it.
            return "2008";
        }

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
        {
            return SqlServer.GetProviderManifest(manifestToken);
        }
    }

    public class PostgresCommandDefinition : DbCommandDefinition
    {
        private readonly DbCommand sqlServerCommand;
        private readonly string commandText;

        public PostgresCommandDefinition(DbCommand sqlServerCommand)
        {
            this.sqlServerCommand = sqlServerCommand;
            commandText = Adapt(sqlServerCommand.CommandText);
        }

        public override DbCommand CreateCommand()
        {
            var command = new NpgsqlCommand(commandText);
            foreach (DbParameter p in sqlServerCommand.Parameters)
            {
                // Only the name, DbType and value of each parameter are copied; any size,
                // precision or direction on EF's SQL Server parameter is not carried over.
                command.Parameters.Add(new NpgsqlParameter { ParameterName = p.ParameterName, DbType = p.DbType, Value = p.Value });
            }
            return command;
        }

        private static string Adapt(string sql)
        {
            sql = Regex.Replace(sql.Replace("[dbo].", ""), @"\[([^\]]*)\]", "\"$1\"");
            sql = Regex.Replace(sql, @"^INSERT ", "INSERT INTO ");
            sql = Regex.Replace(sql, @"^DELETE ", "DELETE FROM ");
            // The read-back of store-generated values after an INSERT or UPDATE.
            sql = Regex.Replace(sql, @"\s+SELECT (.*?)\s+FROM \S+\s+WHERE @@ROWCOUNT > 0 AND .*$", " RETURNING $1", RegexOptions.Singleline);
            sql = Regex.Replace(sql, @"AS bit\)", "AS boolean)", RegexOptions.IgnoreCase);
            sql = sql.Replace("COUNT(1)", "CAST(COUNT(1) AS int)");
            for (Match top; (top = Regex.Match(sql, @"SELECT TOP \((\d+)\) ")).Success;)
            {
                int end = top.Index + top.Length, depth = 0;
                for (; end < sql.Length; end++)
                {
                    if (sql[end] == '(') depth++;
                    else if (sql[end] == ')' && depth-- == 0) break;
                }
                sql = sql.Substring(0, top.Index) + "SELECT " + sql.Substring(top.Index + top.Length, end - top.Index - top.Length)
                    + " LIMIT " + top.Groups[1].Value + sql.Substring(end);
            }
            return sql;
        }
    }
}
