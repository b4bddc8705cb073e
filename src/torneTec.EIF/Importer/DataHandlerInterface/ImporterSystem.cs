using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Xml;
using TorneTec.Hbc.Data;
using torneTec.Common.Foundation.FundamentalTypes;
using torneTec.EIF.Datamanager;
using torneTec.EIF.Datamanager.Base;
using torneTec.EIF.Datamanager.Base.Relation;
using torneTec.EIF.Dataobject.Definitions.Symbol;
using torneTec.EIF.Dataobject.Definitions.Segment;
using torneTec.EIF.Dataobject.Definitions;
using torneTec.EIF.Importer.Definitions;
using torneTec.EIF.Messages.Definitions;
using torneTec.EIF.Messages.Definitions.Interfaces;

namespace torneTec.EIF.Importer.System
{
	/// <summary>
	/// Overrides the base importer's entry point; the constructor only forwards baseObject, which
	/// the private ImportLocation later asks for the IFImporter interface used to import included
	/// files.
	/// </summary>
	public class Importer : Base.Importer
	{
		#region Private Members
		/// <summary>
		/// Backing field for dataHandler; it stays null until the property is first read, after
		/// which the same instance serves every later private ImportLocation call on this importer.
		/// </summary>
		private Object _dataHandler = null;
		/// <summary>
		/// Both the segment interface and the symbol interface are obtained from this one object
		/// through Object.GetInterface.
		/// </summary>
		private Object dataHandler
		{
			get
			{
                if (_dataHandler == null)
                {
                    // Created by name on first access, which happens when the first segment import
                    // starts.
                    _dataHandler = Object.CreateObject<Object>("torneTec.EIF.Datahandler");
                }
                return _dataHandler;
            }
		}
		#endregion
		#region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="baseObject">used as base object for all methods</param>
        public Importer(object baseObject) : base(baseObject)
        {
        }
        #endregion
		#region torneTec.EIF.Importer.Base methods overriding
        /// <summary>
        /// Called to import a XML and store its information in the data model.
        /// </summary>
        /// <param name="handle">the passed handle</param>
        /// <param name="location">the passed location</param>
        /// <param name="flags">the passed flags</param>
		public override void ImportLocation(Container handle, Location location, Container flags)
		{
			#region initializations
            // get interface with which the messages progress
            IFMessagesProgress messagesProgress = (handle.Get<IFMessagesProgress>());

            // get interface with which the messages are handled
            IFMessages messages = (handle.Get<IFMessages>());

            // open XML
            using (StreamReader streamReader = location.OpenStream(FileMode.Open))
			{
				// The whole file is held as a DOM because both passes and every per-object step
				// run XPath queries against this same document.
				XmlDocument xDoc = new XmlDocument();
                // With no resolver set, loading does not fetch external DTDs or entities
                // referenced by the file.
                xDoc.XmlResolver = null;

				// Reused for the TSystem query and then for the SWModule query.
				XmlNodeList xNodes = null;

                // load content of file to xDoc
                try
                {
                    // Any read or parse failure is caught below and ends the import, so neither
                    // TSystem nor SWModule elements are processed for that file.
                    xDoc.Load(streamReader);
                }
                catch (Exception e)
                {
                    // The error names the file through location.GetFilePathAndName and appends the
                    // exception text.
                    messages.AddMessage(
                        MessageType.Error, "Importer.System", null,
                        "Importing package '{0}' failed. {1}",
                        location.GetFilePathAndName(),
                        e.Message);
                    // Returning inside the using block still disposes the StreamReader.
                    return;
                }

                // select TSystem in order to import all TSystems
                xNodes = xDoc.SelectNodes("//torneTec/EIF/TSystem");

                // check if TSystem exists --> import TSystem from XML file
                if (0 < xNodes.Count)
                {
                    // get interface with IFMessagesProgress to be able to add messages concerning the progress
                    IFMessagesProgress iMessagesProgress = (handle.Get<IFMessagesProgress>() ??
                                                            new torneTec.EIF.Messages.Definitions.Interfaces.IFMessagesProgressDefault());

                    // get progress handle / identifier of messages which should belong together in GUI
                    int MessagesProgressHandle =
                        iMessagesProgress.GetProgressHandle(
                            "Importer.System", 
                            3 +
                            6 * xNodes.Count);

                    // init StepCounter (counter of seekbar)
                    int StepCounter = 0;

                    #region relations to pass to TSystem importer
                    // get accessor for DataKernel which is needed to get data and the generator and relation accessors
                    Access Access = handle.Get<Access>();

                    // get a generator for the TSystem based on native XML
                    IGenerator<IObjectBase> iGenTSystem =
                        (handle.Get<IGenerator<IObjectBase>>("torneTec_EIF_Datahandler_TSystem") ??
                            Access.DataAspect.GetGenerator<IObjectBase>("torneTec_EIF_Datahandler_TSystem", handle, flags));
                    #endregion

                    // The range was requested as 3 + 6 × the number of TSystem elements, so two
                    // TSystems give 15. This message uses step 0 and the next one step 1; after
                    // that, each private ImportLocation call advances the counter by seven.
                    iMessagesProgress.AddMessage(MessagesProgressHandle, StepCounter++,
                                                    "torneTec.EIF.Importer.System.Progress.TSystem.Import", "Importing TSystem.");

                    #region Create for each TSystem from XML file a TSystem and import its contents
                    // generate TSystems
                    IEnumerable<IObjectBase> iEnumerableTSystem = iGenTSystem.GenerateMultiple(xNodes.Count, xNodes);

                    // add progress message concerning TSystem
                    // --> is done here because TSystem should be created first and afterwards its attributes should be imported
                    iMessagesProgress.AddMessage(MessagesProgressHandle, StepCounter++, "torneTec.EIF.Importer.System.Progress.TSystem.Import", "Importing target system description ...");

                    // import TSystem attributes for all TSystems
                    foreach (var TSystem in iEnumerableTSystem)
                    {
                        // import the contents of the TSystem
                        ImportLocation(handle.Clone().Add(typeof(IObjectBase), TSystem), location, xDoc,
                                        ref StepCounter, MessagesProgressHandle, iMessagesProgress, flags);
                    }

                    // Last message of the TSystem range, sent at the step reached after all
                    // private imports, without incrementing StepCounter.
                    iMessagesProgress.AddMessage(MessagesProgressHandle, StepCounter, "torneTec.EIF.Importer.System.Progress.TSystem.Import", "Importing target system description done");
                    // Released before the SWModule pass requests its own handle, so the two passes
                    // report as separate message groups.
                    iMessagesProgress.ReleaseProgressHandle(MessagesProgressHandle);
                    #endregion
                }

                // select SWModule in order to import all SWModules
                xNodes = xDoc.SelectNodes("//torneTec/EIF/SWModule");

                // check if SWModule exists --> import SWModule from XML file
                if (0 < xNodes.Count)
				{
                    #region create undo redo helper
                    // One undo/redo helper is created per import call and later placed into every
                    // module's container, so all modules of this file share it.
                    Object undoRedoHelperObject = Object.CreateObject<Object>("torneTec.EIF.UndoRedoHelper");
                    IFUndoRedo iUndoRedo = Object.GetInterface<IFUndoRedo>(undoRedoHelperObject);
                    #endregion
                    // get interface with IFMessages to be able to add messages
                    messages = (handle.Get<IFMessages>() ?? new torneTec.EIF.Messages.Definitions.Interfaces.IFMessagesDefault());

                    // get interface with IFMessagesProgress to be able to add messages concerning the progress
                    IFMessagesProgress iMessagesProgress = (handle.Get<IFMessagesProgress>() ??
                                                            new torneTec.EIF.Messages.Definitions.Interfaces.IFMessagesProgressDefault());
                    
                    // get progress handle / identifier of messages which should belong together in GUI
                    int MessagesProgressHandle = 
                        iMessagesProgress.GetProgressHandle(
                            "Importer.System", 
                            xNodes.Count * 10 + 2);

                    // init StepCounter (counter of seekbar)
                    int StepCounter = 0;

                    #region relations to pass to software module importer
                    // get accessor for DataKernel which is needed to get data and the generator and relation accessors
                    Access Access = handle.Get<Access>();

                    // get a generator for the software module based on native XML
                    IGenerator<IObjectBase> iGenSWModule =
                        (handle.Get<IGenerator<IObjectBase>>("torneTec_EIF_SWModule") ?? 
                            Access.DataAspect.GetGenerator<IObjectBase>("torneTec_EIF_Datahandler_SWModule", handle, flags));
                    #endregion

                    #region Create for each software module of xml a software module and import its contents
                    // The SWModule range was requested as 10 × the number of modules + 2, so one
                    // module gives 12. Each module uses seven steps in the private ImportLocation
                    // and three in the opcode/occurrence loop, and this block adds three messages
                    // of its own.
                    iMessagesProgress.AddMessage(MessagesProgressHandle, StepCounter++,
                                                    "torneTec.EIF.Importer.System.Progress.SWModule.Import", "Importing software module ...");

                    // generate software modules
                    IEnumerable<IObjectBase> iEnumerableSWModule = iGenSWModule.GenerateMultiple(xNodes.Count, xNodes, location.GetLocation());

                    // Unlike the TSystem pass, generation also receives location.GetLocation().
                    // The resulting sequence is enumerated twice: once right below for the
                    // per-module content import, and again when each module's container is built.
                    iMessagesProgress.AddMessage(MessagesProgressHandle, StepCounter++,
                                                    "torneTec.EIF.Importer.System.Progress.SWModule.Import", "Importing software module ...");

                    // import Memories, Symbols, Address-Maps, Occurrences
                    foreach (var Module in iEnumerableSWModule)
                    {
                        // import the contents of the software module
                        ImportLocation(handle.Clone().Add(typeof(IObjectBase), Module), location, xDoc, 
                                        ref StepCounter, MessagesProgressHandle,iMessagesProgress, flags);
                    }

                    // Marks the end of the per-module content import, before the accessors for the
                    // second stage are gathered.
                    iMessagesProgress.AddMessage(MessagesProgressHandle, StepCounter++,
                                                    "torneTec.EIF.Importer.System.Progress.SWModule.Import", "Importing software module ...");
                    #endregion

                    #region read more relations
                    // relation accessors needed by lambda expressions
                    IRelationAccessor iRelTSystem = 
                        (handle.Get<IRelationAccessor>("torneTec_EIF_Datahandler_TSystem") ?? 
                            Access.DataAspect.GetRelationAccessor("torneTec_EIF_Datahandler_TSystem", handle));

                    // Each accessor is taken from the handle by name when present and created by
                    // the DataAspect otherwise, so a caller can supply its own accessor under the
                    // same key.
                    IRelationAccessor iRelAction = 
                        (handle.Get<IRelationAccessor>("torneTec_EIF_Datahandler_SWModule_Actions") ?? 
                            Access.DataAspect.GetRelationAccessor("torneTec_EIF_Datahandler_SWModule_Actions", handle, flags));

                    // This lookup and the following ones pass no flags, unlike the action accessor
                    // above.
                    IRelationAccessor iRelOpcodeInfo = 
                        (handle.Get<IRelationAccessor>("torneTec_EIF_Datahandler_Opcode_Info") ?? 
                            Access.DataAspect.GetRelationAccessor("torneTec_EIF_Datahandler_Opcode_Info", handle));

                    IRelationAccessor iRelPrepareAction =
                        (handle.Get<IRelationAccessor>("torneTec_EIF_Datahandler_Opcode_Action_Prepare") ?? 
                            Access.DataAspect.GetRelationAccessor("torneTec_EIF_Datahandler_Opcode_Action_Prepare", handle));

                    // The six accessors for actions, opcode info, prepare actions, symbols,
                    // segments and memories are later wrapped per module into concatenations; the
                    // TSystem accessor feeds only the Nameable relation.
                    IRelationAccessor iRelationSymbol = 
                        (handle.Get<IRelationAccessor>("torneTec_EIF_Datahandler_Symbol") ?? 
                            Access.DataAspect.GetRelationAccessor("torneTec_EIF_Datahandler_Symbol", handle));

                    IRelationAccessor iRelationSegment =
                        (handle.Get<IRelationAccessor>("torneTec_EIF_Datahandler_Segment") ?? 
                            Access.DataAspect.GetRelationAccessor("torneTec_EIF_Datahandler_Segment", handle));

                    IRelationAccessor iRelationMemory = 
                        (handle.Get<IRelationAccessor>("torneTec_EIF_Datahandler_Memory") ?? 
                            Access.DataAspect.GetRelationAccessor("torneTec_EIF_Datahandler_Memory", handle));
                    #endregion

                    #region accessors needed by lambda expressions

                    // Read by the Nameable function below to return the BaseSystemName of the
                    // module currently being processed.
                    IDataAccessor<string> iDatBaseSystemName = (handle.Get<IDataAccessor<string>>("BaseSystemName") ??
                                                                Access.DataAspect.GetDataAccessor<string>("BaseSystemName"));

                    // Used only to list unreferenced symbols by name in the warning.
                    IDataAccessor<string> iDatName = (handle.Get<IDataAccessor<string>>("Name") ??
                                                                Access.DataAspect.GetDataAccessor<string>("Name"));

                    // Application root whose IFMessages interface receives the unreferenced-symbol
                    // warning, separate from the messages interface taken from the handle.
                    Object Appl_Root = Object.CreateObject<Object>("torneTec.EIF.ApplRoot");

                    // Set per module to the first top node of the Nameable relation;
                    // FirstOrDefault leaves it null when that relation has no top nodes.
                    IObjectBase iObjectBaseRoot = null;

                    // Captured by the Func passed to the Nameable accessor; the loop assigns it
                    // before reading TopNodes, so every call of that Func reads the module being
                    // processed at that moment.
                    IObjectBase iObjectBaseSWModule = null;

                    // The Nameable accessor receives a cloned handle holding the TSystem relation
                    // under the Nameable key, plus a function returning the current module's
                    // BaseSystemName. Because the function reads the captured variable at call
                    // time, one accessor serves all modules.
                    IRelationAccessor iRelationNameable =
                        (Access.DataAspect.GetRelationAccessor("torneTec_EIF_Nameable",
                            handle.Clone().Add("torneTec_EIF_Nameable", typeof(IRelationAccessor), iRelTSystem),
                            new Func<string>(() => iDatBaseSystemName.GetValue(iObjectBaseSWModule)), flags));

                    #endregion

                    // Containers are built for all modules first and processed in a second loop,
                    // so every module's concatenated accessors exist before any opcode or
                    // occurrence parsing begins.
                    List<Container> initArgs = new List<Container>();

                    foreach (var objectBaseSWModule in iEnumerableSWModule)
                    {
                        // Each module gets its own cloned container, so the same key names can
                        // hold different accessors per module.
                        var Cloned = handle.Clone();
                        // Must come before the TopNodes read on the next line, which calls the
                        // Nameable function.
                        iObjectBaseSWModule = objectBaseSWModule;
                        // Root for the concatenations below; each concatenation still includes the
                        // module's own entries.
                        iObjectBaseRoot = iRelationNameable.TopNodes.FirstOrDefault();

                        // Stored by type, so later Get<IObjectBase> calls on this container return
                        // the module.
                        Cloned.Add(typeof(IObjectBase), objectBaseSWModule);
                        // Each concatenation joins the top nodes related to the module with those
                        // related to the root under the same relation. Generators and parsers
                        // built from this container therefore see both sets; for example, two
                        // module symbols and three root symbols are all reachable through one
                        // accessor. The container being filled is itself passed as the handle.
                        Cloned.Add(
                            "torneTec_EIF_Opcode_Info",
                            typeof(IRelationAccessor),
                            (Access.DataAspect.GetRelationAccessor(
                                "torneTec_EIF_Concatenate",
                            Cloned,
                                (Access.DataAspect.GetRelationAccessor(
                                    "torneTec_EIF_TopNodes",
                                    Cloned, objectBaseSWModule, iRelOpcodeInfo
                                    )),
                                (Access.DataAspect.GetRelationAccessor(
                                    "torneTec_EIF_TopNodes",
                                    Cloned, iObjectBaseRoot, iRelOpcodeInfo
                                    ))
                                )
                            )
                        );

                        // Same concatenation for prepare actions, stored under a key without the
                        // Datahandler part, like the opcode-info key.
                        Cloned.Add("torneTec_EIF_Opcode_Action_Prepare", typeof(IRelationAccessor),
                            (Access.DataAspect.GetRelationAccessor(
                                "torneTec_EIF_Concatenate",
                            Cloned,
                                (Access.DataAspect.GetRelationAccessor(
                                    "torneTec_EIF_TopNodes",
                                    Cloned, objectBaseSWModule, iRelPrepareAction
                                    )),
                                (Access.DataAspect.GetRelationAccessor(
                                    "torneTec_EIF_TopNodes",
                                    Cloned, iObjectBaseRoot, iRelPrepareAction
                                    ))
                                )
                            )
                        );

                        // Concatenated symbols; the second loop reads this entry for the Flagable
                        // and Addressable accessors, the symbol addresses handed to the occurrence
                        // parser, and the unreferenced-symbol check.
                        Cloned.Add("torneTec_EIF_Datahandler_Symbol", typeof(IRelationAccessor),
                            (Access.DataAspect.GetRelationAccessor(
                                "torneTec_EIF_Concatenate",
                            Cloned,
                                (Access.DataAspect.GetRelationAccessor(
                                    "torneTec_EIF_TopNodes",
                                    Cloned, objectBaseSWModule, iRelationSymbol
                                    )),
                                (Access.DataAspect.GetRelationAccessor(
                                    "torneTec_EIF_TopNodes",
                                    Cloned, iObjectBaseRoot, iRelationSymbol
                                    ))
                                )
                            )
                        );

                        // Concatenated segments under the Datahandler segment key.
                        Cloned.Add("torneTec_EIF_Datahandler_Segment", typeof(IRelationAccessor),
                            (Access.DataAspect.GetRelationAccessor(
                                "torneTec_EIF_Concatenate",
                            Cloned,
                                (Access.DataAspect.GetRelationAccessor(
                                    "torneTec_EIF_TopNodes",
                                    Cloned, objectBaseSWModule, iRelationSegment
                                    )),
                                (Access.DataAspect.GetRelationAccessor(
                                    "torneTec_EIF_TopNodes",
                                    Cloned, iObjectBaseRoot, iRelationSegment
                                    ))
                                )
                            )
                        );

                        // Concatenated memories under the Datahandler memory key.
                        Cloned.Add("torneTec_EIF_Datahandler_Memory", typeof(IRelationAccessor),
                            (Access.DataAspect.GetRelationAccessor(
                                "torneTec_EIF_Concatenate",
                            Cloned,
                                (Access.DataAspect.GetRelationAccessor(
                                    "torneTec_EIF_TopNodes",
                                    Cloned, objectBaseSWModule, iRelationMemory
                                    )),
                                (Access.DataAspect.GetRelationAccessor(
                                    "torneTec_EIF_TopNodes",
                                    Cloned, iObjectBaseRoot, iRelationMemory
                                    ))
                                )
                            )
                        );

                        // Concatenated actions under the Datahandler actions key.
                        Cloned.Add("torneTec_EIF_Datahandler_SWModule_Actions", typeof(IRelationAccessor),
                            (Access.DataAspect.GetRelationAccessor(
                                "torneTec_EIF_Concatenate",
                            Cloned,
                                (Access.DataAspect.GetRelationAccessor(
                                    "torneTec_EIF_TopNodes",
                                    Cloned, objectBaseSWModule, iRelAction
                                    )),
                                (Access.DataAspect.GetRelationAccessor(
                                    "torneTec_EIF_TopNodes",
                                    Cloned, iObjectBaseRoot, iRelAction
                                    ))
                                )
                            )
                        );

                        // The shared undo/redo helper is stored by its interface type, so anything
                        // built from this container can retrieve it as IFUndoRedo.
                        Cloned.Add(typeof(IFUndoRedo), iUndoRedo);

                        initArgs.Add(Cloned);
                    }

                    // Second stage per module: opcodes are parsed, then occurrences are parsed
                    // against those opcodes and the symbol addresses, both are attached to the
                    // module, and finally unreferenced symbols are reported.
                    foreach (var argument in initArgs)
                    {
                        #region Put flagable condition to the created Symbol
                        // Flagable is set to the concatenated symbol accessor itself, added
                        // without a type. Addressable then wraps that same accessor in a Flagable
                        // relation accessor with the arguments 8u and 0u.
                        argument.Add(
                            "torneTec_EIF_Flagable", argument.Get<IRelationAccessor>("torneTec_EIF_Datahandler_Symbol"));
                        // Added before the opcode parser generator is requested from this
                        // container.
                        argument.Add(
                            "torneTec_EIF_Addressable",
                            (Access.DataAspect.GetRelationAccessor(
                                "torneTec_EIF_Flagable",
                                argument,
                                argument.Get<IRelationAccessor>("torneTec_EIF_Datahandler_Symbol"),
                                8u,
                                0u
                            )
                        ));
                        #endregion

                        // get generator for OpcodeParser in order to be able to import optional occurrences from XML
                        IGenerator<IObjectBase> iGenOpcodeParser =
                            (Access.DataAspect.GetGenerator<IObjectBase>(
                                "torneTec_EIF_Datahandler_OpcodeParser", argument, flags));

                        // add progress message concerning opcodes and occurrences
                        iMessagesProgress.AddMessage(MessagesProgressHandle,
                            StepCounter++,
                            "torneTec.EIF.Importer.System.Progress.SWModule.Import.Opcode",
                            "Importing opcodes and occurrences ...");

                        // create and start stopwatch for performance measurement
                        Stopwatch sWatch = new Stopwatch();
                        // Timing covers opcode generation, occurrence generation and attaching
                        // both to the module; it is reported in milliseconds as an Info message.
                        sWatch.Start();

                        // generate opcodes
                        var GeneratedOpcodes =
                            iGenOpcodeParser.GenerateMultiple(0);
                        // The generated opcodes are wrapped in a constant top-nodes accessor and
                        // stored under the opcode key before the occurrence parser generator is
                        // requested from the same container.
                        IRelationAccessor CopiedOpcode =
                            new TopNodesAccessorConstant(GeneratedOpcodes);
                        argument.Add("torneTec_EIF_Datahandler_Opcode", typeof(IRelationAccessor), CopiedOpcode);

                        // generate occurrence

                        IGenerator<IObjectBase> iGenOccurrenceParser =
                            (Access.DataAspect.GetGenerator<IObjectBase>(
                                "torneTec_EIF_Datahandler_OccurrenceParser", argument, flags));

                        // Second progress step for this module, sent after the occurrence parser
                        // generator has been obtained.
                        iMessagesProgress.AddMessage(MessagesProgressHandle,
                            StepCounter++,
                            "torneTec.EIF.Importer.System.Progress.SWModule.Import.Opcode",
                            "Importing opcodes and occurrences ...");

                        // Address accessor from the handle when present, otherwise from the
                        // DataAspect.
                        var iDatAddress = (handle.Get<IDataAccessor<ulong>>("Address") ?? Access.DataAspect.GetDataAccessor<ulong>("Address"));

                        // Deferred LINQ query: addresses of the concatenated symbols are read only
                        // when the occurrence parser enumerates it.
                        var SymbolAddresses = argument.Get<IRelationAccessor>("torneTec_EIF_Datahandler_Symbol").TopNodes.Select(o => iDatAddress.GetValue(o));

                        // Occurrences are generated from the opcode sequence and the symbol
                        // addresses, with the same 0 count argument as the opcode parser.
                        var GeneratedOccurrences =
                            iGenOccurrenceParser.GenerateMultiple(
                                0, GeneratedOpcodes, SymbolAddresses);

                        #region Create the occurrences

                        // Third and last progress step for this module.
                        iMessagesProgress.AddMessage(MessagesProgressHandle,
                            StepCounter++,
                            "torneTec.EIF.Importer.System.Progress.SWModule.Import.Store",
                            "Importing software module done");

                        // get objectBase of SWModule
                        IObjectBase thisSWModule = argument.Get<IObjectBase>();

                        // get relation of opcode
                        IRelationAccessor iRelationOpcode = (argument.Get<IRelationAccessor>("torneTec_EIF_Datahandler_Opcode") ?? Access.DataAspect.GetRelationAccessor("torneTec_EIF_Datahandler_Opcode", argument));

                        // get relation occurrence
                        IRelationAccessor iRelationOccurrence = argument.Get<IRelationAccessor>("torneTec_EIF_Datahandler_SWModule_Occurrence") ?? Access.DataAspect.GetRelationAccessor("torneTec_EIF_Datahandler_SWModule_Occurrence", argument);

                        // add relation to opcode datahandler
                        iRelationOpcode.Add(GeneratedOpcodes, thisSWModule);

                        // add parent child relationship
                        iRelationOccurrence.Add(GeneratedOccurrences, thisSWModule);

                        // Stopped after both relation adds, so the reported time includes storing
                        // the results.
                        sWatch.Stop();
                        messages.AddMessage(
                            MessageType.Info, "torneTec.EIF.Importer.System", "Importer.Occurrence",
                            "Imported opcodes and occurrences in {0} ms",
                            sWatch.ElapsedMilliseconds);

                        #endregion
                        #region AddressMaps

                        // The address-map check runs only for modules whose IsAddOnCode value is
                        // false.
                        var iDatIsAddOnCode = Access.DataAspect.GetDataAccessor<bool>("IsAddOnCode");

                        if (!iDatIsAddOnCode.GetValue(thisSWModule))
                        {
                            // This is the concatenated accessor, so the root's symbols are counted
                            // along with the module's own.
                            var Symbols = argument.Get<IRelationAccessor>("torneTec_EIF_Datahandler_Symbol") ?? Access.DataAspect.GetRelationAccessor("torneTec_EIF_Datahandler_Symbol", argument);

                            // Inverse Addressable relation from the Access stored under the
                            // DataKernel key; a symbol with no children in it has nothing
                            // referring to it.
                            var RelAccSymbolInverse = handle.Get<Access>("DataKernel").DataAspect.GetRelationAccessor(
                                "torneTec_EIF_AddressableInverse"
                            );

                            IFMessages MessageInterface = Object.GetInterface<IFMessages>(Appl_Root);

                            // UnreferencedCount never exceeds SymbolCount, because every increment
                            // of it happens in an iteration that also increments SymbolCount.
                            UInt32 UnreferencedCount = 0;
                            UInt32 SymbolCount = 0;

                            // Collects unreferenced symbol names, each preceded by two spaces and
                            // a line break.
                            global::System.Text.StringBuilder StrBuild =
                                new global::System.Text.StringBuilder();

                            foreach (var symbol in Symbols.TopNodes)
                            {
                                SymbolCount++;
                                // Any stops at the first child found, so a referenced symbol needs
                                // no full enumeration.
                                if (!RelAccSymbolInverse.Children(symbol).Any())
                                {
                                    StrBuild.Append("  \r\n");
                                    StrBuild.Append(iDatName.GetValue(symbol));
                                    UnreferencedCount++;
                                }
                            }

                            if (UnreferencedCount != 0)
                            {
                                // Integer division truncates: 3 unreferenced out of 8 symbols
                                // gives 300 / 8 = 37 percent. The division is reached only when
                                // UnreferencedCount is non-zero, which means SymbolCount is at
                                // least one.
                                UInt32 Percentage = ((UnreferencedCount * 100) / SymbolCount);
                                // Sent through the application root's message interface, not the
                                // one taken from the handle.
                                MessageInterface.AddMessage(
                                    MessageType.Warning, "Importer.System", null,
                                    "The parser did not find any references within the imported Software Module for the following {0} ({1}%) out of {2} symbols: {3}",
                                    UnreferencedCount.ToString(),
                                    Percentage.ToString(),
                                    SymbolCount.ToString(),
                                    StrBuild
                                );
                            }
                        }
                        #endregion
                    }

                    // Final step of the SWModule range, sent without incrementing StepCounter.
                    iMessagesProgress.AddMessage(MessagesProgressHandle,
                        StepCounter,
                        "torneTec.EIF.Importer.System.Progress.SWModule.Import.Done",
                        "Importing Software Module... Done");

                    // force collect after all modules
                    GC.Collect();

                    // release the previoulsy requested handle
                    iMessagesProgress.ReleaseProgressHandle(MessagesProgressHandle);
                    #endregion
                }
            }
        }

