// Stand-in for the host's API (Soneta.Business: rows, sessions, transactions, tables, keys, conditions, features, context), written for this add-on; not the product.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Soneta.Business.App;
using Soneta.Business.Db;
using Soneta.Business.UI;
using Soneta.Config;
using Soneta.Kadry;
using Soneta.Types;

namespace Soneta.Business
{
    public interface ISessionable
    {
        Session Session { get; }
    }

    /// <summary>Names the table that holds the rows of a class (its feature definitions use that name).</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class TableAttribute(string name) : Attribute
    {
        public string Name { get; } = name;

        internal static string NameOf(Type type) => type.GetCustomAttribute<TableAttribute>(true)?.Name ?? type.Name;
    }

    /// <summary>
    /// A row of the in-memory database. Every session of a login sees the same row objects; Session is the session the row
    /// was last reached through.
    /// </summary>
    public abstract class Row : ISessionable
    {
        private FeatureCollection features;

        public int ID { get; internal set; }
        public Guid Guid { get; } = Guid.NewGuid();
        public Session Session { get; internal set; }
        public FeatureCollection Features => features ??= new FeatureCollection(this);

        public void Delete() => Session.DeleteRow(this);

        protected internal virtual void OnAdded() { }
        protected internal virtual void OnDeleted() { }

        /// <summary>Rows of the database that belong to this one, reached through this row's session.</summary>
        protected SubTable<T> Query<T>(Func<T, bool> where) where T : Row => new(Session, Session.Database.Rows.OfType<T>().Where(where));
    }

    public interface ITransaction : IDisposable
    {
        void Commit();
        void CommitUI();
    }

    /// <summary>
    /// A unit of work on a login's database. Rows added and deleted are recorded in the innermost open transaction, or in the
    /// session when none is open; Save keeps them, disposing the session without Save undoes them.
    /// </summary>
    public class Session : ISessionable, IServiceProvider, IDisposable
    {
        private readonly List<Transaction> open = [];
        private readonly List<(Row Row, bool Added)> pending = [];

        internal Session(Login login) => Login = login;

        public Login Login { get; }
        Session ISessionable.Session => this;
        internal Database Database => Login.Database;
        public Tables Tables => new(this);
        public Modules Modules => new(this);

        public Row this[Row row] => Get(row);

        public T Get<T>(T row) where T : Row
        {
            if (row != null)
                row.Session = this;
            return row;
        }

        public T Get<T>() where T : class => (T)typeof(T).GetMethod("GetInstance", [typeof(ISessionable)])!.Invoke(null, [this]);

        public ITransaction Logout(bool editMode)
        {
            var transaction = new Transaction(this, open.LastOrDefault());
            open.Add(transaction);
            return transaction;
        }

        public T AddRow<T>(T row) where T : Row
        {
            Database.Add(row);
            row.Session = this;
            Record(row, true);
            row.OnAdded();
            return row;
        }

        internal void DeleteRow(Row row)
        {
            Database.Remove(row);
            Record(row, false);
            row.OnDeleted();
        }

        private void Record(Row row, bool added) => (open.Count > 0 ? open[^1].Changes : pending).Add((row, added));

        /// <summary>
        /// Save only empties the list of changes made outside any transaction, so a later Dispose
        /// no longer undoes them. It writes nothing, because the rows already sit in the in-memory
        /// list shared by every session. In the host, Save writes the session's changes to the
        /// database. Changes still held by an open transaction are not kept and are still undone
        /// when the session is disposed.
        /// </summary>
        public void Save() => pending.Clear();

        public void Dispose()
        {
            Undo(pending);
            foreach (var transaction in open.ToArray())
                transaction.Dispose();
        }

        private void Undo(List<(Row Row, bool Added)> changes)
        {
            for (var i = changes.Count - 1; i >= 0; i--)
            {
                if (changes[i].Added)
                    Database.Remove(changes[i].Row);
                else
                    Database.Add(changes[i].Row);
            }
            changes.Clear();
        }

        public T GetService<T>() => (T)GetService(typeof(T));

        public object GetService(Type serviceType) =>
            serviceType == typeof(IReportService) ? new ReportService()
            : serviceType == typeof(IMessageBoxService) ? new ConsoleMessageBoxService()
            : null;

