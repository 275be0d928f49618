/*
 * Serialises a LamaBase tree into the Lama XML document and rebuilds one from it. Writing goes
 * down from WriteLamaBase through models to projects. At each level a keys block lists the
 * MetaDataKey definitions (Id and Name) once, and each entity stores its MetaDataValue entries by
 * key Id. Reading mirrors this but finds every child block with document-wide XPath queries built
 * from the parent's Id, so the Id text written here must equal Guid.ToString() of the parsed
 * value. CSV and Excel settings are stored per model, one child element per property.
 */
using System;
using System.Linq;
using System.Xml;
using LayerManager.Base;
using LayerManager.Helpers;

namespace LayerManager.Parser
{
    internal class BaseXmlParser
    {
        internal bool WriteLamaBase(LamaBase lamaBase, XmlDocument xmlDoc)
        {
            #region Paramtests
            if (lamaBase == null)
            { return false; }
            #endregion Paramtests

            // The old section is removed before rebuilding, so nothing from an earlier write
            // survives under LamaBase.
            xmlDoc.DeleteSingleNode("/Lama/LamaBase");

            #region Lama Knoten - Hauptknoten
            XmlNode xmlNodeLama = xmlDoc.GetOrCreateNode("Lama");
            xmlDoc.SetLamaFileVersion("1.0");
            #endregion Lama Knoten

            #region LamaBase Knoten
            XmlNode xmlNodeLamaBase = xmlDoc.GetOrCreateNode("LamaBase", xmlNodeLama);

            XmlAttribute xmlNodeAttribute;

            #region LamaBase - Id
            xmlNodeAttribute = xmlDoc.CreateAttribute("Id");
            // The Guid is written in its default hyphenated form; ReadLamaBase reparses it and
            // rebuilds the same text inside its XPath predicates, so BaseKeys, BaseValues and
            // LamaModels are only found if both forms agree.
            xmlNodeAttribute.Value = lamaBase.Id.ToString();
            xmlNodeLamaBase.Attributes.Append(xmlNodeAttribute);
            #endregion LamaBase - Id

            #region BaseKeys Knoten
            XmlNode xmlNodeKeys = xmlDoc.CreateElement("BaseKeys");
            xmlNodeLamaBase.AppendChild(xmlNodeKeys);

            #region BaseKey - Einträge
            // Key definitions carry only Id and Name; other MetaDataItem properties are not stored
            // and come back as fixed values in ReadMetaDataKeysNode.
            foreach (MetaDataItem item in lamaBase.MetaDataItems)
            { WriteMetaDataKeyNode(xmlDoc, xmlNodeKeys, item); }
            #endregion BaseKey - Einträge
            #endregion BaseKeys Knoten

            #region BaseValues Knoten
            XmlNode xmlNodeBaseValues = xmlDoc.CreateElement("BaseValues");
            xmlNodeLamaBase.AppendChild(xmlNodeBaseValues);

            #region BaseValues - Einträge
            // Each value is written with its key's Id, e.g. key g with value "abc" becomes a
            // MetaDataValue with Id g and text "abc"; no check is made that g appears in BaseKeys.
            foreach (var id in lamaBase.MetaDataValues.Keys)
            { WriteMetaDataValueNode(xmlDoc, xmlNodeBaseValues, id, lamaBase.MetaDataValues[id]); }
            #endregion BaseValues - Einträge
            #endregion BaseValues Knoten            

            #region Models
            XmlNode xmlNodeLamaModels = xmlDoc.CreateElement("LamaModels");
            xmlNodeLamaBase.AppendChild(xmlNodeLamaModels);

            #region Model Keys            
            // ModelKeys is appended before any LamaModel element; the reader selects it by path,
            // so this order does not affect reading.
            XmlNode xmlNodeModelKeys = xmlDoc.CreateElement("ModelKeys");
            xmlNodeLamaModels.AppendChild(xmlNodeModelKeys);

            foreach (var k in lamaBase.Models.MetaDataItems)
            { WriteMetaDataKeyNode(xmlDoc, xmlNodeModelKeys, k); }
            #endregion

            #region Model
            foreach (var model in lamaBase.Models)
            { WriteModelNode(xmlDoc, xmlNodeLamaModels, model); }
            #endregion Model
            #endregion Models

            return true;
            #endregion LamaBase Knoten
        }

