// Stand-in for enova365: Soneta.Business, the session with its modules, in-memory tables of rows and
// their keys, verifiers, transactions and the calculation log.
using System.Collections;
using System.Text;
using Soneta.Business.App;
using Soneta.Config;
using Soneta.Types;

namespace Soneta.Business
{
    public interface ISessionable
    {
        Session Session { get; }
    }

    public interface IRow
    {
    }

    /// <summary>Items of a session, each created once on first use.</summary>
    public class SessionItems<TInfo, TItem>
    {
        private readonly Dictionary<TInfo, TItem> items = new Dictionary<TInfo, TItem>();
        private readonly Func<TInfo, TItem> create;

        internal SessionItems(Func<TInfo, TItem> create) => this.create = create;
        internal IEnumerable<TItem> Created => items.Values;

        public TItem this[TInfo info] => items.TryGetValue(info, out var item) ? item : items[info] = create(info);
    }

    public class Session : ISessionable, IServiceProvider
    {
        /// <summary>
        /// A session is made here with new and no database behind it; enova365 opens a session from
        /// a login.
        /// </summary>
        public Session()
        {
            Modules = new SessionItems<ModuleInfo, Module>(info => info.Create(this));
            Tables = new SessionItems<TableInfo, Table>(info => info.CreateTable(this));
            Keys = new SessionItems<KeyInfo, Key>(info => info.Create(Tables[info.TableInfo]));
        }

        Session ISessionable.Session => this;
        public SessionItems<ModuleInfo, Module> Modules { get; }
        public SessionItems<TableInfo, Table> Tables { get; }
        public SessionItems<KeyInfo, Key> Keys { get; }
        public Verifiers Verifiers { get; } = new Verifiers();

        /// <summary>The services that the host registers, by the type asked for; none by default.</summary>
        public Dictionary<Type, object> Services { get; } = new Dictionary<Type, object>();
        public object GetService(Type serviceType) => Services.TryGetValue(serviceType, out var service) ? service : null;

        internal CfgNode ConfigRoot { get; set; }

        public Transaction Logout(bool editMode) => new Transaction(this, editMode);
    }

    public class Transaction : IDisposable
    {
        private readonly Session session;
        private readonly bool editMode;

        internal Transaction(Session session, bool editMode)
        {
            this.session = session;
            this.editMode = editMode;
        }

        /// <summary>Checks the session's verifiers and commits the added and changed rows.</summary>
        public void CommitUI()
        {
            if (!editMode) throw new InvalidOperationException("Transakcja tylko do odczytu");
            session.Verifiers.Check();
            foreach (var table in session.Tables.Created)
                foreach (var row in table)
                    row.Commit();
        }

        /// <summary>
        /// Disposing does nothing here, so uncommitted rows stay as they are; in enova365 disposing
        /// a transaction without a commit drops its changes.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class Module : ISessionable
    {
        protected Module(Session session) => Session = session;
        public Session Session { get; }
    }

    public enum RowState
    {
        None,
        Added,
        Unchanged,
        Modified
    }

    public enum AccessRights
    {
        Denied,
        ReadOnly,
        Granted
    }

    public class RowCreator
    {
    }

    public delegate void RowDelegate<T>(T row);
    public delegate void RowDelegate<T, V>(T row, ref V value);
    public delegate void RowAccessRightsDelegate<T>(T row, ref AccessRights rights);
    public delegate void RowReadOnlyDelegate<T>(T row, ref bool readOnly);

    [AttributeUsage(AttributeTargets.All)]
    public class RequiredAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class ParentTableAttribute : Attribute
    {
        public ParentTableAttribute(string table) => Table = table;
        public string Table { get; }
    }

    public class BusException : Exception
    {
        public BusException(string message) : base(message) { }
    }

    public class RequiredException : BusException
    {
        public RequiredException(IRow row, string field) : base($"Pole '{field}' jest wymagane ({row})") { }
    }

    public class ColReadOnlyException : BusException
    {
        public ColReadOnlyException(IRow row, string field) : base($"Pole '{field}' jest tylko do odczytu ({row})") { }
    }

    public abstract class Table : IEnumerable<Row>
    {
        private readonly List<Row> rows = new List<Row>();
        internal readonly List<Key> Keys = new List<Key>();

        public Session Session { get; internal set; }
        public TableInfo TableInfo { get; internal set; }

        /// <summary>The session's module whose class declares this table's class.</summary>
        public Module Module
        {
            get
            {
                for (var type = GetType(); type != null; type = type.BaseType)
                {
                    var module = Session.Modules.Created.FirstOrDefault(m => m.GetType() == type.DeclaringType);
                    if (module != null) return module;
                }
                return null;
            }
        }

        public Row this[int id] => rows.FirstOrDefault(r => r.ID == id);

        public Row[] this[int[] ids]
        {
            get
            {
                var result = (Row[])Array.CreateInstance(TableInfo.RowType, ids.Length);
                for (var i = 0; i < ids.Length; i++) result[i] = this[ids[i]];
                return result;
            }
        }