        private sealed class Transaction(Session session, Transaction parent) : ITransaction
        {
            public List<(Row Row, bool Added)> Changes { get; } = [];

            public void Commit()
            {
                (parent?.Changes ?? session.pending).AddRange(Changes);
                Changes.Clear();
            }

            public void CommitUI() => Commit();

            public void Dispose()
            {
                session.Undo(Changes);
                session.open.Remove(this);
            }
        }
    }

    public class Modules(Session session)
    {
        public KadryModule Kadry => KadryModule.GetInstance(session);
    }

    public class Tables(Session session)
    {
        public GuidedTable this[Type rowType] => typeof(Row).IsAssignableFrom(rowType) ? new GuidedTable(session, rowType) : null;
    }

    /// <summary>The rows of one class in the session's database.</summary>
    public class Table : IEnumerable
    {
        internal Table(Session session, Type rowType) => (Session, RowType) = (session, rowType);

        public Session Session { get; }
        internal Type RowType { get; }
        public string TableName => TableAttribute.NameOf(RowType);

        internal IEnumerable<Row> Rows => Session.Database.Rows.Where(RowType.IsInstanceOfType).Select(Session.Get).ToList();
        IEnumerator IEnumerable.GetEnumerator() => Rows.GetEnumerator();
    }

    public class GuidedTable : Table
    {
        internal GuidedTable(Session session, Type rowType) : base(session, rowType) { }

        public bool Contains(Guid guid) => Rows.Any(r => r.Guid == guid);
        public Row this[Guid guid] => Rows.FirstOrDefault(r => r.Guid == guid);
    }

    public class Table<T> : GuidedTable, IEnumerable<T> where T : Row
    {
        internal Table(Session session) : base(session, typeof(T)) { }

        public T AddRow(T row) => Session.AddRow(row);
        public T this[int id] => this.FirstOrDefault(r => r.ID == id);

        public IEnumerator<T> GetEnumerator() => Rows.Cast<T>().GetEnumerator();
    }

    /// <summary>A unique key: the row whose key values equal the given ones, or null.</summary>
    public class Key<T>(Table<T> table, Func<T, object[]> key) where T : Row
    {
        public T this[params object[] values] => table.FirstOrDefault(r => Matches(key(r), values));

        internal static bool Matches(object[] rowValues, object[] values) => values.Select((v, i) => Equals(rowValues[i], v)).All(b => b);
    }

    /// <summary>A non-unique key: the rows whose leading key values equal the given ones, or that meet a condition.</summary>
    public class SubKey<T>(Table<T> table, Func<T, object[]> key) where T : Row
    {
        public SubTable<T> this[params object[] values] => values is [RowCondition condition]
            ? new SubTable<T>(table.Session, table.Where(condition.Match))
            : new SubTable<T>(table.Session, table.Where(r => Key<T>.Matches(key(r), values)));
    }

    /// <summary>A snapshot of rows, ordered as the database holds them.</summary>
    public class SubTable : ICollection
    {
        private protected readonly List<Row> items;

        internal SubTable(Session session, IEnumerable<Row> rows) => items = rows.Select(r => session?.Get(r) ?? r).ToList();

        public int Count => items.Count;
        public bool IsEmpty => items.Count == 0;
        public View<Row> CreateView() => new(items);
        public IEnumerator GetEnumerator() => items.GetEnumerator();
        public void CopyTo(Array array, int index) => ((ICollection)items).CopyTo(array, index);
        public bool IsSynchronized => false;
        public object SyncRoot => this;
    }

    public class SubTable<T> : SubTable, IEnumerable<T> where T : Row
    {
        internal SubTable(Session session, IEnumerable<T> rows) : base(session, rows) { }

        public SubTable<T> this[RowCondition condition] => new(null, this.Where(condition.Match));
        public new View<T> CreateView() => new(items.Cast<T>());
        public new IEnumerator<T> GetEnumerator() => items.Cast<T>().GetEnumerator();
    }

    public class View<T> : ICollection, IEnumerable<T>
    {
        private readonly List<T> items;

        internal View(IEnumerable<T> rows) => items = rows.ToList();

        public T GetFirst() => items.FirstOrDefault();
        public int Count => items.Count;
        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
        public void CopyTo(Array array, int index) => ((ICollection)items).CopyTo(array, index);
        public bool IsSynchronized => false;
        public object SyncRoot => this;
    }

