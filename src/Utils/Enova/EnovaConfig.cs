/*
 * Base class that keeps typed settings in the enova configuration tree under a fixed node path.
 * The constructor checks the path and session and takes the configuration root. GetNode and
 * SetValue walk the path inside an edit transaction and create missing nodes. GetValue walks it
 * read-only and returns a default when a node or attribute is missing. SetValue stores enums as
 * names and byte arrays as MemoBin; GetValue reverses these and resolves stored Guids to rows of
 * the requested type.
 */
using DorbeNor.Utils.ExtensionMethods;
using Soneta.Business;
using Soneta.Config;
using System;
using System.Linq;
using System.Reflection;

namespace DorbeNor.Utils.Enova
{
    public abstract class EnovaConfig : ISessionable
    {
        public EnovaConfig(ISessionable sessionable, params string[] path)
        {
            // A path with at least one non-blank element is accepted, and any blank elements in it
            // are kept.
            if (path is null || path.All(string.IsNullOrWhiteSpace))
                throw new ArgumentException($"{nameof(path)} cannot be null or empty");

            Path = path;

            if (sessionable?.Session is not Session session)
                throw new ArgumentNullException(nameof(sessionable));

            this.session = session;

            var cfgManager = new CfgManager(sessionable.Session);
            Root = cfgManager.Root;
        }

        private readonly Session session;
        /// <summary>
        /// Looked up once by reflection; its result for a CLR type becomes the attribute type in
        /// SetValue.
        /// </summary>
        private static readonly MethodInfo TypeToEnumMethodInfo = typeof(CfgAttribute).GetMethod("TypeToEnum", BindingFlags.Static | BindingFlags.NonPublic);

        protected string[] Path { get; }
        protected CfgNode Root { get; }

        Session ISessionable.Session => session;

        protected CfgNode GetNode()
        {
            using var t = session.Logout(true);
            var node = Root;

            for (var i = 0; i < Path.Length; i++)
            {
                var subNode = node.FindSubNode(Path[i], false);
                // Missing nodes are created, the last path element as a Leaf and the earlier ones
                // as Node.
                subNode ??= node.AddNode(Path[i], i + 1 == Path.Length
                    ? CfgNodeType.Leaf
                    : CfgNodeType.Node);

                node = subNode;
            }

            t.Commit();

            return node;
        }

        protected void SetValue<T>(string name, T value)
        {
            // Only the last 40 characters are kept, as in GetValue, so names that differ only
            // before those characters share one attribute.
            name = name.Right(40);

            using var t = session.Logout(true);
            var node = Root;

            for (var i = 0; i < Path.Length; i++)
            {
                var subNode = node.FindSubNode(Path[i], false);
                subNode ??= node.AddNode(Path[i], i + 1 == Path.Length
                    ? CfgNodeType.Leaf
                    : CfgNodeType.Node);

                node = subNode;
            }

            (var type, var output) = GetAndProcessAttributeType(value, value);

            var attr = node.FindAttribute(name, false);
            if (attr is not null)
                attr.Value = output;
            else
                node.AddAttribute(name, type, output);

            t.Commit();
        }

        protected T GetValue<T>(string name, T defaultValue = default)
        {
            name = name.Right(40);

            // Read-only walk: no transaction is opened and nothing is created.
            var node = Root;

            foreach (var p in Path)
            {
                node = node.FindSubNode(p, false);

                if (node is null)
                    return defaultValue;
            }

            var val = node.FindAttribute(name, false)?.Value;

            if (val is null)
                return defaultValue;

            // Enums are stored by name; a stored name that T does not declare falls through to the
            // cast below.
            if (typeof(T).IsEnum && Enum.GetNames(typeof(T)).Contains(val.ToString()))
                return (T)Enum.Parse(typeof(T), val.ToString() ?? string.Empty);

            if (val is Guid guid)
            {
                if (typeof(T) != typeof(Guid))
                {
                    // A Guid read as a non-Guid T is taken as a row id in T's table; if there is
                    // no such table or row, the default is returned.
                    if (session.Tables[typeof(T)] is not GuidedTable table || !table.Contains(guid))
                        return defaultValue;

                    return (T)(object)table[guid];
                }
            }

            if (val is MemoBin memoBin)
            {
                if (typeof(T) == typeof(byte[]))
                    return (T)(object)memoBin.Data;
            }

            // Other values are cast directly, so T must match the type of the stored value.
            return (T)val;
        }

        private static (AttributeType, object) GetAndProcessAttributeType<T>(T value, object output)
        {
            if (typeof(T) == typeof(byte[]))
            {
                output = (MemoBin)(byte[])(object)value;
            }

            if (typeof(T).IsEnum)
            {
                output = value.ToString();
            }

            // The attribute type comes from typeof(T), not from the converted output.
            return ((AttributeType)TypeToEnumMethodInfo.Invoke(null, [typeof(T)]), output);
        }
    }
}
