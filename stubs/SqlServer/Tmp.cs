class P { static void Main() { System.Console.WriteLine(Microsoft.Data.Sqlite.SqliteConnection.ServerVersion); } }
