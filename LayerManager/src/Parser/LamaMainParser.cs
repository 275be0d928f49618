/*
 * Public entry point that reads and writes a Lama file at the path from its LamaDocSettings. Each
 * call loads the XML document once. BaseXmlParser handles the base, model and project structure,
 * while ModelDataXmlParser and ProjectDataXmlParser handle the data per model and project. Writes
 * save the same document back to that path. Each write first checks the path's extension and that
 * the existing file loads, returning false otherwise.
 */
using System;
using System.IO.Compression;
using System.Xml;
using LayerManager.Base;
using LayerManager.Data;
using LayerManager.Doc;
using LayerManager.Helpers;

namespace LayerManager.Parser
{
    public class LamaMainParser
    {
        #region Fields
        /// <summary>
        /// A fresh Guid per parser instance.
        /// </summary>
        public readonly Guid Id;
        private readonly LamaDocSettings lmDocSettings;
        private readonly BaseXmlParser baseXmlParser = new BaseXmlParser();
        private readonly ModelDataXmlParser modelDataParser = new ModelDataXmlParser();
        private readonly ProjectDataXmlParser projectDataParser = new ProjectDataXmlParser();
        #endregion Fields


        #region Constructors
        public LamaMainParser()
        {
            Id = Guid.NewGuid();
            // Settings come from LamaDoc.Instance; the internal constructor lets a caller supply
            // other settings instead.
            lmDocSettings = LamaDoc.Instance.Settings;
        }
        internal LamaMainParser(LamaDocSettings lmDocSettings)
        {
            Id = Guid.NewGuid();
            this.lmDocSettings = lmDocSettings;
        }
        #endregion Constructors


        #region PublicMethode
        /// <summary>
        /// Returns null when the file does not load; a loaded file without LamaBase still returns
        /// the new, unfilled LamaBase, since ReadLamaBase's false result is not checked.
        /// </summary>
        public LamaBase ReadLama()
        {
            if (XmlHelpers.TryLoadXmlDoc(lmDocSettings.LamaFilePath, out XmlDocument doc))
            {
                var lamaBase = new LamaBase();
                baseXmlParser.ReadLamaBase(lamaBase, doc);

                foreach (var model in lamaBase.Models)
                {
                    #region modelData
                    LamaData modelData = new LamaData(model.Id);

                    modelDataParser.ReadModel(modelData, doc);

                    model.ModelData = modelData;
                    #endregion modelData

                    foreach (var project in model.Projects)
                    {
                        // Project data is keyed by both model and project Id and gets the
                        // model-level read plus the tables, while the model's own data gets no
                        // table read.
                        LamaData projectData = new LamaData(model.Id, project.Id);

                        modelDataParser.ReadModel(projectData, doc);
                        projectDataParser.ReadTables(projectData, doc);

                        project.ProjectData = projectData;
                    }
                }

                return lamaBase;
            }
            else { return null; }
        }
        /// <summary>
        /// Returns false for a null base, a path failing the .lama check or a file that does not
        /// load; otherwise writes the base section, then model data and project data, and saves
        /// over the same path.
        /// </summary>
        public bool WriteLama(LamaBase lmBase)
        {
            if (lmBase == null)
                return false;

            if (!lmDocSettings.LamaFilePath.IsValidLamaFilePath(MiscHelpers.LamaFileExtension.lama))
                return false;

            if (!XmlHelpers.TryLoadXmlDoc(lmDocSettings.LamaFilePath, out XmlDocument doc))
                return false;
            baseXmlParser.WriteLamaBase(lmBase, doc);

            foreach (var model in lmBase.Models)
            {
                // Projects are visited only inside models that have ModelData, so ProjectData
                // under a model whose ModelData is null is not written.
                if (model.ModelData != null)
                {
                    #region modelData
                    modelDataParser.WriteModelData(model.ModelData, doc);

                    foreach (var project in model.Projects)
                    {
                        if (project.ProjectData != null)
                        {
                            projectDataParser.WriteProjectData(project.ProjectData, doc);
                        }
                    }
                    #endregion modelData
                }
            }

            #region save doc
            doc.Save(lmDocSettings.LamaFilePath);
            return true;
            #endregion save doc
        }
        /// <summary>
        /// Writes only the base section, with the same checks and save as WriteLama.
        /// </summary>
        public bool WriteLamaBase(LamaBase lmBase)
        {
            if (lmBase == null)
                return false;

            if (!lmDocSettings.LamaFilePath.IsValidLamaFilePath(MiscHelpers.LamaFileExtension.lama))
                return false;

            if (!XmlHelpers.TryLoadXmlDoc(lmDocSettings.LamaFilePath, out XmlDocument doc))
                return false;

            baseXmlParser.WriteLamaBase(lmBase, doc);

            doc.Save(lmDocSettings.LamaFilePath);
            return true;
        }
        /// <summary>
        /// Same load as ReadLama, without reading any model or project data.
        /// </summary>
        internal LamaBase ReadLamaBase()
        {
            if (XmlHelpers.TryLoadXmlDoc(lmDocSettings.LamaFilePath, out XmlDocument doc))
            {
                var lamaBase = new LamaBase();
                baseXmlParser.ReadLamaBase(lamaBase, doc);
                return lamaBase;
            }
            else { return null; }
        }
        /// <summary>
        /// Uses the model and project currently marked active in the settings.
        /// </summary>
        public LamaData ReadLamaData()
        {
            return ReadLamaData(lmDocSettings.ActiveModelId, lmDocSettings.ActiveProjectId);
        }
        /// <summary>
        /// Builds model-only LamaData, which is still passed to ReadTables as well.
        /// </summary>
        public LamaData ReadLamaData(Guid modelId)
        {
            if (XmlHelpers.TryLoadXmlDoc(lmDocSettings.LamaFilePath, out XmlDocument doc))
            {
                var lmData = new LamaData(modelId);
                modelDataParser.ReadModel(lmData, doc);
                projectDataParser.ReadTables(lmData, doc);
                return lmData;
            }
            else { return null; }
        }
        public LamaData ReadLamaData(Guid modelId, Guid projectId)
        {
            if (XmlHelpers.TryLoadXmlDoc(lmDocSettings.LamaFilePath, out XmlDocument doc))
            {
                var lmData = new LamaData(modelId, projectId);
                modelDataParser.ReadModel(lmData, doc);
                projectDataParser.ReadTables(lmData, doc);
                return lmData;
            }
            else { return null; }
        }
        /// <summary>
        /// Writes the model part and then the project part of one LamaData, then saves.
        /// </summary>
        public bool WriteLamaData(LamaData lmData)
        {
            if (lmData == null)
                return false;

            if (!lmDocSettings.LamaFilePath.IsValidLamaFilePath(MiscHelpers.LamaFileExtension.lama))
                return false;

            if (!XmlHelpers.TryLoadXmlDoc(lmDocSettings.LamaFilePath, out XmlDocument doc))
                return false;

            modelDataParser.WriteModelData(lmData, doc);
            projectDataParser.WriteProjectData(lmData, doc);

            doc.Save(lmDocSettings.LamaFilePath);
            return true;
        }
        #endregion PublicMethode
    }
}