        /// <summary>
        /// Written under the element name CsvSettings, where ReadModelNode looks for them.
        /// </summary>
        private void WriteCsvSettings(LamaModel lamaModel, XmlDocument xmlDoc, XmlNode settingsNode)
        {
            XmlNode xmlNodeExportSettings = xmlDoc.CreateElement("CsvSettings");
            settingsNode.AppendChild(xmlNodeExportSettings);

            XmlNode xmlNodeHeader = xmlDoc.CreateElement("Header");
            // Header is stored as bool.ToString(), "True" or "False".
            xmlNodeHeader.InnerText = lamaModel.Settings.CsvSettings.Header.ToString();
            xmlNodeExportSettings.AppendChild(xmlNodeHeader);

            XmlNode xmlNodeSeperator = xmlDoc.CreateElement("CsvSeperator");
            // Each separator char becomes a one-character string; the reader keeps only the first
            // character of the element text.
            xmlNodeSeperator.InnerText = lamaModel.Settings.CsvSettings.CsvSeperator.ToString();
            xmlNodeExportSettings.AppendChild(xmlNodeSeperator);

            XmlNode xmlNodeDecimalSeperator = xmlDoc.CreateElement("DecimalSeperator");
            xmlNodeDecimalSeperator.InnerText = lamaModel.Settings.CsvSettings.DecimalSeperator.ToString();
            xmlNodeExportSettings.AppendChild(xmlNodeDecimalSeperator);

            XmlNode xmlNodeMultipleSeperator = xmlDoc.CreateElement("MultipleSeperator");
            xmlNodeMultipleSeperator.InnerText = lamaModel.Settings.CsvSettings.MultipleSeperator.ToString();
            xmlNodeExportSettings.AppendChild(xmlNodeMultipleSeperator);

            XmlNode xmlNodeDecimalPlaces = xmlDoc.CreateElement("DecimalPlaces");
            // DecimalPlaces is stored as int text, e.g. 2 becomes "2", and is read back through
            // ConvertTo to int.
            xmlNodeDecimalPlaces.InnerText = lamaModel.Settings.CsvSettings.DecimalPlaces.ToString();
            xmlNodeExportSettings.AppendChild(xmlNodeDecimalPlaces);
        }

        /// <summary>
        /// Same as WriteCsvSettings but without a CsvSeperator element, matching
        /// ReadExcelSettingsNode, which has no case for one.
        /// </summary>
        private void WriteExcelSettings(LamaModel lamaModel, XmlDocument xmlDoc, XmlNode settingsNode)
        {
            // Written under ExcelSettings, apart from the CSV block, where ReadModelNode looks.
            XmlNode xmlNodeExportSettings = xmlDoc.CreateElement("ExcelSettings");
            settingsNode.AppendChild(xmlNodeExportSettings);

            XmlNode xmlNodeHeader = xmlDoc.CreateElement("Header");
            xmlNodeHeader.InnerText = lamaModel.Settings.ExcelSettings.Header.ToString();
            xmlNodeExportSettings.AppendChild(xmlNodeHeader);

            XmlNode xmlNodeDecimalSeperator = xmlDoc.CreateElement("DecimalSeperator");
            xmlNodeDecimalSeperator.InnerText = lamaModel.Settings.ExcelSettings.DecimalSeperator.ToString();
            xmlNodeExportSettings.AppendChild(xmlNodeDecimalSeperator);

            XmlNode xmlNodeMultipleSeperator = xmlDoc.CreateElement("MultipleSeperator");
            xmlNodeMultipleSeperator.InnerText = lamaModel.Settings.ExcelSettings.MultipleSeperator.ToString();
            xmlNodeExportSettings.AppendChild(xmlNodeMultipleSeperator);

            XmlNode xmlNodeDecimalPlaces = xmlDoc.CreateElement("DecimalPlaces");
            xmlNodeDecimalPlaces.InnerText = lamaModel.Settings.ExcelSettings.DecimalPlaces.ToString();
            xmlNodeExportSettings.AppendChild(xmlNodeDecimalPlaces);
        }

