using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace INSERTTODB
{
    class Program
    {
        static void Main(string[] args)
        {
            Console.WriteLine("== CSV to SQL Bulk Insert ==");

            string csvFilePath = "data.csv";  // Path to your CSV file
            string configFilePath = "config.txt";  // Path to your configuration file

            // Check if CSV and config files exist
            if (!File.Exists(csvFilePath) || !File.Exists(configFilePath))
            {
                Console.WriteLine("CSV or config file missing.");
                return;
            }

            // Step 1: Load CSV into DataTable
            bool trim = true;  // Set this flag if you want to trim spaces around values
            // This runs outside the try block, so a malformed config or an unreadable data file
            // ends the program with an unhandled exception.
            DataTable dataTable = LoadCsvToDataTable(csvFilePath, configFilePath, trim);

            // Step 2: Get table name from the config file
            string tableName = GetTableNameFromConfig(configFilePath);

            try
            {
                // Step 3: Execute bulk insert
                BulkInsertData(dataTable, tableName);
                Console.WriteLine("Data inserted successfully.");
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error inserting data: " + ex.Message);
            }
        }

        // Load CSV into DataTable, parse according to the config
        private static DataTable LoadCsvToDataTable(string filePath, string configFilePath, bool trim)
        {
            DataTable dataTable = new DataTable();

            // Load column definitions from config file
            LoadColumnDefinitions(dataTable, configFilePath);

            using (var reader = new StreamReader(filePath))
            {
                // The header is read and discarded; it is never checked against the config.
                string headerLine = reader.ReadLine();  // Read header line
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // Split the CSV line respecting quotation marks
                    var values = ParseCsvLine(line);

                    // Check if the number of values matches the columns in the config
                    if (values.Length != dataTable.Columns.Count)
                    {
                        Console.WriteLine("Skipping row: column count mismatch.");
                        continue;
                    }

                    DataRow row = dataTable.NewRow();

                    // Fill in the row values based on the column index
                    for (int i = 0; i < values.Length; i++)
                    {
                        string value = trim ? values[i].Trim() : values[i];

                        try
                        {
                            // Convert value to the appropriate type (string, int, DateTime, etc.)
                            row[i] = string.IsNullOrWhiteSpace(value) ? DBNull.Value : Convert.ChangeType(value, dataTable.Columns[i].DataType);
                        }
                        catch
                        {
                            // Conversion failures silently become NULL rather than skipping the
                            // row, so a bad value only shows up as a NULL in the table.
                            row[i] = DBNull.Value;  // If conversion fails, set as DBNull
                        }
                    }

                    dataTable.Rows.Add(row);
                }
            }

            return dataTable;
        }

        // Parse CSV line using regular expression (handles quotes, commas, etc.)
        private static string[] ParseCsvLine(string line)
        {
            string pattern = @"
                (?<=^|,)                                      # A value starts at the line's start or right after a comma
                \s*                                           # Allow leading whitespace
                (?:                                           # Either match a quoted value:
                  ""(?<val>[^""]*(?:""""[^""]*)*)""           # (double quotes inside are escaped as """")
                  |                                           # Or match a non-quoted value:
                  (?<val>[^,""]*)                            # (no commas or quotes inside)
                )
                \s*                                           # Allow trailing whitespace
                (?:,|$)                                       # Ensure the value ends with a comma or end of line";
            
            var matches = Regex.Matches(line, pattern, RegexOptions.IgnorePatternWhitespace);
            // A quoted field that itself holds commas comes back whole; its doubled quotes are
            // collapsed to single ones here, after the regex has matched.
            return matches.Cast<Match>().Select(m => m.Groups["val"].Value.Replace("\"\"", "\"")).ToArray();
        }

        // Extract table name from the config file
        private static string GetTableNameFromConfig(string configFilePath)
        {
            string[] lines = File.ReadAllLines(configFilePath);
            // This looks at every line, not just the first two, and is case-sensitive. Any line
            // starting with "TableName" matches, including one such as "TableNameX".
            string tableLine = lines.FirstOrDefault(line => line.StartsWith("TableName"));
            if (tableLine != null)
            {
                string[] parts = tableLine.Split(',');
                // If the line holds no comma, parts[1] throws IndexOutOfRangeException, and
                // nothing catches it here.
                return parts[1].Trim();  // Assuming the format is TableName,<table_name>
            }
            return "DefaultTableName"; // Default table name if not found
        }

        // Load the column definitions from the config file (each line after the first two is <column_name>,<data_type>)
        private static void LoadColumnDefinitions(DataTable dataTable, string configFilePath)
        {
            string[] lines = File.ReadAllLines(configFilePath);

            // Loop through the column definitions from the config file
            foreach (var line in lines.Skip(2).Where(line => !string.IsNullOrWhiteSpace(line)))  // Skip the first two lines and blank ones
            {
                // Splitting on a plain comma means column names and type names cannot contain
                // commas. A line with no comma makes parts[1] throw.
                string[] parts = line.Split(',');
                string columnName = parts[0].Trim();  // Column name
                string dataType = parts[1].Trim();   // Data type (String, Int32, DateTime, etc.)

                // Convert data type to a Type object
                Type columnType = Type.GetType("System." + dataType, true);

                // Add the column to the DataTable
                dataTable.Columns.Add(columnName, columnType);
            }
        }

        // Bulk insert data into SQL Server
        private static void BulkInsertData(DataTable dataTable, string tableName)
        {
            // Connection string
            string connectionString = "Server=dbserver.example; Database=TESTDB; User Id=dbuser; Password=<PASSWORD>;";

            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();

                // Bulk insert the data from DataTable into SQL table
                using (SqlBulkCopy bulkCopy = new SqlBulkCopy(connection))
                {
                    // The table name comes straight from the config file, and this name is where
                    // the rows are written.
                    bulkCopy.DestinationTableName = tableName;

                    // Column mapping, assuming the column names are the same in both DataTable and SQL
                    foreach (DataColumn column in dataTable.Columns)
                    {
                        // Mapping by name means every DataTable column name must exist in the
                        // destination table. If one does not, WriteToServer throws, and the whole
                        // call fails.
                        bulkCopy.ColumnMappings.Add(column.ColumnName, column.ColumnName);
                    }

                    // Write data to SQL Server
                    bulkCopy.WriteToServer(dataTable);
                }
            }
        }
    }
}
