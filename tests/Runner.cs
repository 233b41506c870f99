using System;
using System.IO;
using System.Linq;
using System.Reflection;
using NUnit.Framework;

namespace Tests
{
    /// <summary>Runs each [Test] method of this assembly and ends with "N passed, N failed".</summary>
    public static class Runner
    {
        [STAThread]
        public static int Main(string[] args)
        {
            int passed = 0, failed = 0;
            foreach (var type in typeof(Runner).Assembly.GetTypes().Where(t => t.GetCustomAttribute<TestFixtureAttribute>() != null))
                foreach (var method in type.GetMethods().Where(m => m.GetCustomAttribute<TestAttribute>() != null))
                {
                    var name = type.Name + "." + method.Name;
                    if (args.Length > 0 && !name.Contains(args[0])) continue;
                    try
                    {
                        method.Invoke(Activator.CreateInstance(type), null);
                        passed++;
                        Console.WriteLine("PASS " + name);
                    }
                    catch (TargetInvocationException ex)
                    {
                        failed++;
                        Console.WriteLine("FAIL " + name + ": " + ex.InnerException.Message);
                    }
                }
            Console.WriteLine(passed + " passed, " + failed + " failed");
            return failed == 0 ? 0 : 1;
        }

        /// <summary>Runs the host start on an example model and returns what it printed.</summary>
        public static string Start(out Autodesk.Revit.DB.Document doc, out Autodesk.Revit.UI.Result result, params string[] args)
        {
            var old = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try { result = Host.Program.Run(args, out doc); }
            finally { Console.SetOut(old); }
            return output.ToString();
        }

        public static string Example(string name) => Path.Combine(Path.GetDirectoryName(typeof(Runner).Assembly.Location), "..", "..", "..", "..", "examples", name);
    }
}