        /// <summary>
        /// Appends one LamaModel under modelsNode with Id and Name attributes, then ModelValues,
        /// ModelSettings (CSV block before Excel block) and LamaProjects, which holds ProjectKeys
        /// followed by one LamaProject per project.
        /// </summary>
        private void WriteModelNode(XmlDocument xmlDoc, XmlNode modelsNode, LamaModel model)
        {
            XmlNode xmlNodeModel = xmlDoc.CreateElement("LamaModel");
            modelsNode.AppendChild(xmlNodeModel);

            #region Model - Id
            XmlAttribute xmlNodeModelAttribute = xmlDoc.CreateAttribute("Id");
            xmlNodeModelAttribute.Value = model.Id.ToString();
            xmlNodeModel.Attributes.Append(xmlNodeModelAttribute);
            #endregion Model - Id

            #region Model -Name
            xmlNodeModelAttribute = xmlDoc.CreateAttribute("Name");
            // Name.ToString() on a null name throws NullReferenceException, so every model written
            // needs a name.
            xmlNodeModelAttribute.Value = model.Name.ToString();
            xmlNodeModel.Attributes.Append(xmlNodeModelAttribute);
            #endregion Model - Name

            #region ModelValue Knoten
            XmlNode xmlNodeModelValues = xmlDoc.CreateElement("ModelValues");
            xmlNodeModel.AppendChild(xmlNodeModelValues);

            #region ModelValue - Einträge
            foreach (var id in model.MetaDataValues.Keys)
            {
                WriteMetaDataValueNode(xmlDoc, xmlNodeModelValues, id, model.MetaDataValues[id]);
            }
            #endregion ModelValue - Einträge
            #endregion ModelValue Knoten
            #region ModelSettings Knoten
            XmlNode xmlNodeModelSettings = xmlDoc.CreateElement("ModelSettings");
            xmlNodeModel.AppendChild(xmlNodeModelSettings);

            WriteCsvSettings(model, xmlDoc, xmlNodeModelSettings);
            WriteExcelSettings(model, xmlDoc, xmlNodeModelSettings);
            #endregion

            #region Projects
            XmlNode xmlNodeLamaProjects = xmlDoc.CreateElement("LamaProjects");
            xmlNodeModel.AppendChild(xmlNodeLamaProjects);

            XmlNode xmlNodeProjectKeys = xmlDoc.CreateElement("ProjectKeys");
            xmlNodeLamaProjects.AppendChild(xmlNodeProjectKeys);

            // Project keys belong to the model, so each model carries its own list of project key
            // definitions.
            foreach (MetaDataItem item in model.Projects.MetaDataItems)
            { WriteMetaDataKeyNode(xmlDoc, xmlNodeProjectKeys, item); }

            foreach (var project in model.Projects)
                WriteProjectNode(xmlDoc, xmlNodeLamaProjects, project);
            #endregion Projects
        }

        /// <summary>
        /// Writes one MetaDataKey element with Id and Name attributes; the base, model and project
        /// key blocks all use it.
        /// </summary>
        private void WriteMetaDataKeyNode(XmlDocument xmlDoc, XmlNode metaKeysNode, MetaDataItem item)
        {
            #region Key
            XmlNode xmlNodeKey = xmlDoc.CreateElement("MetaDataKey");
            metaKeysNode.AppendChild(xmlNodeKey);

            #region Key - Id
            XmlAttribute xmlNodeKeyAttribute = xmlDoc.CreateAttribute("Id");
            xmlNodeKeyAttribute.Value = item.Id.ToString();
            xmlNodeKey.Attributes.Append(xmlNodeKeyAttribute);
            #endregion Key - Id

            #region Key - Name
            xmlNodeKeyAttribute = xmlDoc.CreateAttribute("Name");
            xmlNodeKeyAttribute.Value = item.Name.ToString();
            xmlNodeKey.Attributes.Append(xmlNodeKeyAttribute);
            #endregion Key - Name
            #endregion Key
        }

        /// <summary>
        /// Writes one MetaDataValue whose Id attribute names the key and whose text is the value;
        /// setting InnerText escapes characters such as &lt; and &amp;, and reading InnerText
        /// returns them unchanged.
        /// </summary>
        private void WriteMetaDataValueNode(XmlDocument xmlDoc, XmlNode metaDataNode, Guid key, string value)
        {
            #region Value
            XmlNode xmlNodeMetaDataValue = xmlDoc.CreateElement("MetaDataValue");
            metaDataNode.AppendChild(xmlNodeMetaDataValue);

            #region Value - Id
            XmlAttribute xmlNodeValueAttribute = xmlDoc.CreateAttribute("Id");
            xmlNodeValueAttribute.Value = key.ToString();
            xmlNodeMetaDataValue.Attributes.Append(xmlNodeValueAttribute);
            #endregion Value - Id

            // A null value throws NullReferenceException here, after the empty element was already
            // appended, so a failing call leaves a partial node in the document.
            xmlNodeMetaDataValue.InnerText = value.ToString();

            #endregion Value
        }

