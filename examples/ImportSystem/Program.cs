using System;
using System.Collections.Generic;
using System.Linq;
using TorneTec.Hbc.Data;
using torneTec.EIF.Datamanager;
using torneTec.EIF.Datamanager.Base;
using torneTec.EIF.Importer.Definitions;
using torneTec.EIF.Messages.Definitions.Interfaces;

namespace ImportSystem
{
    /// <summary>
    /// Does the host's part: imports the files named on the command line through the System importer
    /// and prints each target system and module with what the data kernel stores under it.
    /// </summary>
    public class Program
    {
        #region Private Members
        private static string[] relations =
        {
            "torneTec_EIF_Datahandler_Memory", "torneTec_EIF_Datahandler_Segment", "torneTec_EIF_Datahandler_Symbol",
            "torneTec_EIF_Datahandler_SWModule_Occurrence", "torneTec_EIF_Datahandler_SWModule_Actions", "torneTec_EIF_Tag"
        };
        #endregion

        /// <summary>
        /// Imports the files named on the command line and prints the stored model.
        /// </summary>
        public static void Main(string[] args)
        {
            Access access = Import(args);
            IDataAccessor<string> name = access.DataAspect.GetDataAccessor<string>("Name");
            IDataAccessor<ulong> address = access.DataAspect.GetDataAccessor<ulong>("Address");
            IDataAccessor<ulong> size = access.DataAspect.GetDataAccessor<ulong>("Size");
            IDataAccessor<ulong> target = access.DataAspect.GetDataAccessor<ulong>("Target");
            foreach (string kind in new[] { "TSystem", "SWModule" })
            {
                foreach (IObjectBase node in access.DataAspect.GetRelationAccessor("torneTec_EIF_Datahandler_" + kind).TopNodes)
                {
                    Console.WriteLine("{0} {1}", kind, name.GetValue(node));
                    foreach (string relation in relations)
                    {
                        foreach (IObjectBase child in access.DataAspect.GetRelationAccessor(relation).Children(node))
                        {
                            Console.WriteLine("  {0,-10} {1,-14} 0x{2:X8} size 0x{3:X} target 0x{4:X}",
                                relation.Split('_').Last(), name.GetValue(child), address.GetValue(child),
                                size.GetValue(child), target.GetValue(child));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Imports the files through the host's importer into a new data kernel, with console messages.
        /// </summary>
        public static Access Import(IEnumerable<string> paths)
        {
            Access access = new Access();
            Container handle = new Container()
                .Add(typeof(Access), access)
                .Add("DataKernel", access)
                .Add(typeof(IFMessages), new IFMessagesDefault())
                .Add(typeof(IFMessagesProgress), new IFMessagesProgressDefault());
            new ImporterDispatcher(typeof(torneTec.EIF.Importer.System.Importer))
                .Import(handle, paths.Select(path => new Location(path)).ToList(), new Container());
            return access;
        }
    }
}
