/*
 * Helpers around the configured Lama file: a command-line report of file, project, model and
 * license status, a yes/no license check, element table names, and removal of relation values that
 * point at a Rhino table or one of its objects. Both license paths read the key from the file
 * through LicenseMainParser and then check it with CheckLicenseKey, which may try to activate the
 * key.
 */
using LayerManager.Base;
using LayerManager.Data;
using LayerManager.Doc;
using LayerManager.Helpers;
using LayerManager.Parser;
using LayerManagerUI.License;
using LayerManagerUI.ModelViews;
using Rhino;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LayerManagerUI.Helpers
{
    internal static class LamaHelpers
    {
        /// <summary>
        /// Checks run in a fixed order: path set, file exists, file valid. The first failure prints
        /// one line and skips the rest, and the two early returns below also skip the closing
        /// dashes line.
        /// </summary>
        internal static void ShowLamaSpecs()
        {
            RhinoApp.WriteLine("--- Lama specs ---");
            if (!String.IsNullOrWhiteSpace(LamaDoc.Instance.Settings.LamaFilePath))
            {
                RhinoApp.WriteLine("Filepath: " + LamaDoc.Instance.Settings.LamaFilePath);
                if (LayerManager.Helpers.MiscHelpers.FilePathExists(LamaDoc.Instance.Settings.LamaFilePath))
                {
                    if (LayerManager.Helpers.MiscHelpers.IsValidLamaFilePath(LamaDoc.Instance.Settings.LamaFilePath))
                    {
                        var lamaMainParser = new LamaMainParser();
                        LamaBase lmBase = lamaMainParser.ReadLamaBase();
                        if (lmBase == null)
                            return;

                        // PROJECT
                        var project = lmBase.GetProject(LamaDoc.Instance.Settings.ActiveProjectId);
                        // A project or model that cannot be found prints a hint instead of a name,
                        // and the report goes on.
                        RhinoApp.WriteLine("Project: " + (project == null ? "No project connected! (Lama -> Manage -> Right click on project -> connect)" : project.Name));

                        // MODEL
                        var model = lmBase.GetModel(LamaDoc.Instance.Settings.ActiveModelId);
                        RhinoApp.WriteLine("Model: " + (model == null ? "No model connected! (Connect project to connect model)" : model.Name));

                        // LICENSE
                        var lmLicense = LicenseMainParser.ReadLamaLicense(lamaMainParser);
                        if (lmLicense == null)
                            return;

                        RhinoApp.WriteLine("License: " + (string.IsNullOrWhiteSpace(lmLicense.LicenseKey) ? "No LamaLicense connected! (Lama -> Manage -> License -> Button [...])" : lmLicense.LicenseKey));

                        // The no-argument CheckLicenseKey allows activation, so printing the
                        // report can activate the stored key.
                        if (lmLicense.CheckLicenseKey())
                        {
                            DateTime expDate;
                            // The return value is not read; when no date can be obtained the out
                            // value is the current time, so today's date is printed.
                            lmLicense.TryGetExpiryDate(out expDate);
                            RhinoApp.WriteLine("Expiry date: " + expDate.ToShortDateString());
                        }
                        else
                        {
                            RhinoApp.WriteLine("-> LamaLicense is not valid!");
                        }
                    }
                    else
                    {
                        RhinoApp.WriteLine("-> LamaFile is not valid!");
                    }
                }
                else
                {
                    RhinoApp.WriteLine("-> File does not exist!");
                }
            }
            else
            {
                RhinoApp.WriteLine("No LamaFilePath connected.");
            }
            RhinoApp.WriteLine("-------------------");
        }

        /// <summary>
        /// False when the file cannot be loaded or the key does not pass; like the report, it may
        /// activate the key.
        /// </summary>
        internal static bool CheckLamaLicense()
        {
            LamaMainParser lamaMainParser = new LamaMainParser();
            LamaLicense lmLicense = LicenseMainParser.ReadLamaLicense(lamaMainParser);

            return (lmLicense != null && lmLicense.CheckLicenseKey());
        }

        /// <summary>
        /// Names of the Rhino element tables, in the order RhinoElementTables returns them.
        /// </summary>
        internal static List<string> GetElementNames(this LamaTableList lamaTables)
            => lamaTables.RhinoElementTables().Select(t => t.Name).ToList();


        /// <summary>
        /// Only acts when some table refers to rhTable's id. It then clears, for every object the
        /// table holds, the relation value keyed by table id and object id.
        /// </summary>
        internal static void RemoveRelations(LamaData lmData, RhinoTable rhTable)
        {
            var tables = lmData.LamaTables.GetTablesWithRelatedID(rhTable.Id);
            if (tables != null && tables.Count > 0)
            {
                var objects = rhTable.GetRhinoObjects();
                if (objects != null)
                {
                    foreach (var rhObj in objects)
                        lmData.LamaTables.RemoveRelationValue(rhTable.Id, rhObj.Id);
                }
            }
        }

        /// <summary>
        /// Single-object form: the same guard on classTableId, then one relation value is cleared.
        /// </summary>
        internal static void RemoveRelations(LamaData lmData, Guid classTableId, Guid objId)
        {
            var tables = lmData.LamaTables.GetTablesWithRelatedID(classTableId);
            if (tables != null && tables.Count > 0)
            {
                lmData.LamaTables.RemoveRelationValue(classTableId, objId);
            }
        }
    }
}