    /// <summary>A condition on a row, evaluated in memory. Paths are dotted property paths; a segment after "Features" reads that feature.</summary>
    public abstract class RowCondition
    {
        internal abstract bool Match(object row);

        public static RowCondition operator &(RowCondition a, RowCondition b) => new And(a, b);

        /// <summary>The field, a FromTo, contains the value.</summary>
        public static RowCondition Contains(string path, object value) => new ContainsValue(path, value);

        internal static object ValueOf(object row, string path)
        {
            var current = row;
            var parts = path.Split('.');
            for (var i = 0; i < parts.Length && current != null; i++)
            {
                if (parts[i] == "Features" && current is Row r && i + 1 < parts.Length)
                    current = r.Features[parts[++i]];
                else
                    current = (current.GetType().GetProperties().FirstOrDefault(p => p.Name == parts[i])
                        ?? throw new ArgumentException($"Brak pola {parts[i]} w {current.GetType().Name}")).GetValue(current);
            }
            return current;
        }

        private sealed class And(RowCondition a, RowCondition b) : RowCondition
        {
            internal override bool Match(object row) => a.Match(row) && b.Match(row);
        }

        private sealed class ContainsValue(string path, object value) : RowCondition
        {
            internal override bool Match(object row) => ValueOf(row, path) is FromTo okres && okres.Contains((Date)value);
        }
    }

    public abstract class FieldCondition(string path, object value) : RowCondition
    {
        protected string Path { get; } = path;
        protected object Value { get; } = value;

        /// <summary>The field equals the value; an unset feature counts as the value type's default.</summary>
        public class Equal(string path, object value) : FieldCondition(path, value)
        {
            internal override bool Match(object row)
            {
                var current = ValueOf(row, Path);
                if (current == null && Value is ValueType)
                    current = Activator.CreateInstance(Value.GetType());
                return Equals(current, Value);
            }
        }

        /// <summary>The field, a Date, lies in the period.</summary>
        public class Contain(string path, FromTo value) : FieldCondition(path, value)
        {
            internal override bool Match(object row) => ValueOf(row, Path) is Date date && ((FromTo)Value).Contains(date);
        }
    }

    /// <summary>
    /// The features of a row. A feature with a history definition gives a HistoryFeature; unset values give the type's default.
    /// </summary>
    public class FeatureCollection(Row row) : IEnumerable<KeyValuePair<string, object>>
    {
        private readonly Dictionary<string, object> values = [];

        public object this[string name]
        {
            get
            {
                if (values.TryGetValue(name, out var value))
                    return value;
                var table = TableAttribute.NameOf(row.GetType());
                var definition = row.Session?.Database.Rows.OfType<FeatureDefinition>().FirstOrDefault(d => d.TableName == table && d.Name == name);
                return definition is { History: true } ? values[name] = new HistoryFeature() : null;
            }
            set => values[name] = value;
        }

        public string GetString(string name) => this[name]?.ToString();
        public bool GetBool(string name) => this[name] is true;
        public int GetInt(string name) => this[name] is int i ? i : 0;
        public Time GetTime(string name) => this[name] is Time t ? t : Time.Zero;
        public FromTo GetFromTo(string name) => this[name] is FromTo f ? f : default;

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => values.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A feature whose value changes over time: a value set for a date holds from that date on.</summary>
    public class HistoryFeature
    {
        private readonly SortedDictionary<Date, object> values = [];

        public object this[Date date]
        {
            get => values.LastOrDefault(v => v.Key <= date).Value;
            set => values[date] = value;
        }

        public override string ToString() => string.Join("; ", values.Select(v => $"od {v.Key}: {v.Value}"));
    }

    public class BusinessModule
    {
        private readonly Session session;
        private BusinessModule(Session session) => this.session = session;
        public static BusinessModule GetInstance(ISessionable sessionable) => new(sessionable.Session);

        public FeatureDefs FeatureDefs => new(session);
        public CfgNodes CfgNodes => new(session);
        public Table<Attachment> Attachments => new(session);
    }

    public class FeatureDefs : Table<FeatureDefinition>
    {
        internal FeatureDefs(Session session) : base(session) { }
        public Key<FeatureDefinition> ByName => new(this, d => [d.TableName, d.Name]);
    }