        /// <summary>
        /// Writes one LamaProject with Id, Name and TrainingIsActive attributes and a ProjectValues
        /// block; projects have no settings block.
        /// </summary>
        private void WriteProjectNode(XmlDocument xmlDoc, XmlNode projectsNode, LamaProject project)
        {
            XmlNode xmlNodeLamaProject = xmlDoc.CreateElement("LamaProject");
            projectsNode.AppendChild(xmlNodeLamaProject);

            #region Project Id
            XmlAttribute xmlNodeProjectAttribute = xmlDoc.CreateAttribute("Id");
            xmlNodeProjectAttribute.Value = project.Id.ToString();
            xmlNodeLamaProject.Attributes.Append(xmlNodeProjectAttribute);
            #endregion Project Id

            #region Project Description
            xmlNodeProjectAttribute = xmlDoc.CreateAttribute("Name");
            xmlNodeProjectAttribute.Value = project.Name.ToString();
            xmlNodeLamaProject.Attributes.Append(xmlNodeProjectAttribute);
            #endregion Project Description
            #region Project Analysis
            // Stored as a bool string such as "True", which ReadProjectNode reads back.
            xmlNodeProjectAttribute = xmlDoc.CreateAttribute("TrainingIsActive");
            xmlNodeProjectAttribute.Value = project.TrainingIsActive.ToString();
            xmlNodeLamaProject.Attributes.Append(xmlNodeProjectAttribute);
            #endregion Project Analysis

            #region ProjectValue Knoten
            XmlNode xmlNodeProjectValues = xmlDoc.CreateElement("ProjectValues");
            xmlNodeLamaProject.AppendChild(xmlNodeProjectValues);

            #region ProjectValue - Einträge
            foreach (var id in project.MetaDataValues.Keys)
                WriteMetaDataValueNode(xmlDoc, xmlNodeProjectValues, id, project.MetaDataValues[id]);
            #endregion ProjectValue - Einträge
            #endregion ProjectValue Knoten
        }

        /// <summary>
        /// Fills the caller's lamaBase in place and returns true, or returns false when the
        /// document has no root or no LamaBase element; on false lamaBase is left untouched.
        /// </summary>
        internal bool ReadLamaBase(LamaBase lamaBase, XmlDocument xmlDoc)
        {
            //paramtest
            if (xmlDoc.DocumentElement == null) { return false; }

            #region LamaBase Knoten
            // "//" matches a LamaBase anywhere, and SelectSingleNode takes the first in document
            // order, so one LamaBase per document is read.
            XmlNode xmlNodeLamaBase = xmlDoc.SelectSingleNode("//LamaBase");
            if (xmlNodeLamaBase == null)
            { return false; }

            // For a LamaBase without an Id attribute the indexer returns null and reading Value
            // throws NullReferenceException instead of returning false.
            lamaBase.Id = (Guid)(xmlNodeLamaBase.Attributes["Id"].Value).ConvertTo(typeof(Guid), false);

            #region BaseKeys
            // A query starting with "//" searches the whole document, not just below
            // xmlNodeLamaBase; the Id predicate is what ties the result to this LamaBase.
            var xmlSelectedNodes = xmlNodeLamaBase.SelectNodes(
                "//LamaBase[@Id='" + lamaBase.Id.ToString() + "']/BaseKeys/MetaDataKey");

            foreach (XmlNode node in xmlSelectedNodes)
            { ReadMetaDataKeysNode(lamaBase.MetaDataItems, node); }
            #endregion

            #region BaseValues
            xmlSelectedNodes = xmlNodeLamaBase.SelectNodes(
                "//LamaBase[@Id='" + lamaBase.Id.ToString() + "']/BaseValues/MetaDataValue");

            foreach (XmlNode node in xmlSelectedNodes)
            { this.ReadMetaDataValueNode(lamaBase.MetaDataValues, node); }
            #endregion
            #region Models
            #region Model Keys
            xmlSelectedNodes = xmlNodeLamaBase.SelectNodes(
                "//LamaBase[@Id='" + lamaBase.Id.ToString() + "']/LamaModels/ModelKeys/MetaDataKey");

            foreach (XmlNode node in xmlSelectedNodes)
            { ReadMetaDataKeysNode(lamaBase.Models.MetaDataItems, node); }
            #endregion

            #region Model
            // Queried from the document instead of the base node; because of the "//" prefix both
            // give the same nodes.
            xmlSelectedNodes = xmlDoc.SelectNodes(
                "//LamaBase[@Id='" + lamaBase.Id.ToString() + "']/LamaModels/LamaModel");

            if (xmlSelectedNodes != null && xmlSelectedNodes.Count > 0)
            {
                foreach (XmlNode node in xmlSelectedNodes)
                { this.ReadModelNode(lamaBase.Models, node); }
            }
            #endregion
            #endregion
            return true;
            #endregion
        }

