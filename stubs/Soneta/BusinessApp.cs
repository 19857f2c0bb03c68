// Stand-in for the host's API (Soneta.Business.App: database, login, application, message box), written for this add-on; not the product.
using System;
using System.Collections.Generic;
using Soneta.Config;
using Soneta.Core;

namespace Soneta.Business.App
{
    /// <summary>
    /// One company's database, held in memory. Its rows are shared by every session of every login.
    /// </summary>
    public class Database
    {
        private int lastId;

        internal List<Row> Rows { get; } = [];
        internal CfgNode CfgRoot { get; }
        internal CoreConfig Config { get; } = new();
        internal List<Operator> Operators { get; } = [];

        public Database()
        {
            CfgRoot = new CfgNode("Root", CfgNodeType.Node, null);
            Add(CfgRoot);
        }

        internal void Add(Row row)
        {
            if (row.ID == 0)
                row.ID = ++lastId;
            var index = Rows.FindLastIndex(r => r.ID < row.ID) + 1;
            if (index >= Rows.Count || Rows[index] != row)
                Rows.Insert(index, row);
        }

        internal void Remove(Row row) => Rows.Remove(row);
    }

    public class Operator(int id, string name)
    {
        public int ID { get; } = id;
        public string Name { get; } = name;
    }

    public class Login
    {
        public Login(Database database, string userName)
        {
            Database = database;
            UserName = userName;
            Operator = database.Operators.Find(o => o.Name == userName);
            if (Operator == null)
                database.Operators.Add(Operator = new Operator(database.Operators.Count + 1, userName));
        }

        internal Database Database { get; }
        public string UserName { get; }
        public Operator Operator { get; }

        public Session CreateSession(bool readOnly, bool config) => new(this);
    }

    public class BusApplication
    {
        public static BusApplication Instance { get; } = new();

        /// <summary>This stand-in is a local (not 365) installation.</summary>
        public bool Is365 => false;
    }

    public enum _MessageBoxButtons { YesNo }

    public enum _MessageBoxIcon { Question }

    public enum _DialogResult { No, Yes }

    public interface IMessageBoxService
    {
        _DialogResult Show(string text, string caption, _MessageBoxButtons buttons, _MessageBoxIcon icon);
    }

    /// <summary>Prints the question and reads the answer from standard input: t or y is Yes, anything else or no input is No.</summary>
    internal class ConsoleMessageBoxService : IMessageBoxService
    {
        public _DialogResult Show(string text, string caption, _MessageBoxButtons buttons, _MessageBoxIcon icon)
        {
            Console.WriteLine($"{caption}: {text} [t/n]");
            var answer = Console.In.ReadLine()?.Trim().ToLowerInvariant();
            return answer is "t" or "y" or "tak" or "yes" ? _DialogResult.Yes : _DialogResult.No;
        }
    }
}
