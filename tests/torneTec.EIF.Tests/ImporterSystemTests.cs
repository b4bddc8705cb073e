/*
 * Each test runs the example host's importer on sample XML files, or on edited copies written into
 * a fresh temporary folder, and checks both the console text it printed and what ended up in the
 * data kernel. Import captures the console around the import and keeps the returned access for the
 * reading helpers. TopNode and Children read the stored relations back as names and values for
 * comparison.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using torneTec.EIF.Datamanager;
using torneTec.EIF.Datamanager.Base;
using Xunit;

namespace torneTec.EIF.Tests
{
    /// <summary>
    /// Imports files through the System importer as the example host does, and reads the data kernel.
    /// </summary>
    public class ImporterSystemTests
    {
        #region Private Members
        private Access access;
        private string console;
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own empty folder and
        /// its copies cannot collide.
        /// </summary>
        private string folder = Directory.CreateTempSubdirectory().FullName;
        #endregion

        #region Helpers
        private void Import(params string[] paths)
        {
            // The previous writer is restored in the finally block, so a failing import does not
            // leave the console captured for later tests.
            TextWriter standardOutput = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                access = ImportSystem.Program.Import(paths);
            }
            finally
            {
                Console.SetOut(standardOutput);
            }
            // This is only reached when the import returns; if it throws, the exception fails the
            // test and the captured text is dropped.
            console = output.ToString();
        }

        // writes a file into the test's folder: the sample of that name with one text replaced
        private string Write(string name, string sample, string text, string replacement)
        {
            string path = Path.Combine(folder, name);
            // The sample is read by a bare name, so it is resolved against the working directory.
            File.WriteAllText(path, File.ReadAllText(sample).Replace(text, replacement));
            return path;
        }

        private IObjectBase TopNode(string relation)
        {
            // Assert.Single fails on zero or several top nodes, so calling this alone also asserts
            // that exactly one object was stored.
            return Assert.Single(access.DataAspect.GetRelationAccessor(relation).TopNodes);
        }

        private List<string> Children(string relation, IObjectBase parent, string value)
        {
            IDataAccessor<string> values = access.DataAspect.GetDataAccessor<string>(value);
            // The result keeps the relation's child order, and each child is mapped to its text in
            // the named value column.
            return access.DataAspect.GetRelationAccessor(relation).Children(parent).Select(values.GetValue).ToList();
        }
        #endregion

        [Fact]
        public void MalformedFileIsReportedAndNothingStored()
        {
            // Dropping the closing root tag makes the copy malformed XML.
            string path = Write("broken.xml", "system.xml", "</EIF>", "");

            Import(path);

            Assert.Contains("Error [Importer.System] Importing package '" + path + "' failed. ", console);
            Assert.Empty(access.DataAspect.GetRelationAccessor("torneTec_EIF_Datahandler_TSystem").TopNodes);
        }

        [Fact]
        public void TargetSystemIsStoredWithItsContentsAndRegeneratedSegments()
        {
            Import("system.xml");

            IObjectBase system = TopNode("torneTec_EIF_Datahandler_TSystem");
            Assert.Equal(new[] { "Flash", "FlashExt", "RAM" }, Children("torneTec_EIF_Datahandler_Memory", system, "Name"));
            // RAM touches the .bss segment; Flash and FlashExt touch each other and are merged into one range
            Assert.Equal(new[] { ".bss", "codedata.srec" }, Children("torneTec_EIF_Datahandler_Segment", system, "Name"));
            Assert.Equal(new[] { "0x20000000", "4096" }, Children("torneTec_EIF_Datahandler_Segment", system, "Address"));
            Assert.Equal(new[] { "0x100", "24" }, Children("torneTec_EIF_Datahandler_Segment", system, "Size"));
            Assert.Equal(new[] { "Reset_Handler", "g_state" }, Children("torneTec_EIF_Datahandler_Symbol", system, "Name"));
            Assert.Equal(new[] { "0x1000" }, Children("torneTec_EIF_Datahandler_SWModule_Occurrence", system, "Target"));
            Assert.Equal(new[] { "Reset" }, Children("torneTec_EIF_Datahandler_SWModule_Actions", system, "Name"));
            Assert.Equal(new[] { "RevB" }, Children("torneTec_EIF_Tag", system, "Name"));
        }

        [Fact]
        public void ModuleStoresOccurrencesAndWarnsOfTheUnreferencedSymbol()
        {
            Import("system.xml", "module.xml");

            IObjectBase module = TopNode("torneTec_EIF_Datahandler_SWModule");
            // The expected module targets are decimal, while the system's occurrence at 270 is
            // expected as "0x1000" (4096).
            Assert.Equal(new[] { "4096", "4160", "536870912" }, Children("torneTec_EIF_Datahandler_SWModule_Occurrence", module, "Target"));
            Assert.Contains("Info [torneTec.EIF.Importer.System] Imported opcodes and occurrences in ", console);
            // One unreferenced symbol out of 4 gives 1/4 = 25%.
            Assert.Contains("Warning [Importer.System] The parser did not find any references within the imported Software Module " +
                            "for the following 1 (25%) out of 4 symbols:   \r\nunused_helper" + Environment.NewLine, console);
        }

        [Fact]
        public void ModuleWithoutItsTargetSystemUsesItsOwnSymbols()
        {
            // Only the target name in the module copy changes, so the test expects one occurrence
            // and 1 of 2 symbols, 50%, in the warning.
            Import("system.xml", Write("module.xml", "module.xml", "DemoBoard", "OtherBoard"));

            Assert.Single(Children("torneTec_EIF_Datahandler_SWModule_Occurrence", TopNode("torneTec_EIF_Datahandler_SWModule"), "Target"));
            Assert.Contains("following 1 (50%) out of 2 symbols:   \r\nunused_helper", console);
        }

        [Fact]
        public void AddOnModuleGivesNoWarning()
        {
            // The only change to the copy is the add-on flag, yet all three occurrences are still
            // expected.
            Import("system.xml", Write("module.xml", "module.xml", "<IsAddOnCode>false", "<IsAddOnCode>true"));

            Assert.Equal(3, Children("torneTec_EIF_Datahandler_SWModule_Occurrence", TopNode("torneTec_EIF_Datahandler_SWModule"), "Target").Count);
            Assert.DoesNotContain("Warning", console);
        }

        [Fact]
        public void IncludedFileIsImportedRelativeToTheIncludingFile()
        {
            File.Copy("module.xml", Path.Combine(Directory.CreateDirectory(Path.Combine(folder, "modules")).FullName, "module.xml"));
            // Only the including file is passed in, and its Location is relative, so it must be
            // found next to that file in the temporary folder.
            string system = Write("system.xml", "system.xml", "</EIF>", "<Include><Location>modules/module.xml</Location></Include></EIF>");

            Import(system);

            TopNode("torneTec_EIF_Datahandler_TSystem");
            TopNode("torneTec_EIF_Datahandler_SWModule");
        }
    }
}