        /// <summary>
        /// Builds a LamaModel from the element's Id and Name, fills values, project keys, CSV and
        /// Excel settings and projects, and adds it to lamaModels only at the end, so the list
        /// never holds a half-read model.
        /// </summary>
        private void ReadModelNode(LamaModelList lamaModels, XmlNode modelNode)
        {
            string strId = modelNode.Attributes["Id"].Value;
            string name = modelNode.Attributes["Name"].Value;
            Guid modelId = (Guid)strId.ConvertTo(typeof(Guid), false);

            LamaModel lamaModel = new LamaModel(name, modelId);


            // These queries are document-wide and keyed on the model Id, so model Ids must be
            // unique in the document for each model to receive only its own values, keys and
            // projects.
            var xmlSelectedNodes = modelNode.SelectNodes(
                "//LamaModel[@Id='" + lamaModel.Id.ToString() + "']/ModelValues/MetaDataValue");

            foreach (XmlNode node in xmlSelectedNodes)
            { this.ReadMetaDataValueNode(lamaModel.MetaDataValues, node); }

            #region Project Keys
            xmlSelectedNodes = modelNode.SelectNodes(
                "//LamaModel[@Id='" + lamaModel.Id.ToString() + "']/LamaProjects/ProjectKeys/MetaDataKey");

            foreach (XmlNode node in xmlSelectedNodes)
            { ReadMetaDataKeysNode(lamaModel.Projects.MetaDataItems, node); }
            #endregion Project Keys
            #region ModelSettings

            XmlNode xmlNodeSettings = modelNode.SelectSingleNode(
                "//LamaModel[@Id='" + lamaModel.Id.ToString() + "']/ModelSettings/CsvSettings");

            // A model without a CsvSettings block keeps the CSV settings it got from the LamaModel
            // constructor; the same holds for ExcelSettings below.
            if (xmlNodeSettings != null)
            {
                // ChildNodes includes every child, also whitespace or comment nodes when present;
                // ReadCsvSettingsNode ignores names it does not know.
                foreach (XmlNode node in xmlNodeSettings.ChildNodes)
                { ReadCsvSettingsNode(lamaModel, node); }
            }

            xmlNodeSettings = modelNode.SelectSingleNode(
                "//LamaModel[@Id='" + lamaModel.Id.ToString() + "']/ModelSettings/ExcelSettings");

            if (xmlNodeSettings != null)
            {
                foreach (XmlNode node in xmlNodeSettings.ChildNodes)
                { ReadExcelSettingsNode(lamaModel, node); }
            }
            #endregion

            #region Project
            xmlSelectedNodes = modelNode.SelectNodes(
                "//LamaModel[@Id='" + lamaModel.Id.ToString() + "']/LamaProjects/LamaProject");

            if (xmlSelectedNodes != null && xmlSelectedNodes.Count > 0)
            {
                foreach (XmlNode node in xmlSelectedNodes)
                { ReadProjectNode(lamaModel, node); }
            }
            #endregion Project
            lamaModels.Add(lamaModel);
        }

