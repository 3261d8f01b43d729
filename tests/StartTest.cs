using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Xml.Linq;
using Xunit;

public class StartTest
{
    static string Dir(string key) => typeof(StartTest).Assembly
        .GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == key).Value!;

    [Fact]
    public void BuiltProgramHoldsWhatItsStartLoads()
    {
        string programDir = Dir("ProgramDir");
        Assembly exe = Assembly.LoadFrom(Path.Combine(programDir, "Risovalka.NET.exe"));

        // The window that App.xaml's StartupUri names, and the about screen, compiled to BAML.
        string appXaml = Path.Combine(Dir("SourceDir"), "NET", "App.xaml");
        string startupUri = (string)XDocument.Load(appXaml).Root!.Attribute("StartupUri")!;
        using var reader = new ResourceReader(exe.GetManifestResourceStream("Risovalka.NET.g.resources")!);
        var baml = reader.Cast<DictionaryEntry>().Select(e => (string)e.Key).ToList();
        Assert.Contains(Path.ChangeExtension(startupUri.ToLowerInvariant(), ".baml"), baml);
        Assert.Contains("aboutform.baml", baml);

        // The icon and the three sounds that Window1's constructor loads by manifest name.
        var names = exe.GetManifestResourceNames();
        foreach (string name in new[] { "Risovalka.paint.ico", "Risovalka.sound.bul.wav",
                                        "Risovalka.sound.stuk.wav", "Risovalka.sound.change.wav" })
            Assert.Contains(name, names);

        // The gallery that Window1's constructor lists from ./pictures beside the exe.
        Assert.NotEmpty(Directory.GetFiles(Path.Combine(programDir, "pictures"), "*.png"));
    }
}