    public class CfgNodes : Table<CfgNode>
    {
        internal CfgNodes(Session session) : base(session) { }
        public CfgNode Root => Session.Get(Session.Database.CfgRoot);
    }

    /// <summary>Binary data kept in a row or a setting.</summary>
    public class MemoBin(byte[] data)
    {
        public byte[] Data { get; } = data;
        public System.IO.Stream GetStream() => new System.IO.MemoryStream(Data, false);
        public static explicit operator MemoBin(byte[] data) => new(data);
    }

    /// <summary>The context of an action: the session, the selected rows and whatever else was set, by type.</summary>
    public class Context(Session session) : ISessionable
    {
        private readonly Dictionary<Type, object> entries = [];

        public static Context Empty => new(null);
        public Session Session { get; } = session;
        public Login Login => Session?.Login;
        internal IReadOnlyDictionary<Type, object> Entries => entries;

        public Context Clone(Session session)
        {
            var clone = new Context(session);
            foreach (var entry in entries)
                clone.entries[entry.Key] = entry.Value;
            return clone;
        }

        public void Set(object value) => entries[value.GetType()] = value;
        public void Set(Type type, object value, bool readOnly) => entries[type] = value;

        public object this[Type type, bool throwException]
        {
            get
            {
                if (entries.TryGetValue(type, out var value))
                    return value;
                if (type == typeof(Session))
                    return Session;
                if (type == typeof(Login))
                    return Login;
                value = entries.Values.FirstOrDefault(type.IsInstanceOfType);
                return value ?? (throwException ? throw new KeyNotFoundException($"Brak {type.Name} w kontekście") : null);
            }
        }
    }

    public class ContextBase(Context context)
    {
        public Context Context { get; } = context;
    }

    public interface INavigatorContext
    {
        object SelectedRows { get; }
    }

    public interface ILoginListener
    {
        void BeforeLogin(Session session);
        void AfterLogin(Login login);
        void BeforeUnlogin(Login login);
    }

    public interface ISessionListener
    {
        void Created(Session session);
        void BusinessCommit(Session session);
        void Saving(Session session);
        void Saved(Session session);
        void ServerSaving(Session session);
        void ServerSaved(Session session);
        void OnLoaded(Row row);
        void OnAdded(Row row);
        void OnDeleting(Row row);
        void OnDeleted(Row row);
    }

    /// <summary>A named log; when shown, its lines go to the console.</summary>
    public class Log(string name, bool show)
    {
        public void WriteLine(string line)
        {
            if (show)
                Console.WriteLine($"{name}: {line}");
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class WorkerAttribute(Type workerType, Type dataType = null) : Attribute
    {
        public Type WorkerType { get; } = workerType;
        public Type DataType { get; } = dataType;
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter)]
    public sealed class ContextAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class RequiredAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ActionAttribute(string caption) : Attribute
    {
        public string Caption { get; } = caption;
        public ActionMode Mode { get; set; }
        public ActionTarget Target { get; set; }
        public ActionIcon Icon { get; set; }
        public string Description { get; set; }
        public int Priority { get; set; }
    }

    [Flags]
    public enum ActionMode { Normal = 1, Progress = 2, ConfirmSave = 4, SingleSession = 8, ConfirmSession = 16, ReadOnlySession = 32 }

    [Flags]
    public enum ActionTarget { Menu = 1, ToolbarWithText = 2, Module = 4 }

    public enum ActionIcon { Run, Zoom, Recalculate, RedStone, SHIELDEXCLAMATION }
}

namespace Soneta.Business.Db
{
    public enum FeatureTypeNumber { String, Date, Reference }

    [Table("FeatureDefs")]
    public class FeatureDefinition(string tableName) : Row
    {
        public string TableName { get; } = tableName;
        public string Name { get; set; }
        public FeatureTypeNumber TypeNumber { get; set; }
        /// <summary>The feature keeps its values by date.</summary>
        public bool History { get; set; }
    }

    public enum AccessRights { FullAccess, ReadOnly }

    /// <summary>A file attached to a row.</summary>
    [Table("Attachments")]
    public class Attachment(Row parent, string name, byte[] data) : Row
    {
        public Row Parent { get; } = parent;
        public string Name { get; } = name;
        public MemoBin DataStream { get; } = new(data);
        public AccessRights AccessRight { get; set; }
    }
}