        /// <summary>
        /// Sets at most one CSV property from one settings child, chosen by element name; e.g. a
        /// CsvSeperator element with text ";" sets CsvSeperator to ';'. Unknown names change
        /// nothing.
        /// </summary>
        private static void ReadCsvSettingsNode(LamaModel lamaModel, XmlNode csvSettingsNode)
        {
            if (csvSettingsNode.Name == "Header")
                lamaModel.Settings.CsvSettings.Header = (bool)csvSettingsNode.InnerText.ConvertTo(typeof(bool));
            // First() keeps only the first character and throws InvalidOperationException when the
            // element text is empty.
            if (csvSettingsNode.Name == "CsvSeperator")
                lamaModel.Settings.CsvSettings.CsvSeperator = csvSettingsNode.InnerText.First();
            if (csvSettingsNode.Name == "DecimalSeperator")
                lamaModel.Settings.CsvSettings.DecimalSeperator = csvSettingsNode.InnerText.First();
            if (csvSettingsNode.Name == "MultipleSeperator")
                lamaModel.Settings.CsvSettings.MultipleSeperator = csvSettingsNode.InnerText.First();
            if (csvSettingsNode.Name == "DecimalPlaces")
                lamaModel.Settings.CsvSettings.DecimalPlaces = (int)csvSettingsNode.InnerText.ConvertTo(typeof(int));
        }

        /// <summary>
        /// Excel counterpart of ReadCsvSettingsNode; a CsvSeperator element passed here changes
        /// nothing.
        /// </summary>
        private static void ReadExcelSettingsNode(LamaModel lamaModel, XmlNode excelSettingsNode)
        {
            if (excelSettingsNode.Name == "Header")
                lamaModel.Settings.ExcelSettings.Header = (bool)excelSettingsNode.InnerText.ConvertTo(typeof(bool));
            if (excelSettingsNode.Name == "DecimalSeperator")
                lamaModel.Settings.ExcelSettings.DecimalSeperator = excelSettingsNode.InnerText.First();
            if (excelSettingsNode.Name == "MultipleSeperator")
                lamaModel.Settings.ExcelSettings.MultipleSeperator = excelSettingsNode.InnerText.First();
            if (excelSettingsNode.Name == "DecimalPlaces")
                lamaModel.Settings.ExcelSettings.DecimalPlaces = (int)excelSettingsNode.InnerText.ConvertTo(typeof(int));
        }

        /// <summary>
        /// Builds a LamaProject from Id, Name and TrainingIsActive, reads its values and adds it to
        /// the model's project list last.
        /// </summary>
        private void ReadProjectNode(LamaModel lamaModel, XmlNode projectNode)
        {
            string strId = projectNode.Attributes["Id"].Value;
            string name = projectNode.Attributes["Name"].Value;
            Guid projectId = (Guid)strId.ConvertTo(typeof(Guid), false);

            // A missing TrainingIsActive reads as false.
            bool trainingIsActive = (bool)(projectNode.Attributes["TrainingIsActive"]?.Value).ConvertTo(typeof(bool));
            LamaProject lamaProject = new LamaProject(name, projectId, trainingIsActive);

            // Document-wide and keyed on the project Id, so values under any LamaProject with this
            // Id are read, not only those below projectNode.
            var xmlSelectedNodes = projectNode.SelectNodes(
                "//LamaProject[@Id='" + lamaProject.Id.ToString() + "']/ProjectValues/MetaDataValue");

            foreach (XmlNode node in xmlSelectedNodes)
            { this.ReadMetaDataValueNode(lamaProject.MetaDataValues, node); }

            lamaModel.Projects.Add(lamaProject);
        }

        /// <summary>
        /// Every key read back becomes a SingleLine item with an empty string as its third
        /// constructor argument, since the file stores only Id and Name.
        /// </summary>
        private void ReadMetaDataKeysNode(MetaDataItemList metaDataItems, XmlNode metaDataKeyNode)
        {
            string id = metaDataKeyNode.Attributes["Id"].Value;
            string name = metaDataKeyNode.Attributes["Name"].Value;
            Guid itemId = (Guid)id.ConvertTo(typeof(Guid), false);

            MetaDataItem item = new MetaDataItem(itemId, name, string.Empty, MetaDataTypeEnum.SingleLine);

            metaDataItems.Add(item);
        }

        /// <summary>
        /// Stores the element text under the parsed key Id; an empty element gives "".
        /// </summary>
        private void ReadMetaDataValueNode(System.Collections.Generic.Dictionary<Guid, string> metaDataValues, XmlNode metaDataValueNode)
        {
            string id = metaDataValueNode.Attributes["Id"].Value;
            string value = metaDataValueNode.InnerText;
            Guid keyId = (Guid)id.ConvertTo(typeof(Guid), false);

            // Assigning through the indexer means a repeated Id overwrites, e.g. entries "a" then
            // "b" for the same key leave "b".
            metaDataValues[keyId] = value;
        }
    }
}
