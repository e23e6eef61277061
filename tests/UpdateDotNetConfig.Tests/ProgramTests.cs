/*
 * Tests UpdateDotNetConfig.exe end to end by starting it under Mono, then checking its exit code,
 * its console output and the machine.config files it leaves behind. Each test object copies the
 * output's stubs folder into a fresh temporary root in its constructor and deletes that root in
 * Dispose, so no test sees another test's edits. A test that needs the framework install to be
 * found calls PointRegistryAtFramework before Run, because Run points Mono's registry at the
 * root's registry folder. MachineConfig and Modules then load the edited files for the assertions.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml;
using Xunit;

namespace UpdateDotNetConfig.Tests
{
    /// <summary>
    /// Runs the built program under Mono on a copy of the stand-in framework install, with Mono's
    /// file-based registry in a temporary folder.
    /// </summary>
    public class ProgramTests : IDisposable
    {
        static readonly string Output = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own random folder.
        /// </summary>
        readonly string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public ProgramTests()
        {
            string stubs = Path.Combine(Output, "stubs");
            foreach (string file in Directory.GetFiles(stubs, "*", SearchOption.AllDirectories))
            {
                // The remainder keeps its leading separator, which Path.Combine would treat as a
                // rooted path, dropping root, so plain concatenation is used; for example,
                // Output/stubs/fragments/module.xml lands at root/fragments/module.xml.
                string copy = root + file.Substring(stubs.Length);
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        /// <summary>
        /// Without this call the registry folder has no .netframework key, which
        /// MissingRegistryKeyChangesNoFile relies on.
        /// </summary>
        void PointRegistryAtFramework()
        {
            string key = Path.Combine(root, "registry", "LocalMachine", "software", "microsoft", ".netframework");
            Directory.CreateDirectory(key);
            File.WriteAllText(Path.Combine(key, "values.xml"), "<values><value name=\"InstallRoot\" type=\"string\">" +
                Path.Combine(root, "Microsoft.NET", "Framework") + "/</value></values>");
        }

        string MachineConfig(string framework, string version)
        {
            return Path.Combine(root, "Microsoft.NET", framework, version, "CONFIG", "machine.config");
        }

        XmlNode Modules(string framework, string version)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(MachineConfig(framework, version));
            return doc.SelectSingleNode("configuration/system.web/httpModules");
        }

        int Run(out string output, params string[] args)
        {
            // Every argument is wrapped in quotes so that temporary paths containing spaces stay
            // one argument each.
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(Output, "UpdateDotNetConfig.exe") +
                "\" \"" + String.Join("\" \"", args) + "\"");
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(root, "registry");
            using (Process process = Process.Start(info))
            {
                // The output is read to the end before WaitForExit so that the child cannot stall
                // on a full pipe.
                output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        [Fact]
        public void HelpPrintsHeaderAndOptionsEvenWithoutOtherOptions()
        {
            string output;
            Assert.Equal(0, Run(out output, "/help"));
            Assert.Contains("UpdateDotNetConfig\nCopyright(c) 2008 ZalveTor", output);
            // Option names are padded to 12 columns: fragments is 9 letters plus 3 spaces, and
            // action is 6 letters plus 6 spaces.
            Assert.Contains("/fragments   Specifies fragments location", output);
            Assert.Contains("/action      Specifies the action [add, remove, replace]", output);
        }

        /// <summary>
        /// The second case gives action in the spaced --action add form, so only the empty
        /// fragments value should fail.
        /// </summary>
        [Theory]
        [InlineData("Missing required option \"action\".", "/fragments:x")]
        [InlineData("The location of fragments must not be empty.", "/fragments:", "--action", "add")]
        public void BadOptionsPrintHeaderAndErrors(string error, params string[] args)
        {
            string output;
            Assert.Equal(255, Run(out output, args));
            Assert.Contains("Copyright(c) 2008 ZalveTor", output);
            // Each expected message must be the first error listed, and the empty-fragments
            // message must appear without an option-name prefix.
            Assert.Contains("Errors:\n  * " + error, output);
            Assert.DoesNotContain("Options:", output);
        }

        [Fact]
        public void AddMergesEveryFragmentIntoEachMachineConfigOfVersionTwoOrLater()
        {
            PointRegistryAtFramework();
            // The file is read before the run so that the last assertion can show the version 1.1
            // config was left unchanged.
            string oldConfig = File.ReadAllText(MachineConfig("Framework", "v1.1.4322"));
            // A comment and a child without a name are skipped, and the entries around them merged.
            File.WriteAllText(Path.Combine(root, "fragments", "trace.xml"), "<configuration><system.web><httpModules>" +
                "<add name=\"Trace\" /><!-- note --><clear /><add name=\"Last\" /></httpModules></system.web></configuration>");
            string output;

            Assert.Equal(0, Run(out output, "/fragments:" + Path.Combine(root, "fragments"), "/action:add"));

            XmlNode v2 = Modules("Framework", "v2.0.50727");
            // OutputCache stays first, so merged entries are not placed ahead of existing ones.
            Assert.Equal("OutputCache", v2.ChildNodes[0].Attributes["name"].Value);
            // Exactly one Session entry means that adding it did not duplicate it.
            Assert.Equal(1, v2.SelectNodes("add[@name='Session']").Count);
            Assert.Equal("Sample.SessionModule, Sample", v2.SelectSingleNode("add[@name='Session']/@type").Value);
            Assert.NotNull(v2.SelectSingleNode("add[@name='SampleModule']/filter[@type='Sample.Filter, Sample']"));
            // This one lacked system.web and httpModules.
            XmlNode v4 = Modules("Framework64", "v4.0.30319");
            Assert.NotNull(v4.SelectSingleNode("add[@name='Session']"));
            Assert.NotNull(v4.SelectSingleNode("add[@name='SampleModule']/filter"));
            // With Session and SampleModule present, a count of four fits Trace and Last from
            // trace.xml being added while the comment and clear are not.
            Assert.Equal(4, v4.ChildNodes.Count);
            Assert.Equal(oldConfig, File.ReadAllText(MachineConfig("Framework", "v1.1.4322")));
        }

        [Fact]
        public void RemoveDeletesMatchedEntriesAndAddsNoOther()
        {
            PointRegistryAtFramework();
            string moduleOnly = Path.Combine(root, "moduleOnly");
            Directory.CreateDirectory(moduleOnly);
            File.Copy(Path.Combine(root, "fragments", "module.xml"), Path.Combine(moduleOnly, "module.xml"));
            string output;
            // Running replace first with only module.xml gives the later remove run entries from
            // that fragment to delete.
            Assert.Equal(0, Run(out output, "/fragments:" + moduleOnly, "/action:replace"));

            Assert.Equal(0, Run(out output, "/fragments:" + Path.Combine(root, "fragments"), "/action:remove"));

            XmlNode v2 = Modules("Framework", "v2.0.50727");
            // OutputCache is expected to be the only entry left because no fragment names it.
            Assert.Equal(1, v2.ChildNodes.Count);
            Assert.Equal("OutputCache", v2.ChildNodes[0].Attributes["name"].Value);
            // Session was never here, and remove does not add it.
            Assert.Equal(0, Modules("Framework64", "v4.0.30319").ChildNodes.Count);
        }

        [Fact]
        public void MissingRegistryKeyChangesNoFile()
        {
            string before = File.ReadAllText(MachineConfig("Framework", "v2.0.50727"));
            string output;

            // An exit code of 0 with the file unchanged shows that a missing key is not reported
            // as a failure.
            Assert.Equal(0, Run(out output, "/fragments:" + Path.Combine(root, "fragments"), "/action:add"));

            Assert.Equal(before, File.ReadAllText(MachineConfig("Framework", "v2.0.50727")));
        }

        [Fact]
        public void MissingFragmentsFolderExitsWithOne()
        {
            PointRegistryAtFramework();
            string output;
            // The none folder is never created.
            Assert.Equal(1, Run(out output, "/fragments:" + Path.Combine(root, "none"), "/action:add"));
        }
    }
}
