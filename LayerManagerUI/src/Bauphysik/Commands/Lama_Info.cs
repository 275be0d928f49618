using Rhino;
using Rhino.Commands;
using System.Diagnostics;

namespace Bauphysik.Commands
{
    public class Lama_Info : Command
    {
        public override string EnglishName => "Lama_Info";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            RhinoApp.WriteLine("Start Info...");

            try
            {
                // Opens the help page with the system's default handler for the link; on .NET a link
                // opens only through the shell.
                ProcessStartInfo webLink = new ProcessStartInfo("https://docs.example/") { UseShellExecute = true };
                Process.Start(webLink);
            }
            catch
            {
                ;
            }

            RhinoApp.WriteLine("Info completed");
            return Result.Success;
        }
    }
}
