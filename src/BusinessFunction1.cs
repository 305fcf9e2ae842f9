/*
 * Reads the sheet names of an Excel workbook through OLE DB, with the Jet 4.0 provider for Excel
 * 8.0 files and the ACE 12.0 provider for Excel 12.0 Xml files. Each method opens a connection,
 * takes the table schema, copies every TABLE_NAME into excelSheets and returns the first name,
 * which is also stored in FirstSheet. Failures return null instead of throwing.
 */
namespace AutosysJobRunUtility
{
    using System;
    using System.Data;
    using System.Data.OleDb;
  

    public class BusinessFunction1
    {
        /// <summary>
        /// These fields are overwritten by each call. After a failure they keep whatever earlier
        /// steps or earlier calls left.
        /// </summary>
        public string[] excelSheets = null;
        public string FirstSheet = string.Empty;


        public string GetXLSSheetNames(string excelFile)
        {
            OleDbConnection objConn = null;
            DataTable dt = null;

            try
            {
                // Connection String.
                String connString = "Provider=Microsoft.Jet.OLEDB.4.0;" +
                    "Data Source=" + excelFile + ";" +
                  "Extended Properties=Excel 8.0;";
                // Create connection object by using the preceding connection string.
                objConn = new OleDbConnection(connString);
                // Open connection with the database.
                objConn.Open();
                // Get the data table containg the schema.
                dt = objConn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, null);

                if (dt == null)
                {
                    return null;
                }

                // With zero schema rows the array is empty, so the indexing below throws and the
                // catch returns null, leaving excelSheets as an empty array.
                excelSheets = new String[dt.Rows.Count];
                int i = 0;

                foreach (DataRow row in dt.Rows)
                {
                    excelSheets[i] = row["TABLE_NAME"].ToString();
                    i++;
                }

                FirstSheet = excelSheets[0];
                return FirstSheet;
            }
            catch (Exception ex)
            {
                // Open failures, a missing provider and an empty workbook all end here, and the
                // finally block still closes the connection.
                return null;
            }
            finally
            {
                // Clean up.
                if (objConn != null)
                {
                    objConn.Close();
                    objConn.Dispose();
                }
                if (dt != null)
                {
                    dt.Dispose();
                }
            }
        }
        /// <summary>
        /// Takes the same steps as GetXLSSheetNames, but with the ACE provider and HDR=Yes in the
        /// extended properties.
        /// </summary>
        public string GetXLSXSheetNames(string excelFile)
        {
            OleDbConnection objConn = null;
            DataTable dt = null;

            try
            {
                // Connection String.
                String connString = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source= " + excelFile+ ";Extended Properties='Excel 12.0 Xml;HDR=Yes;'";
                // Create connection object by using the preceding connection string.
                objConn = new OleDbConnection(connString);
                // Open connection with the database.
                objConn.Open();
                // Get the data table containg the schema.
                dt = objConn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, null);

                if (dt == null)
                {
                    return null;
                }

                excelSheets = new String[dt.Rows.Count];
                int i = 0;

                foreach (DataRow row in dt.Rows)
                {
                    excelSheets[i] = row["TABLE_NAME"].ToString();
                    i++;
                }

                // The first name is the one in the first schema row, in the order the provider
                // returns the rows.
                FirstSheet = excelSheets[0];
                return FirstSheet;
            }
            catch (Exception ex)
            {
                return null;
            }
            finally
            {
                // Clean up.
                if (objConn != null)
                {
                    objConn.Close();
                    objConn.Dispose();
                }
                if (dt != null)
                {
                    dt.Dispose();
                }
            }
        }
    }
}
