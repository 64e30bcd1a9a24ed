/*
 * Tests the subsystem manifest validator and the property set classes. Package builds a real
 * package folder: a Server.msi made by msibuild from a Feature table, a setup script, and a
 * manifest put together from the fragments the test passes in. Check runs SubsystemCheck in
 * manifest mode and asserts its exit code; the tests show 0 when valid, 1 on a schema failure and
 * 2 on a reference failure. Intercab deserializes the same manifest and calls
 * ValidateIntercabReferences in process, where messages are appended to a ref string. The property
 * set tests use SubsystemCheck's values mode and the classes directly.
 */
namespace IxmeZo.Tests
{
	using System;
	using System.Diagnostics;
	using System.IO;
	using System.Text.RegularExpressions;
	using IxmeZo.ProductFrame.Deployment;
	using IxmeZo.ProductFrame.PropertySets;
	using IxmeZo.ProductFrame.Utilities;
	using Xunit;

	/// <summary>The ProductFrame common library's subsystem validation and property sets, through examples/SubsystemCheck and in process.</summary>
	public class ProductFrameCommonTests
	{
		/// <summary>
		/// Shared fixtures: an ADD entry for the built Server.msi and a POSTINSTALL script entry
		/// for setup.cmd.
		/// </summary>
		const string AddMsi = "<MsiFile FileName=\"Server.msi\" Type=\"ADD\"/>";
		const string Script = "<CustomScripts><InstallScript FileName=\"setup.cmd\" Type=\"POSTINSTALL\"/></CustomScripts>";

		/// <summary>
		/// Builds one property set that lists the given feature ids; Features("Core", "Tools")
		/// references both features of Server.msi.
		/// </summary>
		static string Features(params string[] ids)
		{
			string refs = "";
			foreach (string id in ids)
				refs += "<MsiFeatureReference Id=\"" + id + "\"/>";
			return "<PropertySet><DependentFeatures>" + refs + "</DependentFeatures></PropertySet>";
		}

		/// <summary>An unpacked package in the state folder: Server.msi (features Core, Tools under Core), setup.cmd and manifest.xml.</summary>
		static string Package(StateDir state, string installers, string propertySets, string scripts)
		{
			string dir = state.File("pkg");
			Directory.CreateDirectory(dir);
			// The table is in the Windows Installer archive text format: a row of column names, a
			// row of column types, a row with the table name and its key column, then the data.
			// Tools names Core as its parent.
			File.WriteAllText(Path.Combine(dir, "Feature.idt"), "Feature\tFeature_Parent\tTitle\tDescription\tDisplay\tLevel\tDirectory_\tAttributes\r\n"
				+ "s38\tS38\tL64\tL255\tI2\ti2\tS72\ti2\r\nFeature\tFeature\r\nCore\t\tCore\t\t1\t1\t\t0\r\nTools\tCore\tTools\t\t2\t1\t\t0\r\n");
			// The test fails here if msibuild exits with anything but 0, before a manifest is
			// written.
			using (Process p = Process.Start(new ProcessStartInfo("msibuild", "Server.msi -i Feature.idt") { UseShellExecute = false, WorkingDirectory = dir }))
			{
				p.WaitForExit();
				Assert.Equal(0, p.ExitCode);
			}
			File.WriteAllText(Path.Combine(dir, "setup.cmd"), "echo setup\r\n");
			File.WriteAllText(Path.Combine(dir, "manifest.xml"), "<SubsystemManifest>\n<InstallerFiles>" + installers + "</InstallerFiles>\n<PropertySets>" + propertySets + "</PropertySets>\n" + scripts + "\n</SubsystemManifest>\n");
			return dir;
		}

		static string Check(StateDir state, string dir, int exitCode)
		{
			string output;
			// The command line is the mode, the manifest path and the package folder, each path in
			// quotes.
			Assert.Equal(exitCode, state.Run("SubsystemCheck.exe", "manifest \"" + Path.Combine(dir, "manifest.xml") + "\" \"" + dir + "\"", out output));
			return output;
		}

		static bool Intercab(string dir, ref string error)
		{
			SubsystemManifest manifest = (SubsystemManifest)ProductFrame.Common.XmlSerialization.DeserializeFromString(File.ReadAllText(Path.Combine(dir, "manifest.xml")), typeof(SubsystemManifest));
			return new SubsystemValidator().ValidateIntercabReferences(manifest, dir, ref error);
		}

		[Fact]
		public void Manifest_ValidPassesSchemaThenIntercabReferences()
		{
			using (var state = new StateDir())
			{
				// Both property sets reference only Core and Tools, which exist in Server.msi.
				string output = Check(state, Package(state, AddMsi, Features("Tools") + Features("Core", "Tools"), Script), 0);
				Assert.Contains("Schema: valid\n", output);
				Assert.Contains("Intercab references: valid\n", output);
			}
		}