        /// <summary>
        /// Imports content for the one object stored in the handle and relates that content to the
        /// object. All XPath queries run on the whole document, so every object processed gets the
        /// same set of elements. The handle is changed along the way: type-keyed generator and
        /// relation entries are added before each data handler's ObjectBaseSet call, and named
        /// entries are added before occurrence generation. The seven AddMessage calls each advance
        /// the caller's StepCounter by one.
        /// </summary>
        private void ImportLocation(Container handle, Location location, XmlDocument xDoc, ref int StepCounter, int MessagesProgressHandle, IFMessagesProgress iMessagesProgress, Container flags)
        {
            #region initializations
            // get importer interface (mostly used to generate relations)
            IFImporter iEIFImporter = Object.GetInterface<IFImporter>(baseObject);
            #endregion

            // get object base in order to pass it to Generate() methods
            IObjectBase objectBase = handle.Get<IObjectBase>();

            #region import included files
            // add progress message (included files, memory regions, symbols, address maps, occurrences are
            // read in sequence)
            iMessagesProgress.AddMessage(MessagesProgressHandle, StepCounter++,
                                            "torneTec.EIF.Importer.System.Progress.TSystem.Import", "Importing included files ...");

            // create a list for locations and occurrences
            List<Location> locationNext = new List<Location>();

            #region include parser
            // read linked files in tag/node "Include" and save it in tmpCollection
            foreach (XmlNode xNode in xDoc.SelectNodes("//torneTec/EIF/Include"))
            {
                // get data of xml-file
                Dictionary<string, List<string>> tmpCollection = XMLImporter.GetXMLContent(xNode, torneTec_EIF_IncludeType);

                // the location of the included file is relative to the location of the top-level xml importer
                locationNext.Add(new Location(tmpCollection["Location"][0], location));
            }
            #endregion

            // import linked files
            if (0 < locationNext.Count)
            {
                // import all files in the collection
                iEIFImporter.Import(handle, locationNext, flags);
            }
            #endregion

            #region read memory segments
            // Memories are generated into a TopNodes accessor limited to this object under the
            // memory relation, so they are related to it.
            iMessagesProgress.AddMessage(MessagesProgressHandle, StepCounter++,
                                            "torneTec.EIF.Importer.System.Progress.TSystem.Import", "Importing binary content information ...");

            #region relations to pass to memory importer

            // get accessor for DataKernel which is needed to get data and the generator and relation accessors
            Access Access = handle.Get<Access>();

            IRelationAccessor iRelSWModuleMemory = Access.DataAspect.GetRelationAccessor("torneTec_EIF_TopNodes", handle, objectBase, Access.DataAspect.GetRelationAccessor("torneTec_EIF_Datahandler_Memory", handle));

            // generator needed because xml elements are read
            IGenerator<IObjectBase> iGenMemory = Access.DataAspect.GetGenerator<IObjectBase>("torneTec_EIF_Datahandler_Memory", handle, flags);

            #endregion

            // Every Memory element of the document is passed, whichever TSystem or module is being
            // processed.
            iGenMemory.Generate(iRelSWModuleMemory, 
                                xDoc.SelectNodes("//torneTec/EIF/Memory"));
            #endregion

            #region read elf segments
            // Segments and symbols go through the shared data handler's interfaces rather than
            // straight through a generator.
            iMessagesProgress.AddMessage(MessagesProgressHandle, StepCounter++, "torneTec.EIF.Importer.System.Progress.TSystem.Import", "Importing segment information ...");

            #region relations to pass to elf importer

            // data handler for segments is called
            ISegment iSegment = Object.GetInterface<ISegment>(dataHandler);

            // generator needed because xml elements are read
            IGenerator<IObjectBase> iGenSegment =
                Access.DataAspect.GetGenerator<IObjectBase>("torneTec_EIF_Segment");

            // relation accessor needed for every defined segment
            IRelationAccessor iRelSegment =
                Access.DataAspect.GetRelationAccessor("torneTec_EIF_Datahandler_Segment", handle);

            // The segment generator and relation are added by type just before ObjectBaseSet is
            // called with this handle.
            handle.Add(typeof(IGenerator<IObjectBase>), iGenSegment);
            handle.Add(typeof(IRelationAccessor), iRelSegment);

            // set relations (needed e.g. to store a new symbol into the data store)
            ((iDatahandler)iSegment).ObjectBaseSet(handle, flags);
            #endregion

            // read all elf segments
            foreach (XmlNode xNode in xDoc.SelectNodes("//torneTec/EIF/Segment"))
            {
                // Each Segment element is handed to the segment handler one at a time.
                iSegment.Add(xNode, flags);
            }
            #endregion

            #region read symbol definitions
            iMessagesProgress.AddMessage(MessagesProgressHandle, StepCounter++,
                                            "torneTec.EIF.Importer.System.Progress.TSystem.Import", "Importing symbol information ...");

            #region relations to pass to Symbol importer

            // data handler for symbols is called
            ISymbol iSymbol = Object.GetInterface<ISymbol>(dataHandler);

            // get generator and relation accessor for creating a new symbol
            IGenerator<IObjectBase> iGenSymbol =
                Access.DataAspect.GetGenerator<IObjectBase>("torneTec_EIF_Symbol");

            // Same pattern as for segments: the symbol generator and relation go into the handle
            // by type, then ObjectBaseSet is called for the symbol handler.
            IRelationAccessor iRelSymbol =
                Access.DataAspect.GetRelationAccessor("torneTec_EIF_Datahandler_Symbol", handle);

            // add generator and relation accessor to data store
            handle.Add(typeof(IGenerator<IObjectBase>), iGenSymbol);
            // These entries use the same type keys as the segment entries added above.
            handle.Add(typeof(IRelationAccessor), iRelSymbol);

            // set relations (needed e.g. to store a new symbol into the data store)
            ((iDatahandler)iSymbol).ObjectBaseSet(handle, flags);
            #endregion

            // read all symbols
            foreach (XmlNode xNode in xDoc.SelectNodes("//torneTec/EIF/Symbol"))
            {
                // Each Symbol element is handed to the symbol handler one at a time.
                iSymbol.Add(xNode, flags);
            }
            #endregion

            #region read address maps
            // Occurrences are built by two layered generators: an iterating one walks the
            // Occurrence elements and a dispatching one picks a generator for each element.
            iMessagesProgress.AddMessage(MessagesProgressHandle, StepCounter++, "torneTec.EIF.Importer.System.Progress.TSystem.Import", "Importing occurrence information ...");

            #region relations to pass to the occurrence generator
            // The block scope keeps InitParam local to building the dispatching generator, whose
            // lambda holds on to the list.
            IGenerator<IObjectBase> iGenOccurrence = null;
            {
                // Init parameters forwarded to every dispatched generator: this handle and the
                // flags.
                List<object> InitParam = new List<object>();
                InitParam.Add(handle);
                InitParam.Add(flags);
                iGenOccurrence = Access.DataAspect.GetGenerator<IObjectBase>(
                    "torneTec_EIF_Dispatching",
                    new Func<int, IList, Quadruple<string, IList, int, IList>>((n, args) =>
                    {
                        // Each dispatched call receives its XML element as the first argument.
                        XmlElement xe = (XmlElement)args[0];
                        // The target generator name comes from the element's EntityType text; for
                        // example, EntityType Symbol gives torneTec_EIF_Datahandler_Symbol. The
                        // count and arguments are passed on unchanged.
                        return
                        new Quadruple<string, IList, int, IList>("torneTec_EIF_Datahandler_" + xe.SelectSingleNode("EntityType").InnerText,
                                    InitParam,
                                    n,
                                    args);
                    })
                );
            }

            // Wraps the dispatching generator so a single GenerateMultiple call covers a whole
            // node list.
            IGenerator<IObjectBase> iGenOccurrenceIterating = Access.DataAspect.GetGenerator<IObjectBase>(
                "torneTec_EIF_Iterating",
                new Func<int, IList, IEnumerable>((n, args) =>
                {
                    // The first argument, the node list of Occurrence elements, is the sequence
                    // iterated.
                    return (IEnumerable)args[0];
                }),
                new Func<int, IList, object, int, Pair<int, IList>>((n, args, currentObj, count) =>
                {
                    List<object> Param = new List<object>();
                    Param.Add(currentObj);

                    // Requests one object per element with the element as its only argument, so n
                    // Occurrence elements lead to n dispatched calls.
                    return new Pair<int, IList>(1, Param);
                }),
                iGenOccurrence);

            // Symbols seen by the occurrence generators are limited to the top nodes related to
            // this object under the symbol relation; this entry is stored before generation
            // starts.
            handle.Add(
                "torneTec_EIF_Datahandler_Symbol", typeof(IRelationAccessor),
                Access.DataAspect.GetRelationAccessor(
                    "torneTec_EIF_TopNodes",
                    handle, objectBase,
                    Access.DataAspect.GetRelationAccessor(
                        "torneTec_EIF_Datahandler_Symbol",
                        handle
                    )
                )
            );

            // The iterating generator is also stored in the handle under the occurrence key.
            handle.Add(
                "torneTec_EIF_Datahandler_SWModule_Occurrence", typeof(IGenerator<IObjectBase>),
                iGenOccurrenceIterating
            );

            // Runs over every Occurrence element of the document; an empty list yields nothing,
            // and the check below then attaches nothing.
            var OccGenerated = iGenOccurrenceIterating.GenerateMultiple(0,
                xDoc.SelectNodes("//torneTec/EIF/Occurrence")
                );
            if (OccGenerated.Any())
            {
                var CurrentSWModule = handle.Get<IObjectBase>();
                var iRelOccurrence = Access.DataAspect.GetRelationAccessor(
                    "torneTec_EIF_Datahandler_SWModule_Occurrence",
                    handle);
                // Generated occurrences become children of the object held in the handle.
                iRelOccurrence.Add(OccGenerated, CurrentSWModule);
            }
            #endregion

            #region AddressMapsGenerator
            // Sixth progress step; merged segments are derived from the memory entries here.
            iMessagesProgress.AddMessage(MessagesProgressHandle, StepCounter++,
                "torneTec.EIF.Importer.System.Progress.TSystem.Import", "Importing memory segments ...");

            // The memory relation is the source for the Segmentable computation.
            IRelationAccessor iRelSegmentable =
                Access.DataAspect.GetRelationAccessor("torneTec_EIF_Datahandler_Memory", handle);

            // Segmentable is built from the segment and memory relations, a factory and an option
            // string. Its children for this object are added to the segment relation under the
            // object. The factory names each new segment codedata.srec and passes an inclusive
            // length: AddressNew 0x1000 and AddressEndNew 0x1FFF give 0x1000. It also passes the
            // flag value 0x1020 unchanged.
            iRelSegment.Add(
                Access.DataAspect.GetRelationAccessor(
                    "torneTec_EIF_Segmentable",
                        handle, iRelSegment, iRelSegmentable,
                        new Func<ulong, ulong, List<IObjectBase>, IObjectBase>((AddressNew, AddressEndNew, Sources) =>
                            iGenSegment.Generate("codedata.srec", AddressNew, AddressEndNew - AddressNew + 1,
                                                (torneTec.EIF.Dataobject.Definitions.Segment.Flags)0x1020)),
                        "Second,TouchingSetInv,ReduceTouching,Regenerate")
                    .Children(objectBase),
                objectBase);
            #endregion

            // Seventh and last progress step of this method; both actions and tags follow it.
            iMessagesProgress.AddMessage(MessagesProgressHandle, StepCounter++,
                "torneTec.EIF.Importer.System.Progress.TSystem.Import", "Importing tags ...");

            // generator and relation accessor for actions
            IGenerator<IObjectBase> iGenAction =
                (Access.DataAspect.GetGenerator<IObjectBase>("torneTec_EIF_Datahandler_SWModule_Actions", handle, flags));

            IRelationAccessor iRelAction =
                Access.DataAspect.GetRelationAccessor("torneTec_EIF_Datahandler_SWModule_Actions", handle);

            // Type-keyed entries again, now for actions.
            handle.Add(typeof(IGenerator<IObjectBase>), iGenAction);
            handle.Add(typeof(IRelationAccessor), iRelAction);

            { // read all actions
                // Action generation is skipped when the document has no Actions element.
                XmlNodeList nodeCollection = xDoc.SelectNodes("//torneTec/EIF/Actions");
                if (0 < nodeCollection.Count)
                {
                    var ActionsGenerated = iGenAction.GenerateMultiple(0, nodeCollection);
                    if (ActionsGenerated.Any())
                    {
                        var CurrentSWModule = handle.Get<IObjectBase>();
                        // Generated actions become children of the object held in the handle.
                        iRelAction.Add(ActionsGenerated, CurrentSWModule);
                    }
                }
            }
            #endregion

            #region read tag
            // generator for tags
            IGenerator<IObjectBase> iGenTag = (Access.DataAspect.GetGenerator<IObjectBase>("torneTec_EIF_Datahandler_Tag", handle, flags));

            // relation accessor to connect tags with a TSystem
            IRelationAccessor iRelTag = Access.DataAspect.GetRelationAccessor("torneTec_EIF_Tag", handle);

            // Add to our handle the 'torneTec.EIF.Datahandler.Tag'-generator as well as a
            // relation accessor
            handle.Add(typeof(IGenerator<IObjectBase>), iGenTag);
            // Tag generator and relation added by type, following the same pattern.
            handle.Add(typeof(IRelationAccessor), iRelTag);

            // Unlike actions, tag generation runs even on an empty list; the Any check below keeps
            // empty results from being attached.
            XmlNodeList TagList = xDoc.SelectNodes("//torneTec/EIF/Tag");

            // read all tags
            var TagGenerated = iGenTag.GenerateMultiple(0, TagList);
            #endregion
            if (TagGenerated.Any())
            {
                var CurrentSWModule = handle.Get<IObjectBase>();
                // Tags are attached to the object in the handle through the Tag relation.
                iRelTag.Add(TagGenerated, CurrentSWModule);
            }
        }
		#endregion

        #region private properties
        #region XMLImportSchema datastructure definitions
        /// <summary>
        /// Schema for Include elements: both Location and Priority are optional, and Priority
        /// defaults to an empty string. The include step reads only the first Location value,
        /// builds it relative to the including file, and imports all collected includes in one
        /// Import call with the current handle.
        /// </summary>
        private static XMLImporter.XMLImportSchema[] torneTec_EIF_IncludeType = {
                                                                        new XMLImporter.XMLImportSchema("Location", XMLImporter.XMLNodeImportType.Optional),
                                                                        new XMLImporter.XMLImportSchema("Priority", XMLImporter.XMLNodeImportType.Optional, "")
                                                                    };
        #endregion
        #endregion
    }
}
