// The example host: does a CAD program's part and no more. It opens a new, empty drawing, loads the
// plug-in into one host stand-in (calls that host's start), calls the plug-in's LISP functions as the
// command line does, one after another when "+" stands between them, and shows its command line:
//   mono example.exe acad c:teleopen drawing.dwg + teleregimport other.dwg
// With "xsl" it opens the attribute-mapping dialog on a drawing open in AutoCAD, as a host command would:
//   mono example.exe xsl drawing.dwg source.xml target.xml mapping.mapg
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using iutility.CADBL;

public static class Program
{
    [STAThread]
    public static int Main(string[] args)
    {
        // A CAD program has a new, empty drawing open when it loads a plug-in.
        string empty = Path.Combine(Path.GetTempPath(), "Ritning1.dwg");
        new CadModel.CadDrawing().Save(empty);
        CadModel.CadHost.OpenDocument(empty);
        if (args[0] == "xsl")
        {
            new TELEACADAPP().Initialize();
            CadModel.CadDrawing drawing = CadModel.CadHost.OpenDocument(args[1]);
            new XSLBuilder.XSLMapper { SourceXML = args[2], TargetXML = args[3], MappingFileName = args[4] }.ShowDialog();
            foreach (CadModel.CadAttribute a in drawing.ModelSpace.Entities.SelectMany(e => e.Attributes))
            {
                Console.WriteLine(a.Tag + " = " + a.Text);
            }
            return 0;
        }
        string runtime = args[0] == "acad" ? "Autodesk.AutoCAD" : "Teigha";
        Type start = typeof(ICADApplication).Assembly.GetType("iutility.CADBL.TELE" + args[0].ToUpper() + "APP");
        start.GetMethod("Initialize").Invoke(Activator.CreateInstance(start), null);

        Assembly host = start.GetInterfaces()[0].Assembly;
        Type typedValue = host.GetType(runtime + ".DatabaseServices.TypedValue");
        Type resultBuffer = host.GetType(runtime + ".DatabaseServices.ResultBuffer");
        // Each "+" starts the next call, as the next line typed on the command line.
        foreach (string[] call in string.Join("\n", args.Skip(1)).Split(new[] { "\n+\n" }, StringSplitOptions.None).Select(c => c.Split('\n')))
        {
            MethodInfo function = typeof(ICADApplication).Assembly.GetTypes().SelectMany(t => t.GetMethods())
                .First(m => m.GetCustomAttributes().Any(a => a.GetType().Name == "LispFunctionAttribute"
                    && a.GetType().Namespace == runtime + ".Runtime"
                    && string.Equals((string)a.GetType().GetProperty("GlobalName").GetValue(a), call[0], StringComparison.OrdinalIgnoreCase)));

            Array values = Array.CreateInstance(typedValue, call.Length - 1);
            for (int i = 1; i < call.Length; i++)
            {
                values.SetValue(Activator.CreateInstance(typedValue, 5005, call[i]), i - 1);
            }
            object target = function.IsStatic ? null : Activator.CreateInstance(function.DeclaringType);
            object result = function.Invoke(target, new[] { Activator.CreateInstance(resultBuffer, new object[] { values }) });
            if (result != null)
            {
                foreach (object value in (Array)resultBuffer.GetMethod("AsArray").Invoke(result, null))
                {
                    Console.WriteLine(typedValue.GetProperty("Value").GetValue(value));
                }
            }
        }
        // The host's command line: what the plug-in wrote there.
        foreach (string line in CadModel.CadHost.CommandLine)
        {
            Console.WriteLine(line.Trim());
        }
        if (CadModel.CadHost.ActiveDocument != null)
        {
            Console.WriteLine("Aktiv ritning: " + CadModel.CadHost.ActiveDocument.FileName);
        }
        return 0;
    }
}