        public IQueryable<T> AsQuery<T>() => rows.Cast<T>().AsQueryable();

        /// <summary>Adds a new row: it gets its ID and is found in the table and its keys.</summary>
        public void AddRow(Row row)
        {
            rows.Add(row);
            foreach (var key in Keys) key.Reset();
            row.Added(this, rows.Count);
        }

        protected abstract Row CreateRow(RowCreator creator);
        protected abstract void PrepareNames(StringBuilder names, string divider);

        public IEnumerator<Row> GetEnumerator() => rows.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public abstract class GuidedTable : Table
    {
        public Row this[Guid guid] => this.OfType<GuidedRow>().FirstOrDefault(r => r.Guid == guid);
    }

    public abstract class Row : IRow, ISessionable
    {
        private Record record;

        public int ID { get; private set; }
        public Table Table { get; private set; }
        public Session Session => Table?.Session;
        public RowState State { get; private set; }

        protected abstract Row PrimaryRow { get; }
        protected abstract TableInfo TableInfo { get; }
        protected abstract void AssignRecord(Record rec);

        internal Record Data => GetRecord();

        protected Record GetRecord()
        {
            if (record == null)
            {
                record = TableInfo.CreateRecord();
                InitRecord(record);
                AssignRecord(record);
            }
            return record;
        }

        private protected virtual void InitRecord(Record rec)
        {
        }

        protected IRow GetRowReference(ref IRow field) => field;

        internal void Added(Table table, int id)
        {
            Table = table;
            ID = id;
            GetRecord();
            State = RowState.Added;
            OnAdded();
        }

        internal void Commit()
        {
            if (State == RowState.Added || State == RowState.Modified) State = RowState.Unchanged;
        }

        protected void GetEdit(bool getRecord, bool withoutEvents)
        {
            if (getRecord) GetRecord();
            if (State != RowState.Unchanged) return;
            State = RowState.Modified;
            if (!withoutEvents) OnEditing();
        }

        protected void ResyncSet(KeyInfo key) => Session.Keys[key].Reset();

        public bool IsReadOnly() => CalcReadOnly() || GetObjectRight() != AccessRights.Granted;
        public bool AllowsEditImportantFields(string field) => !IsReadOnly();

        public virtual AccessRights GetObjectRight() => CalcObjectRight();
        protected virtual AccessRights GetParentsObjectRight() => CalcParentsObjectRight();
        protected AccessRights CalcObjectRight() => GetParentsObjectRight();
        protected AccessRights CalcParentsObjectRight() => PrimaryRow?.GetObjectRight() ?? AccessRights.Granted;
        protected virtual bool CalcReadOnly() => false;

        protected virtual void OnAdded() { }
        protected virtual void OnLoaded() { }
        protected virtual void OnEditing() { }
        protected virtual void OnDeleting() { }
        protected virtual void OnDeleted() { }
        protected virtual void OnRepacked() { }
    }

    public abstract class GuidedRow : Row
    {
        private readonly bool isNew;

        protected GuidedRow(bool isNew) => this.isNew = isNew;
        public Guid Guid => ((GuidedRecord)Data).Guid;

        private protected override void InitRecord(Record rec)
        {
            if (isNew) ((GuidedRecord)rec).Guid = Guid.NewGuid();
        }
    }

    public abstract class Record
    {
        public abstract Record Clone();
        public abstract void Load(RecordReader reader);
    }

    public abstract class GuidedRecord : Record
    {
        public Guid Guid;
    }

    /// <summary>Reads a record's values in the order they were given.</summary>
    public class RecordReader
    {
        private readonly Queue<object> values;

        public RecordReader(params object[] values) => this.values = new Queue<object>(values);
        public Guid Read_guid() => (Guid)values.Dequeue();
        public IRow Read_Row(string table) => (IRow)values.Dequeue();
    }

    /// <summary>An index of a table's rows by the first value of their key data.</summary>
    public abstract class Key
    {
        private ILookup<object, Row> index;

        protected Key(Table table)
        {
            Table = table;
            table.Keys.Add(this);
        }

        public Table Table { get; }
        protected abstract object[] GetData(Row row, Record rec);
        internal void Reset() => index = null;
        internal IEnumerable<Row> Rows(object first) => (index ??= Table.ToLookup(r => GetData(r, r.Data)[0]))[first];
    }

    public abstract class Key<T> : Key where T : Row
    {
        protected Key(Table table) : base(table) { }
    }

    public class SubTable<T> : IEnumerable<T>
    {
        private readonly IEnumerable<T> rows;

        public SubTable(Key key, object value) : this(key.Rows(value).Cast<T>()) { }
        internal SubTable(IEnumerable<T> rows) => this.rows = rows;

