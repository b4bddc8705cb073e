// Stand-in for the data kernel of the torneTec EIF framework, which can't be had: its named generators
// and relations, computed in memory from the input.
using System;
using System.Buffers.Binary;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using TorneTec.Hbc.Data;
using torneTec.Common.Foundation.FundamentalTypes;
using torneTec.EIF.Datamanager.Base;
using torneTec.EIF.Datamanager.Base.Relation;

namespace torneTec.EIF.Datamanager
{
    /// <summary>
    /// The data kernel's generators, relations and values.
    /// </summary>
    public class DataAspect
    {
        #region Private Members
        private Dictionary<string, PlainRelation> relations = new Dictionary<string, PlainRelation>();
        #endregion

        #region Methods
        /// <summary>
        /// Gets the generator of that name, set up with the arguments.
        /// </summary>
        public IGenerator<T> GetGenerator<T>(string name, params object[] args)
        {
            switch (name)
            {
                case "torneTec_EIF_Dispatching":
                    return (IGenerator<T>)new Generator((count, nodes) =>
                    {
                        Quadruple<string, IList, int, IList> target =
                            ((Func<int, IList, Quadruple<string, IList, int, IList>>)args[0])(count, nodes);
                        return GetGenerator<IObjectBase>(target.First, target.Second.Cast<object>().ToArray())
                            .GenerateMultiple(target.Third, target.Fourth.Cast<object>().ToArray());
                    });
                case "torneTec_EIF_Iterating":
                    return (IGenerator<T>)new Generator((count, arguments) => Iterate(
                        ((Func<int, IList, IEnumerable>)args[0])(count, arguments),
                        item => ((Func<int, IList, object, int, Pair<int, IList>>)args[1])(count, arguments, item, count),
                        (IGenerator<IObjectBase>)args[2]));
                case "torneTec_EIF_Datahandler_OpcodeParser":
                    return (IGenerator<T>)new Generator((count, arguments) => ParseOpcodes(
                        ((Container)args[0]).Get<IRelationAccessor>("torneTec_EIF_Datahandler_Memory").TopNodes));
                case "torneTec_EIF_Datahandler_OccurrenceParser":
                    return (IGenerator<T>)new Generator((count, arguments) =>
                        ((IEnumerable<IObjectBase>)arguments[0])
                            .Where(opcode => ((IEnumerable<ulong>)arguments[1]).Contains(Number(opcode, "Value")))
                            .Select(opcode => new ObjectBase("Address", Number(opcode, "Address"), "Target", Number(opcode, "Value"))));
                default:
                    return (IGenerator<T>)new Generator((count, arguments) => GenerateObjects(name, arguments));
            }
        }

        /// <summary>
        /// Gets the relation of that name, or the view of that name over the arguments.
        /// </summary>
        public IRelationAccessor GetRelationAccessor(string name, params object[] args)
        {
            switch (name)
            {
                case "torneTec_EIF_TopNodes":
                    IObjectBase parent = (IObjectBase)args[1];
                    IRelationAccessor relation = (IRelationAccessor)args[2];
                    return new RelationView(
                        () => parent == null ? new List<IObjectBase>() : relation.Children(parent),
                        null,
                        (children, ignored) => relation.Add(children, parent));
                case "torneTec_EIF_Concatenate":
                    return new RelationView(() => ((IRelationAccessor)args[1]).TopNodes.Concat(((IRelationAccessor)args[2]).TopNodes));
                case "torneTec_EIF_Nameable":
                    IDataAccessor<string> names = GetDataAccessor<string>("Name");
                    return new RelationView(() => ((Container)args[0]).Get<IRelationAccessor>(name).TopNodes
                        .Where(node => names.GetValue(node) == ((Func<string>)args[1])()));
                case "torneTec_EIF_Flagable":
                    ulong mask = Convert.ToUInt64(args[2]);
                    ulong value = Convert.ToUInt64(args[3]);
                    return new RelationView(() => ((IRelationAccessor)args[1]).TopNodes
                        .Where(node => (Number(node, "Flags") & mask) == value));
                case "torneTec_EIF_AddressableInverse":
                    PlainRelation occurrences = GetRelation("torneTec_EIF_Datahandler_SWModule_Occurrence");
                    return new RelationView(null, symbol => occurrences.AllChildren
                        .Where(occurrence => Number(occurrence, "Target") == Number(symbol, "Address")));
                case "torneTec_EIF_Segmentable":
                    return new RelationView(null, node => Segmentable(
                        ((IRelationAccessor)args[1]).Children(node), ((IRelationAccessor)args[2]).Children(node),
                        (Func<ulong, ulong, List<IObjectBase>, IObjectBase>)args[3]));
                default:
                    return GetRelation(name);
            }
        }

