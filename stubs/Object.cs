// Stand-in for the object factory of the torneTec EIF framework, which can't be had, and for the
// classes that it makes for the importer: the data handler, the undo/redo helper and the application root.
using System;
using System.Collections.Generic;
using System.Xml;
using TorneTec.Hbc.Data;
using torneTec.EIF.Datamanager;
using torneTec.EIF.Datamanager.Base;
using torneTec.EIF.Datamanager.Base.Relation;
using torneTec.EIF.Dataobject.Definitions;
using torneTec.EIF.Dataobject.Definitions.Segment;
using torneTec.EIF.Dataobject.Definitions.Symbol;
using torneTec.EIF.Messages.Definitions.Interfaces;

namespace torneTec.EIF
{
    /// <summary>
    /// Base of the framework's objects, and their factory.
    /// </summary>
    public class Object
    {
        /// <summary>
        /// Makes an object of the class of that full name.
        /// </summary>
        public static T CreateObject<T>(string name)
        {
            return (T)Activator.CreateInstance(typeof(Object).Assembly.GetType(name, true));
        }

        /// <summary>
        /// Gets an interface of the object.
        /// </summary>
        public static T GetInterface<T>(object baseObject)
        {
            return (T)baseObject;
        }
    }

    /// <summary>
    /// Stores segments and symbols read from XML nodes under an object.
    /// </summary>
    public class Datahandler : Object, iDatahandler, ISegment, ISymbol
    {
        #region Private Members
        private IGenerator<IObjectBase> generator = null;
        private IRelationAccessor relation = null;
        private IObjectBase objectBase = null;
        #endregion

        /// <summary>
        /// Takes the generator, the relation and the object to store under from the handle.
        /// </summary>
        public void ObjectBaseSet(Container handle, Container flags)
        {
            generator = handle.Get<IGenerator<IObjectBase>>();
            relation = handle.Get<IRelationAccessor>();
            objectBase = handle.Get<IObjectBase>();
        }

        /// <summary>
        /// Generates one object of the node and adds it under the object.
        /// </summary>
        public void Add(XmlNode node, Container flags)
        {
            relation.Add(new List<IObjectBase> { generator.Generate(node) }, objectBase);
        }
    }

    /// <summary>
    /// Undo/redo helper of an import.
    /// </summary>
    public class UndoRedoHelper : Object, IFUndoRedo
    {
    }

    /// <summary>
    /// The application root; its messages go to the console.
    /// </summary>
    public class ApplRoot : IFMessagesDefault
    {
    }
}
