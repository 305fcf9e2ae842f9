// Stand-in for System.Data.OleDb and the Jet and ACE Excel providers, which are Windows components
// and are not implemented under Mono. Compiled into the library only off Windows. It has the members
// BusinessFunction1 calls: it reads the sheet names of the workbook named by the connection string's
// Data Source with ExcelDataReader and gives them, as the providers do, as TABLE_NAME rows ending in '$'.
namespace System.Data.OleDb
{
    using System.Data.Common;
    using System.IO;
    using ExcelDataReader;

    public class OleDbConnection : IDisposable
    {
        private readonly string dataSource;
        private DataTable tables;

        public OleDbConnection(string connectionString)
        {
            dataSource = ((string)new DbConnectionStringBuilder { ConnectionString = connectionString }["Data Source"]).Trim();
        }

        /// <summary>
        /// Reads the sheet names. A missing file, or one that is not a workbook, throws.
        /// </summary>
        public void Open()
        {
            tables = new DataTable();
            tables.Columns.Add("TABLE_NAME", typeof(string));

            using (var stream = File.OpenRead(dataSource))
            using (var reader = ExcelReaderFactory.CreateReader(stream))
            {
                do
                {
                    tables.Rows.Add(reader.Name + "$");
                }
                while (reader.NextResult());
            }
        }

        public DataTable GetOleDbSchemaTable(Guid schema, object[] restrictions)
        {
            return schema == OleDbSchemaGuid.Tables ? tables : null;
        }

        public void Close()
        {
        }

        public void Dispose()
        {
        }
    }

    public static class OleDbSchemaGuid
    {
        public static readonly Guid Tables = Guid.NewGuid();
    }
}