        /// <summary>
        /// Gets the accessor of the value of that name.
        /// </summary>
        public IDataAccessor<T> GetDataAccessor<T>(string name)
        {
            return new DataAccessor<T>(name);
        }
        #endregion

        #region Private Methods
        private PlainRelation GetRelation(string name)
        {
            if (!relations.ContainsKey(name))
            {
                relations[name] = new PlainRelation();
            }
            return relations[name];
        }

        private static ulong Number(IObjectBase node, string name)
        {
            return new DataAccessor<ulong>(name).GetValue(node);
        }

        private static ulong End(IObjectBase node)
        {
            return Number(node, "Address") + Number(node, "Size") - 1;
        }

        // one object per XML node, or one of (name, address, size, flags); kept as top nodes of the
        // relation of the generator's name and added to a relation among the arguments
        private List<IObjectBase> GenerateObjects(string name, object[] arguments)
        {
            List<IObjectBase> objects = new List<IObjectBase>();
            IRelationAccessor target = null;
            if (arguments.Length == 4 && arguments[0] is string)
            {
                objects.Add(new ObjectBase("Name", arguments[0], "Address", arguments[1], "Size", arguments[2], "Flags", arguments[3]));
            }
            foreach (object argument in arguments)
            {
                if (argument is XmlNodeList)
                {
                    objects.AddRange(((XmlNodeList)argument).Cast<XmlNode>().Select(node => new ObjectBase(node)));
                }
                else if (argument is XmlNode)
                {
                    objects.Add(new ObjectBase((XmlNode)argument));
                }
                else if (argument is IRelationAccessor)
                {
                    target = (IRelationAccessor)argument;
                }
            }
            GetRelation(name).Add(objects, null);
            if (target != null)
            {
                target.Add(objects, null);
            }
            return objects;
        }

        private static List<IObjectBase> Iterate(IEnumerable items, Func<object, Pair<int, IList>> each, IGenerator<IObjectBase> inner)
        {
            List<IObjectBase> results = new List<IObjectBase>();
            foreach (object item in items)
            {
                Pair<int, IList> arguments = each(item);
                results.AddRange(inner.GenerateMultiple(arguments.First, arguments.Second.Cast<object>().ToArray()));
            }
            return results;
        }

        // plain stand-in for the instruction decoder: each memory's Data hex as 4-byte little-endian words
        private static List<IObjectBase> ParseOpcodes(IEnumerable<IObjectBase> memories)
        {
            IDataAccessor<string> data = new DataAccessor<string>("Data");
            List<IObjectBase> opcodes = new List<IObjectBase>();
            foreach (IObjectBase memory in memories)
            {
                byte[] bytes = Convert.FromHexString(string.Concat((data.GetValue(memory) ?? "").Split()));
                for (int offset = 0; offset + 4 <= bytes.Length; offset += 4)
                {
                    opcodes.Add(new ObjectBase("Address", Number(memory, "Address") + (ulong)offset,
                                               "Value", BinaryPrimitives.ReadUInt32LittleEndian(bytes.AsSpan(offset))));
                }
            }
            return opcodes;
        }

        // the memory ranges that touch none of the segments, touching ranges merged, each merged range regenerated
        private static List<IObjectBase> Segmentable(IEnumerable<IObjectBase> segments, IEnumerable<IObjectBase> memories,
                                                     Func<ulong, ulong, List<IObjectBase>, IObjectBase> regenerate)
        {
            List<IObjectBase> regenerated = new List<IObjectBase>();
            List<IObjectBase> sources = new List<IObjectBase>();
            ulong first = 0;
            ulong last = 0;
            foreach (IObjectBase memory in memories
                .Where(m => !segments.Any(s => Number(m, "Address") <= End(s) + 1 && Number(s, "Address") <= End(m) + 1))
                .OrderBy(m => Number(m, "Address")))
            {
                if (sources.Count == 0 || Number(memory, "Address") > last + 1)
                {
                    if (sources.Count > 0)
                    {
                        regenerated.Add(regenerate(first, last, sources));
                    }
                    sources = new List<IObjectBase>();
                    first = Number(memory, "Address");
                    last = End(memory);
                }
                last = Math.Max(last, End(memory));
                sources.Add(memory);
            }
            if (sources.Count > 0)
            {
                regenerated.Add(regenerate(first, last, sources));
            }
            return regenerated;
        }
        #endregion
    }
}
