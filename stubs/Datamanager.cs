// Stand-in for the data kernel of the torneTec EIF framework, which can't be had: its types, objects
// and relations, all held in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using torneTec.EIF.Datamanager.Base;
using torneTec.EIF.Datamanager.Base.Relation;

namespace torneTec.EIF.Datamanager
{
    /// <summary>
    /// Access to the data kernel.
    /// </summary>
    public class Access
    {
        /// <summary>
        /// The kernel's generators, relations and values.
        /// </summary>
        public DataAspect DataAspect { get; } = new DataAspect();
    }

    /// <summary>
    /// Makes objects.
    /// </summary>
    public interface IGenerator<T>
    {
        /// <summary>
        /// Makes the object that the arguments describe.
        /// </summary>
        T Generate(params object[] args);

        /// <summary>
        /// Makes the objects that the arguments describe, as a list.
        /// </summary>
        IEnumerable<T> GenerateMultiple(int count, params object[] args);
    }

    /// <summary>
    /// Reads a value of objects.
    /// </summary>
    public interface IDataAccessor<T>
    {
        /// <summary>
        /// Reads the value of the object.
        /// </summary>
        T GetValue(IObjectBase objectBase);
    }

    /// <summary>
    /// Undo and redo of changes to the data kernel.
    /// </summary>
    public interface IFUndoRedo
    {
    }

    /// <summary>
    /// A generator that makes its objects through a function.
    /// </summary>
    public class Generator : IGenerator<IObjectBase>
    {
        #region Private Members
        private Func<int, object[], IEnumerable<IObjectBase>> generate;
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="generate">makes the objects of a count and arguments</param>
        public Generator(Func<int, object[], IEnumerable<IObjectBase>> generate)
        {
            this.generate = generate;
        }

        /// <summary>
        /// Makes the object that the arguments describe.
        /// </summary>
        public IObjectBase Generate(params object[] args)
        {
            return GenerateMultiple(1, args).FirstOrDefault();
        }

        /// <summary>
        /// Makes the objects that the arguments describe, as a list.
        /// </summary>
        public IEnumerable<IObjectBase> GenerateMultiple(int count, params object[] args)
        {
            return generate(count, args).ToList();
        }
    }

    /// <summary>
    /// Reads a named value of objects: 0x hex or decimal numbers, true or false; missing is the default.
    /// </summary>
    public class DataAccessor<T> : IDataAccessor<T>
    {
        #region Private Members
        private string name;
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">the name of the value</param>
        public DataAccessor(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Reads the value of the object.
        /// </summary>
        public T GetValue(IObjectBase objectBase)
        {
            string text;
            if (!((ObjectBase)objectBase).Values.TryGetValue(name, out text))
            {
                return default(T);
            }
            if (typeof(T) != typeof(string) && text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                return (T)Convert.ChangeType(Convert.ToUInt64(text.Substring(2), 16), typeof(T));
            }
            return (T)Convert.ChangeType(text, typeof(T));
        }
    }
}

namespace torneTec.EIF.Datamanager.Base
{
    /// <summary>
    /// An object of the data kernel.
    /// </summary>
    public interface IObjectBase
    {
    }

    /// <summary>
    /// An object of the data kernel: a set of named values.
    /// </summary>
    public class ObjectBase : IObjectBase
    {
        /// <summary>
        /// Constructor: each child element of the node gives one value.
        /// </summary>
        public ObjectBase(XmlNode node)
        {
            foreach (XmlElement child in node.ChildNodes.OfType<XmlElement>())
            {
                Values[child.Name] = child.InnerText.Trim();
            }
        }

        /// <summary>
        /// Constructor: names, each followed by its value.
        /// </summary>
        public ObjectBase(params object[] namesAndValues)
        {
            for (int index = 0; index < namesAndValues.Length; index += 2)
            {
                Values[(string)namesAndValues[index]] = namesAndValues[index + 1].ToString();
            }
        }

        /// <summary>
        /// The values by name, as text.
        /// </summary>
        public Dictionary<string, string> Values { get; } = new Dictionary<string, string>();
    }
}

namespace torneTec.EIF.Datamanager.Base.Relation
{
    /// <summary>
    /// Access to a relation of parents and children.
    /// </summary>
    public interface IRelationAccessor
    {
        /// <summary>
        /// The nodes without a parent.
        /// </summary>
        IEnumerable<IObjectBase> TopNodes { get; }

