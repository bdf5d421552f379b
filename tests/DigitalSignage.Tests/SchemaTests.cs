using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using Xunit;

namespace DigitalSignage.Tests;

// Saving and opening a project meet the schema: every SQL statement that src/*.cs sends to the project tables
// runs against a fresh copy of setup/db.db, and every column that LoadFile reads by name is there.
public class SchemaTests
{
    private static readonly string[] Tables = { "Settings", "Pages", "Prop", "Lines" };

    private static string Root()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        // Climbs one parent per step; passing the filesystem root leaves Parent null and throws.
        while (!File.Exists(Path.Combine(dir.FullName, "src", "setup", "db.db")))
            dir = dir.Parent ?? throw new DirectoryNotFoundException("src/setup/db.db");
        return dir.FullName;
    }

    private static IEnumerable<string> Sources() =>
        Directory.GetFiles(Path.Combine(Root(), "src"), "*.cs").Select(File.ReadAllText);

    // String literals as the code sends them: verbatim strings left out, literals joined with + put together.
    private static IEnumerable<string> Statements()
    {
        // Matches one literal or a chain joined with +, capturing each piece in group s; escapes
        // stay as written and a literal cannot span a line.
        var literal = new Regex(@"(?:""(?<s>(?:[^""\\\n]|\\.)*)""\s*\+\s*)*""(?<s>(?:[^""\\\n]|\\.)*)""");
        // Keeps only text that starts with one of the four verbs and names a table as a whole
        // word, e.g. "SELECT * FROM Pages".
        var sql = new Regex(@"^\s*(SELECT|INSERT|UPDATE|DELETE)\b.*\b(" + string.Join("|", Tables) + @")\b", RegexOptions.IgnoreCase);
        foreach (var source in Sources())
        {
            // Swaps each verbatim string for an empty literal so its doubled quotes cannot throw
            // the literal regex out of step.
            var code = Regex.Replace(source, @"@""(?:[^""]|"""")*""", "\"\"");
            foreach (Match match in literal.Matches(code))
            {
                var text = string.Concat(match.Groups["s"].Captures.Select(c => c.Value));
                if (sql.IsMatch(text))
                    yield return text;
            }
        }
    }

    private static SqliteConnection FreshCopy()
    {
        var copy = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
        File.Copy(Path.Combine(Root(), "src", "setup", "db.db"), copy);
        var connection = new SqliteConnection("Data Source=" + copy + ";Pooling=False");
        connection.Open();
        return connection;
    }

    [Fact]
    public void EveryStatementOfTheCodeRunsAgainstTheSchema()
    {
        var statements = Statements().ToList();
        // Each table must appear in some statement, so an extraction that finds nothing fails
        // here.
        foreach (var table in Tables)
            Assert.Contains(statements, s => Regex.IsMatch(s, @"\b" + table + @"\b"));

        using var connection = FreshCopy();
        foreach (var statement in statements)
        {
            using var command = connection.CreateCommand();
            command.CommandText = statement;
            // Every distinct @name is bound to "1"; an unbound parameter would make the statement
            // fail.
            foreach (var name in Regex.Matches(statement, @"@\w+").Select(m => m.Value).Distinct())
                command.Parameters.AddWithValue(name, "1");
            var error = Record.Exception(() => command.ExecuteNonQuery());
            Assert.True(error == null, statement + "\n" + error?.Message);
        }
    }

    [Fact]
    public void EveryColumnThatLoadFileReadsExists()
    {
        // Collects column names from indexing of the form Rows[x]["Name"].
        var read = Sources().SelectMany(s => Regex.Matches(s, @"Rows\[\w+\]\[""(\w+)""\]")).Select(m => m.Groups[1].Value).Distinct().ToList();
        Assert.NotEmpty(read);

        using var connection = FreshCopy();
        var columns = new HashSet<string>();
        foreach (var table in Tables)
        {
            using var command = connection.CreateCommand();
            command.CommandText = "PRAGMA table_info(" + table + ")";
            using var reader = command.ExecuteReader();
            // Column 1 of each table_info row is the column name.
            while (reader.Read())
                columns.Add(reader.GetString(1));
        }
        Assert.All(read, c => Assert.Contains(c, columns));

        // LoadFile takes the last item id from the first row of Settings
        using var lastItem = connection.CreateCommand();
        lastItem.CommandText = "SELECT Value FROM [Settings] WHERE Key='LastItem'";
        // The value must be the text "0"; a stored integer would not equal the string.
        Assert.Equal("0", lastItem.ExecuteScalar());
    }
}
