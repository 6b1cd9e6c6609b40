/*
 * Covers how object model definitions are identified and found. ObjDefinitionAttribute.Parse reads
 * "name@version (date)" text, and FileSystemCompositeObjModelFactory scans a folder for assemblies
 * with types carrying that attribute. The factory test compiles such an assembly at run time with
 * CSharpCodeProvider into a fresh temp folder, then asks the factory for models by name and
 * version.
 */
namespace Evvovik.Tests.CanDatObj
{
    using System;
    using System.CodeDom.Compiler;
    using System.IO;
    using System.Linq;
    using Evvovik.DentalUnitControl.CanDatObj;
    using Microsoft.CSharp;
    using Xunit;

    public class ObjDefinitionTests
    {
        [Fact]
        public void ParseReadsNameVersionAndDateAndRejectsBlankNames()
        {
            // The date is read month first, so 05/01/2015 is 1 May 2015. ToString must produce
            // text that Parse reads back to an equal value.
            var parsed = ObjDefinitionAttribute.Parse("can_pc@2.1 (05/01/2015 00:00:00)");
            Assert.Equal("can_pc", parsed.Name);
            Assert.Equal(new Version(2, 1), parsed.Version);
            Assert.Equal(new DateTime(2015, 5, 1), parsed.AsOf);
            Assert.Equal(parsed, ObjDefinitionAttribute.Parse(parsed.ToString()));

            // Whitespace-only text gives null, while "@" alone falls back to the name can_pc and
            // version 1.0. A trailing "no date" in place of the bracketed date throws
            // FormatException.
            Assert.Null(ObjDefinitionAttribute.Parse("  "));
            var defaulted = ObjDefinitionAttribute.Parse("@");
            Assert.Equal("can_pc", defaulted.Name);
            Assert.Equal(new Version(1, 0), defaulted.Version);
            Assert.Throws<FormatException>(() => ObjDefinitionAttribute.Parse("can_pc@1.0 no date"));
        }

        [Fact]
        public void FileSystemFactoryFindsAModelAssemblyInItsFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "models" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var parameters = new CompilerParameters(new[] { "System.dll", typeof(ObjDefinitionAttribute).Assembly.Location, typeof(Evvovik.Can.CanMessage).Assembly.Location },
                Path.Combine(folder, "Evvovik.TestModel.dll"));
            // The compiled class derives from NotifyVersionCompositeObjModel and declares itself
            // as test_model 3.1.
            var results = new CSharpCodeProvider().CompileAssemblyFromSource(parameters,
                "[Evvovik.DentalUnitControl.CanDatObj.ObjDefinition(\"test_model\", \"3.1\", \"2020-01-01\")]\n" +
                "public class TestModel : Evvovik.DentalUnitControl.CanDatObj.NotifyVersionCompositeObjModel { }");
            Assert.Empty(results.Errors);

            var factory = new FileSystemCompositeObjModelFactory(folder);
            try
            {
                Assert.Equal("test_model", Assert.Single(factory.Items).Name);
                // A request for 3.2 still gets the compiled TestModel, while 4.0 gets the plain
                // NotifyVersionCompositeObjModel. Here 3.2 matches the 3.1 definition and 4.0
                // falls back to the base model.
                Assert.Equal("TestModel", factory.CreateCompositeObjModel("test_model", new Version(3, 2)).GetType().Name);
                Assert.Equal(typeof(NotifyVersionCompositeObjModel), factory.CreateCompositeObjModel("test_model", new Version(4, 0)).GetType());
            }
            finally
            {
                factory.Path = null;
                Directory.Delete(folder, true);
            }
        }
    }
}
