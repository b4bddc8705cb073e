// Stand-in for the importer base, the importer dispatcher and the importer definitions of the
// torneTec EIF framework, which can't be had.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using TorneTec.Hbc.Data;
using torneTec.EIF.Importer.Definitions;

namespace torneTec.EIF.Importer.Base
{
    /// <summary>
    /// Base of the importer plug-ins.
    /// </summary>
    public abstract class Importer
    {
        /// <summary>
        /// The object that loaded the importer.
        /// </summary>
        protected object baseObject;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="baseObject">used as base object for all methods</param>
        public Importer(object baseObject)
        {
            this.baseObject = baseObject;
        }

        /// <summary>
        /// Called to import a location and store its information in the data model.
        /// </summary>
        public abstract void ImportLocation(Container handle, Location location, Container flags);
    }
}

namespace torneTec.EIF.Importer.Definitions
{
    /// <summary>
    /// Imports locations.
    /// </summary>
    public interface IFImporter
    {
        /// <summary>
        /// Imports each location.
        /// </summary>
        void Import(Container handle, List<Location> locations, Container flags);
    }

    /// <summary>
    /// The host's importer: loads an importer plug-in and hands each location to it.
    /// </summary>
    public class ImporterDispatcher : IFImporter
    {
        #region Private Members
        private Base.Importer importer;
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="importerType">the importer plug-in to load</param>
        public ImporterDispatcher(Type importerType)
        {
            importer = (Base.Importer)Activator.CreateInstance(importerType, this);
        }

        /// <summary>
        /// Hands each location to the importer.
        /// </summary>
        public void Import(Container handle, List<Location> locations, Container flags)
        {
            foreach (Location location in locations)
            {
                importer.ImportLocation(handle, location, flags);
            }
        }
    }

    /// <summary>
    /// A file to import.
    /// </summary>
    public class Location
    {
        #region Private Members
        private string path;
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="path">the file's path, relative to the parent's folder if there is a parent</param>
        /// <param name="parent">the location that names this one</param>
        public Location(string path, Location parent = null)
        {
            this.path = Path.GetFullPath(parent == null ? path : Path.Combine(parent.GetLocation(), path));
        }

        /// <summary>
        /// Opens the file.
        /// </summary>
        public StreamReader OpenStream(FileMode mode)
        {
            return new StreamReader(new FileStream(path, mode, FileAccess.Read));
        }

        /// <summary>
        /// Gets the file's full path.
        /// </summary>
        public string GetFilePathAndName()
        {
            return path;
        }

        /// <summary>
        /// Gets the file's folder.
        /// </summary>
        public string GetLocation()
        {
            return Path.GetDirectoryName(path);
        }
    }

    /// <summary>
    /// Reads XML content by a schema.
    /// </summary>
    public static class XMLImporter
    {
        /// <summary>
        /// How a node of a schema is imported.
        /// </summary>
        public enum XMLNodeImportType
        {
            Optional
        }

        /// <summary>
        /// A child element to read, with its default.
        /// </summary>
        public class XMLImportSchema
        {
            /// <summary>
            /// Constructor
            /// </summary>
            public XMLImportSchema(string name, XMLNodeImportType importType, string defaultValue = null)
            {
                Name = name;
                DefaultValue = defaultValue;
            }

            /// <summary>
            /// The name of the child element.
            /// </summary>
            public string Name { get; }

            /// <summary>
            /// The text when the element is absent, or null for none.
            /// </summary>
            public string DefaultValue { get; }
        }

        /// <summary>
        /// Gets, for each name of the schema, the texts of the node's child elements of that name,
        /// or the default when there are none.
        /// </summary>
        public static Dictionary<string, List<string>> GetXMLContent(XmlNode node, XMLImportSchema[] schema)
        {
            Dictionary<string, List<string>> content = new Dictionary<string, List<string>>();
            foreach (XMLImportSchema entry in schema)
            {
                List<string> texts = node.SelectNodes(entry.Name).Cast<XmlNode>().Select(n => n.InnerText.Trim()).ToList();
                if (texts.Count == 0 && entry.DefaultValue != null)
                {
                    texts.Add(entry.DefaultValue);
                }
                content[entry.Name] = texts;
            }
            return content;
        }
    }
}
