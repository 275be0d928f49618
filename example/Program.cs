// The host's part, on the stand-in document: make a document active, load the plug-in as the host
// does, and run its commands as if the user typed them. WPF needs Windows to run.
using LayerManagerUI;
using Rhino;
using System;

namespace Example
{
    internal static class Program
    {
        [STAThread]
        private static int Main()
        {
            RhinoDoc.Create();

            var plugIn = new LayerManagerUIPlugin();
            var loaded = RhinoApp.LoadPlugIn(plugIn);
            Console.WriteLine("Load LayerManagerUI: " + loaded);
            if (loaded != Rhino.PlugIns.LoadReturnCode.Success) return 1;

            foreach (var command in new[] { "Lama_StartStop", "Lama_Info", "Lama_StartStop" })
            {
                Console.WriteLine("Command: " + command);
                var result = RhinoApp.RunScript(command);
                Console.WriteLine(command + ": " + result);
                if (result != Rhino.Commands.Result.Success) return 1;
            }
            return 0;
        }
    }
}
