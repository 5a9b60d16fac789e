// Stand-in for enova365: Soneta.Config, the configuration tree of a session's database.
using Soneta.Business;

namespace Soneta.Config
{
    public enum CfgNodeType
    {
        Branch,
        Leaf
    }

    public enum AttributeType
    {
        Enum
    }

    public class CfgManager
    {
        /// <summary>
        /// The tree is kept in memory on the session and starts empty; in enova365 it is read from
        /// the database.
        /// </summary>
        public CfgManager(Session session) => Root = session.ConfigRoot ??= new CfgNode(session, "", CfgNodeType.Branch);
        public CfgNode Root { get; }
    }

    public class CfgNode
    {
        private readonly List<CfgNode> nodes = new List<CfgNode>();
        private readonly List<CfgAttribute> attributes = new List<CfgAttribute>();

        internal CfgNode(Session session, string name, CfgNodeType type)
        {
            Session = session;
            Name = name;
            Type = type;
        }

        public Session Session { get; }
        public string Name { get; }
        public CfgNodeType Type { get; }

        public CfgNode FindSubNode(string name) => nodes.FirstOrDefault(n => n.Name == name);

        public CfgNode AddNode(string name, CfgNodeType type)
        {
            var node = new CfgNode(Session, name, type);
            nodes.Add(node);
            return node;
        }

        public CfgAttribute FindAttribute(string name) => attributes.FirstOrDefault(a => a.Name == name);

        public CfgAttribute AddAttribute(string name, AttributeType type, object value)
        {
            var attribute = new CfgAttribute(name, type) { Value = value };
            attributes.Add(attribute);
            return attribute;
        }
    }

    public class CfgAttribute
    {
        internal CfgAttribute(string name, AttributeType type)
        {
            Name = name;
            Type = type;
        }

        public string Name { get; }
        public AttributeType Type { get; }
        public object Value { get; set; }
    }
}