		[Fact]
		public void ManifestSchema_BrokenManifestFailsWithTheValidatorsMessage()
		{
			using (var state = new StateDir())
			{
				// LATER is not an allowed InstallScriptType. The schema check fails with exit code
				// 1, and references are never checked.
				string dir = Package(state, AddMsi, "", Script.Replace("POSTINSTALL", "LATER"));
				string output = Check(state, dir, 1);
				Assert.Matches("Schema: invalid: .*'LATER'.*InstallScriptType.*\\(line 4, position \\d+\\)\n", output);
				Assert.DoesNotContain("Intercab", output);

				var validator = new SubsystemValidator();
				string schemas = Path.Combine(StateDir.Out, "Deployment");
				// In process, a wrong root element and an unclosed element each fail schema
				// validation with a message naming the cause.
				foreach (string[] bad in new[] {
					new[] { "<PackageManifest/>", "root element PackageManifest is not a SubsystemManifest" },
					new[] { "<SubsystemManifest>", "not closed" } })
				{
					File.WriteAllText(Path.Combine(dir, "bad.xml"), bad[0]);
					string error = "";
					Assert.False(validator.ValidateManifestSchema(Path.Combine(dir, "bad.xml"), Path.Combine(schemas, "SubsystemManifest.xsd"), Path.Combine(schemas, "PackageManifest.xsd"), ref error));
					Assert.Contains(bad[1], error);
				}
			}
		}

		[Fact]
		public void IntercabReferences_NameEachMissingFileScriptAndFeatureOnce()
		{
			using (var state = new StateDir())
			{
				// Old.msi and post.cmd are missing, and Docs is not a feature of Server.msi. Each
				// problem is reported once, in this order, with exit code 2, even though Docs is
				// referenced by both property sets.
				string dir = Package(state, "<MsiFile FileName=\"Old.msi\" Type=\"REMOVE\"/>" + AddMsi, Features("Docs", "Tools") + Features("Docs"), Script.Replace("setup", "post"));
				string output = Check(state, dir, 2);
				Assert.Contains("Schema: valid\n", output);
				Assert.Contains("Intercab references: invalid:\nInstaller File Old.msi (REMOVE) does not exist.\n"
					+ "Feature 'Docs' not found in Install Database file 'Server.msi\nInstall Script post.cmd (POSTINSTALL) does not exist.\n", output);
				Assert.Single(Regex.Matches(output, "Docs"));
			}
		}

		[Fact]
		public void IntercabReferences_FeaturesCheckedOnlyInAnAddMsiThatOpens()
		{
			using (var state = new StateDir())
			{
				// Features are checked only against ADD installers, so Docs passes when Server.msi
				// is only removed. The error text the caller passed in is left as it was.
				string dir = Package(state, "<MsiFile FileName=\"Server.msi\" Type=\"REMOVE\"/>", Features("Docs"), "");
				string error = "earlier\r\n";
				Assert.True(Intercab(dir, ref error));
				Assert.Equal("earlier\r\n", error);

				dir = Package(state, AddMsi, Features("Core"), "");
				// Once the database cannot be opened, the failure is appended to the earlier text
				// and its feature checks are skipped.
				File.WriteAllText(Path.Combine(dir, "Server.msi"), "not an installer database");
				Assert.False(Intercab(dir, ref error));
				Assert.StartsWith("earlier\r\nInstaller Database Server.msi could not be opened.  ", error);
				Assert.DoesNotContain("Feature", error);
			}
		}

		[Fact]
		public void PropertySets_DefinitionAndValuesRoundTripThroughXml()
		{
			using (var state = new StateDir())
			{
				string output;
				// Values mode takes a property set id, then name=value pairs. A leading * marks a
				// password property, and "Port=" keeps an empty value. The output shows the
				// definition XML, the value XML with & escaped, and what was read back from each.
				Assert.Equal(0, state.Run("SubsystemCheck.exe", "values Database Server=db1 \"*Password=s3cr&t\" Port=", out output));
				Assert.Contains("<PropertyName Name=\"Password\" Password=\"true\" />", output);
				Assert.Contains("Read back: Database: Server, Password [Password], Port\n", output);
				Assert.Contains("<PropertySetValueCollection PropertySetId=\"Database\" Server=\"db1\" Password=\"s3cr&amp;t\" Port=\"\" />", output);
				Assert.Contains("Read back: Database\n  Server=db1\n  Password=s3cr&t\n  Port=\n", output);
			}
		}

		[Fact]
		public void PropertySets_DuplicatePropertyRefused()
		{
			var definition = new PropertySetDefinition("Db", new[] { new PropertyName("Host") });
			// Names are compared without their Password flag, so Host is refused a second time
			// even when marked as a password.
			Exception e = Assert.Throws<Exception>(() => definition.AddPropertyName(new PropertyName("Host", true)));
			Assert.Equal("Cannot AddPropertyName to Property Names; property Host already exists within the property names.", e.Message);

			// Setting PropertyNames directly lets the duplicate in, and building a value
			// collection from that definition then fails on the second Host.
			definition.PropertyNames = new[] { new PropertyName("Host"), new PropertyName("Host") };
			e = Assert.Throws<Exception>(() => PropertySetValueCollection.CreateFromPropertySetDefinition(definition));
			Assert.Equal("Error during AddPropertyValue:  Host is already in the collection.", e.Message);

			var values = new PropertySetValueCollection("Db");
			values.AddPropertyValue("Host", "a");
			// Only a name already in the collection is refused; after RemovePropertyValue the same
			// name can be added again with a new value.
			Assert.Throws<Exception>(() => values.AddPropertyValue("Host", "b"));
			values.RemovePropertyValue("Host");
			values.AddPropertyValue("Host", "b");
			Assert.Equal("b", values.PropertyNameValueCollection["Host"]);
		}
	}
}
