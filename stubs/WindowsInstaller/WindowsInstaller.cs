// Stand-in for the Windows Installer's COM interop (Interop.WindowsInstaller, from msi.dll's type
// library): the installer object, its databases, views and records, with the members the
// ProductFrame common library calls. Mono cannot activate the installer by its ProgID, so the
// Installer interface names its class as an imported coclass does. The work is handed on to
// Debian's msitools: a database is a real MSI file that `msiinfo` opens, and a view reads its
// table with `msiinfo export`. Views understand "SELECT columns FROM table" only.
namespace WindowsInstaller
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Runtime.InteropServices;
    using System.Text.RegularExpressions;

    public enum MsiOpenDatabaseMode
    {
        msiOpenDatabaseModeReadOnly = 0
    }

    [ComImport, Guid("000C1090-0000-0000-C000-000000000046"), CoClass(typeof(InstallerClass))]
    public interface Installer
    {
        Database OpenDatabase(string DatabasePath, object OpenMode);
    }

    public interface Database
    {
        View OpenView(string Sql);
    }

    public interface View
    {
        void Execute(Record Params = null);
        Record Fetch();
        void Close();
    }

    public interface Record
    {
        string get_StringData(int Field);
    }

    public class InstallerClass : Installer
    {
        public Database OpenDatabase(string DatabasePath, object OpenMode)
        {
            Msiinfo("tables", DatabasePath);
            return new MsiFileDatabase(DatabasePath);
        }

        /// <summary>
        /// Runs msiinfo and returns its output; a failure becomes the COMException the installer
        /// throws, with the end of msiinfo's last message.
        /// </summary>
        internal static string Msiinfo(params string[] args)
        {
            ProcessStartInfo info = new ProcessStartInfo("msiinfo", "\"" + string.Join("\" \"", args) + "\"");
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            using (Process process = Process.Start(info))
            {
                System.Threading.Tasks.Task<string> error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    string message = error.Result.Trim();
                    throw new COMException(message.Substring(message.LastIndexOf(": ") + 1).Trim(), unchecked((int)0x80004005));
                }
                return output;
            }
        }
    }

    class MsiFileDatabase : Database
    {
        private string path;

        public MsiFileDatabase(string path)
        {
            this.path = path;
        }

        public View OpenView(string Sql)
        {
            Match match = Regex.Match(Sql, @"^\s*SELECT\s+(.+?)\s+FROM\s+`?(\w+)`?\s*$", RegexOptions.IgnoreCase);
            if (!match.Success)
                throw new COMException("OpenView,Sql: " + Sql, unchecked((int)0x80004005));
            return new TableView(this.path, match.Groups[2].Value, match.Groups[1].Value.Replace("`", "").Split(','));
        }
    }

    class TableView : View
    {
        private string path, table;
        private string[] columns;
        private Queue<Record> rows = new Queue<Record>();

        public TableView(string path, string table, string[] columns)
        {
            this.path = path;
            this.table = table;
            this.columns = columns;
        }

        /// <summary>
        /// Reads the table as msiinfo exports it: column names, column types, table name and keys,
        /// then one tab-separated line per row.
        /// </summary>
        public void Execute(Record Params = null)
        {
            string[] lines = InstallerClass.Msiinfo("export", this.path, this.table).Replace("\r", "").Split('\n');
            List<string> names = new List<string>(lines[0].Split('\t'));
            int[] indexes = new int[this.columns.Length];
            for (int c = 0; c < indexes.Length; c++)
            {
                indexes[c] = names.IndexOf(this.columns[c].Trim());
                if (indexes[c] < 0)
                    throw new COMException("Execute,Params: no column " + this.columns[c].Trim() + " in " + this.table, unchecked((int)0x80004005));
            }
            this.rows.Clear();
            for (int i = 3; i < lines.Length; i++)
            {
                if (lines[i].Length == 0)
                    continue;
                string[] values = lines[i].Split('\t');
                string[] selected = new string[indexes.Length];
                for (int c = 0; c < indexes.Length; c++)
                    selected[c] = values[indexes[c]];
                this.rows.Enqueue(new Row(selected));
            }
        }

        public Record Fetch()
        {
            return this.rows.Count > 0 ? this.rows.Dequeue() : null;
        }

        public void Close()
        {
            this.rows.Clear();
        }
    }

    class Row : Record
    {
        private string[] fields;

        public Row(string[] fields)
        {
            this.fields = fields;
        }

        public string get_StringData(int Field)
        {
            return this.fields[Field - 1];
        }
    }
}