        /// <summary>
        /// The children of the parent.
        /// </summary>
        IEnumerable<IObjectBase> Children(IObjectBase parent);

        /// <summary>
        /// Puts the children under the parent, or as top nodes when the parent is null.
        /// </summary>
        void Add(IEnumerable<IObjectBase> children, IObjectBase parent);
    }

    /// <summary>
    /// A plain relation: a node added under a parent is no longer a top node.
    /// </summary>
    public class PlainRelation : IRelationAccessor
    {
        #region Private Members
        private List<IObjectBase> topNodes = new List<IObjectBase>();
        private Dictionary<IObjectBase, List<IObjectBase>> children = new Dictionary<IObjectBase, List<IObjectBase>>();
        #endregion

        /// <summary>
        /// The nodes without a parent.
        /// </summary>
        public virtual IEnumerable<IObjectBase> TopNodes
        {
            get { return topNodes; }
        }

        /// <summary>
        /// The children of all parents.
        /// </summary>
        public IEnumerable<IObjectBase> AllChildren
        {
            get { return children.Values.SelectMany(list => list); }
        }

        /// <summary>
        /// The children of the parent.
        /// </summary>
        public IEnumerable<IObjectBase> Children(IObjectBase parent)
        {
            List<IObjectBase> list;
            return children.TryGetValue(parent, out list) ? list : new List<IObjectBase>();
        }

        /// <summary>
        /// Puts the children under the parent, or as top nodes when the parent is null.
        /// </summary>
        public void Add(IEnumerable<IObjectBase> children, IObjectBase parent)
        {
            List<IObjectBase> added = children.ToList();
            if (parent == null)
            {
                topNodes.AddRange(added);
                return;
            }
            if (!this.children.ContainsKey(parent))
            {
                this.children[parent] = new List<IObjectBase>();
            }
            this.children[parent].AddRange(added);
            topNodes.RemoveAll(added.Contains);
        }
    }

    /// <summary>
    /// A relation whose top nodes are given once; children can be added.
    /// </summary>
    public class TopNodesAccessorConstant : PlainRelation
    {
        #region Private Members
        private List<IObjectBase> constantTopNodes;
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="topNodes">the top nodes</param>
        public TopNodesAccessorConstant(IEnumerable<IObjectBase> topNodes)
        {
            constantTopNodes = topNodes.ToList();
        }

        /// <summary>
        /// The given top nodes.
        /// </summary>
        public override IEnumerable<IObjectBase> TopNodes
        {
            get { return constantTopNodes; }
        }
    }

    /// <summary>
    /// A view of other relations, computed anew at each call; what it does not define is not supported.
    /// </summary>
    public class RelationView : IRelationAccessor
    {
        #region Private Members
        private Func<IEnumerable<IObjectBase>> topNodes;
        private Func<IObjectBase, IEnumerable<IObjectBase>> children;
        private Action<IEnumerable<IObjectBase>, IObjectBase> add;
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public RelationView(Func<IEnumerable<IObjectBase>> topNodes,
                            Func<IObjectBase, IEnumerable<IObjectBase>> children = null,
                            Action<IEnumerable<IObjectBase>, IObjectBase> add = null)
        {
            this.topNodes = topNodes ?? (() => throw new NotSupportedException());
            this.children = children ?? (parent => throw new NotSupportedException());
            this.add = add ?? ((nodes, parent) => throw new NotSupportedException());
        }

        /// <summary>
        /// The nodes without a parent.
        /// </summary>
        public IEnumerable<IObjectBase> TopNodes
        {
            get { return topNodes(); }
        }

        /// <summary>
        /// The children of the parent.
        /// </summary>
        public IEnumerable<IObjectBase> Children(IObjectBase parent)
        {
            return children(parent);
        }

        /// <summary>
        /// Puts the children under the parent.
        /// </summary>
        public void Add(IEnumerable<IObjectBase> children, IObjectBase parent)
        {
            add(children, parent);
        }
    }
}