        public View CreateView() => new View(rows.Cast<object>().ToArray());
        public IEnumerator<T> GetEnumerator() => rows.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class View : IEnumerable<object>
    {
        private readonly object[] rows;

        internal View(object[] rows) => this.rows = rows;
        public IEnumerator<object> GetEnumerator() => ((IEnumerable<object>)rows).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public abstract class RowCondition
    {
        internal abstract bool IsTrue(object row);
        public static RowCondition operator |(RowCondition a, RowCondition b) => new Or(a, b);

        private sealed class Or : RowCondition
        {
            private readonly RowCondition a, b;

            public Or(RowCondition a, RowCondition b)
            {
                this.a = a;
                this.b = b;
            }

            internal override bool IsTrue(object row) => a.IsTrue(row) || b.IsTrue(row);
        }
    }

    public abstract class FieldCondition : RowCondition
    {
        private readonly string field;

        protected FieldCondition(string field) => this.field = field;
        protected object FieldValue(object row) => row.GetType().GetProperty(field).GetValue(row);

        public class Equal : FieldCondition
        {
            private readonly object value;

            public Equal(string field, object value) : base(field) => this.value = value;
            internal override bool IsTrue(object row) => Equals(FieldValue(row), value);
        }
    }

    public class Verifiers
    {
        private readonly List<Verifier> items = new List<Verifier>();

        public void Add(Verifier verifier) => items.Add(verifier);

        internal void Check()
        {
            foreach (var verifier in items) verifier.Check();
            items.Clear();
        }
    }

    public abstract class Verifier
    {
        protected Verifier(IRow row, string field)
        {
            Row = row;
            Field = field;
        }

        public IRow Row { get; }
        public string Field { get; }
        protected abstract bool IsValid();
        protected abstract BusException Error();

        internal void Check()
        {
            if (!IsValid()) throw Error();
        }
    }

    public abstract class RequiredVerifier : Verifier
    {
        protected RequiredVerifier(IRow row, string field) : base(row, field) { }
        protected override BusException Error() => new RequiredException(Row, Field);
    }

    public class ImportantColumnVerifier<T> : Verifier where T : Row
    {
        public ImportantColumnVerifier(T row, string column) : base(row, column) { }
        protected override bool IsValid() => ((T)Row).AllowsEditImportantFields(Field);
        protected override BusException Error() => new ColReadOnlyException(Row, Field);
    }

    public interface IRecordInvoker<TRow, TResult>
    {
        TResult InvokeAction(Delegate action, Action<Record, Delegate> invoke);
    }

    /// <summary>Named flags and times kept on an object.</summary>
    public class Features : Dictionary<string, object>
    {
        public bool GetBool(string name) => TryGetValue(name, out var value) && (bool)value;
        public Time GetTime(string name) => TryGetValue(name, out var value) ? (Time)value : Time.Zero;
    }

    /// <summary>The calculation log: keeps its lines, indented.</summary>
    public class Log
    {
        private int indent;
        public List<string> Lines { get; } = new List<string>();

        public void WriteLine(string text) => Lines.Add(new string(' ', 2 * indent) + text);
        public void WriteLine(string format, params object[] args) => WriteLine(string.Format(format, args));

        public IDisposable IncrementIndent()
        {
            indent++;
            return new Indent(this);
        }

        private sealed class Indent : IDisposable
        {
            private Log log;

            public Indent(Log log) => this.log = log;

            public void Dispose()
            {
                if (log != null) log.indent--;
                log = null;
            }
        }
    }
}

namespace Soneta.Business.App
{
    public class ModuleInfo
    {
        private readonly Func<Session, Module> create;

        public ModuleInfo(Func<Session, Module> create) => this.create = create;
        internal Module Create(Session session) => create(session);
    }

    public abstract class TableInfo
    {
        private TableInfo(string name) => Name = name;

        public string Name { get; }
        public bool IsConfig { get; set; }
        internal abstract Type RowType { get; }
        internal abstract Table CreateTable(Session session);
        internal abstract Record CreateRecord();

        public class Create<TTable, TRow, TRecord> : TableInfo
            where TTable : Table, new() where TRow : Row where TRecord : Record, new()
        {
            public Create(string name) : base(name) { }
            internal override Type RowType => typeof(TRow);
            internal override Table CreateTable(Session session) => new TTable { Session = session, TableInfo = this };
            internal override Record CreateRecord() => new TRecord();
        }
    }

    public class KeyInfo
    {
        private readonly Func<Table, Key> create;

        public KeyInfo(TableInfo table, Func<Table, Key> create)
        {
            TableInfo = table;
            this.create = create;
        }

        public TableInfo TableInfo { get; }
        public string Name { get; set; }
        public string RelationTo { get; set; }
        public string[] KeyFields { get; set; }
        internal Key Create(Table table) => create(table);
    }
}

namespace Soneta.Langs
{
    [AttributeUsage(AttributeTargets.All)]
    public class TranslateIgnoreAttribute : Attribute
    {
    }
}
