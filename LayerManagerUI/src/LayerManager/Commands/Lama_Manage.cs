/*
 * Opens the modal manager while Lama is running, after optionally saving the active data. A copy
 * of the settings is taken first, and license and base data are read, with new empty objects used
 * when a read gives null. Confirming the dialog writes both back and then re-initializes, shows
 * specs and updates the document, while cancelling restores the saved settings copy.
 */
using LayerManager.Doc;
using LayerManager.Parser;
using LayerManagerUI.License;
using LayerManagerUI.Views;
using Rhino.Commands;
using System.Windows;

namespace LayerManager.Commands
{
    public class Lama_Manage : Command
    {
        public override string EnglishName => "Lama_Manage";

        protected override Result RunCommand(Rhino.RhinoDoc doc, RunMode mode)
        {
            if (!LamaDoc.Instance.IsRunning)
            {
                Rhino.RhinoApp.WriteLine("Lama is not running. Start Lama first.");
                return Result.Success;
            }

            Rhino.RhinoApp.WriteLine("Open LamaManager...");

            // The prompt appears only when there is active data and a valid file path. Yes saves,
            // No goes on without saving, and Cancel or closing the box ends the command before the
            // manager opens.
            if (LamaDoc.Instance.ActiveLamaData != null && Helpers.MiscHelpers.IsValidLamaFilePath(LamaDoc.Instance.Settings.LamaFilePath))
            {
                MessageBoxResult result = MessageBox.Show("Save changes in Lama?", "Save Lama", MessageBoxButton.YesNoCancel);
                if (result == MessageBoxResult.Yes)
                {
                    LamaMainParser mainParser = new LamaMainParser();
                    mainParser.WriteLamaData(LamaDoc.Instance.ActiveLamaData);
                }
                else if (result == MessageBoxResult.No)
                {
                    //do nothing
                }
                else
                    return Result.Success;
            }

            // The dialog is given the live Settings instance, so this copy is the state that the
            // cancel path puts back.
            LamaDocSettings lamaBackupSettings = LamaDoc.Instance.Settings.Copy();

            LamaMainParser parser = new LamaMainParser();
            var lmLicense = LicenseMainParser.ReadLamaLicense(parser)??new LamaLicense();
            var lamaBase = parser.ReadLama()??new LayerManager.Base.LamaBase();

            var lamaManager = new LamaManager(LamaDoc.Instance.Settings,lamaBase,lmLicense);
            lamaManager.ShowDialog();

            // DialogResult is a nullable bool, so a dialog closed without a result (null) takes
            // the cancel path just like false.
            if (lamaManager.DialogResult == true)
            {
                LicenseMainParser.WriteLamaLicense(parser, lamaManager.LmLicense);
                parser.WriteLama(lamaManager.LmBase);
                Rhino.RhinoApp.WriteLine("Lama updated.");

                // Init, ShowLamaSpecs and Update run only after both writes have been made.
                LamaDoc.Instance.Init();
                LayerManagerUI.Helpers.LamaHelpers.ShowLamaSpecs();
                LamaDoc.Instance.Update();
            }
            else
            {
                LamaDoc.Instance.Settings = lamaBackupSettings;
                Rhino.RhinoApp.WriteLine("LamaManager canceled.");
            }

            return Result.Success;
        }
    }
}
