/*
 * Toggles the shared LamaDoc instance, stopping it when it is running and starting it otherwise.
 * It reports Success in both cases.
 */
using LayerManager.Doc;
using Rhino.Commands;

namespace LayerManager.Commands
{
    public class Lama_StartStop : Command
    {
        public override string EnglishName => "Lama_StartStop";

        protected override Result RunCommand(Rhino.RhinoDoc doc, RunMode mode)
        {

            if (LamaDoc.Instance.IsRunning)
            {
                LamaDoc.Instance.Stop();
            }
            else
            {
                LamaDoc.Instance.Start();
            }

            return Result.Success;
        }
    }
}
