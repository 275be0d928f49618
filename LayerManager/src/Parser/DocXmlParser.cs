/*
 * Writes and reads the document settings block of a Lama XML file, which holds the parser, model
 * and project Ids as Guid text. WriteLamaDoc rebuilds the whole file. Each Read method looks up
 * one child of LamaDocSettings and reports through its bool result whether it was found.
 */
using System;
using System.Xml;
using LayerManager.Helpers;

namespace LayerManager.Parser
{
    internal class DocXmlParser
    {
        internal bool WriteLamaDoc(XmlDocument xmlDoc, Guid modelId, Guid projectId, Guid parserId)
        {
            // Deleting /Lama removes everything under the root, so any LamaBase or data section
            // written earlier is gone after this call.
            xmlDoc.DeleteSingleNode("/Lama");

            #region Lama Knoten - Hauptknoten
            XmlNode xmlNodeLama = xmlDoc.GetOrCreateNode("Lama");
            xmlDoc.SetLamaFileVersion("1.0");
            #endregion Lama Knoten


            #region DocSettings Knoten
            XmlNode xmlNodeDocSettings = xmlDoc.GetOrCreateNode("LamaDocSettings", xmlNodeLama);

            XmlNode xmlNodeParserId = xmlDoc.CreateElement("ParserId");
            xmlNodeParserId.InnerText = parserId.ToString();
            xmlNodeDocSettings.AppendChild(xmlNodeParserId);

            XmlNode xmlNodeModelId = xmlDoc.CreateElement("ModelId");
            xmlNodeModelId.InnerText = modelId.ToString();
            xmlNodeDocSettings.AppendChild(xmlNodeModelId);

            XmlNode xmlNodeProjectId = xmlDoc.CreateElement("ProjectId");
            xmlNodeProjectId.InnerText = projectId.ToString();
            xmlNodeDocSettings.AppendChild(xmlNodeProjectId);
            #endregion DocSettings Knoten

            return true;
        }

        /// <summary>
        /// Sets parserId to Guid.Empty first so the out value is defined on each false return;
        /// returns false for a document without root element or without LamaDocSettings/ParserId.
        /// </summary>
        internal bool ReadParserId(out Guid parserId, XmlDocument xmlDoc)
        {
            parserId = Guid.Empty;

            //paramtest
            if (xmlDoc.DocumentElement == null) { return false; }

            #region DocSettings Knoten
            // "//" finds LamaDocSettings anywhere; with several, the first in document order wins.
            XmlNode xmlNodeParserId = xmlDoc.SelectSingleNode("//LamaDocSettings/ParserId");
            if (xmlNodeParserId == null)
            { return false; }

            parserId = (Guid)(xmlNodeParserId.InnerText).ConvertTo(typeof(Guid), false);
            return true;
            #endregion
        }
        /// <summary>
        /// Same pattern as ReadParserId, for the ProjectId element.
        /// </summary>
        internal bool ReadProjectId(out Guid projectId, XmlDocument xmlDoc)
        {
            projectId = Guid.Empty;

            //paramtest
            if (xmlDoc.DocumentElement == null) { return false; }

            #region DocSettings Knoten
            XmlNode xmlNodeProjectId = xmlDoc.SelectSingleNode("//LamaDocSettings/ProjectId");
            if (xmlNodeProjectId == null)
            { return false; }

            projectId = (Guid)(xmlNodeProjectId.InnerText).ConvertTo(typeof(Guid), false);
            return true;
            #endregion
        }
        /// <summary>
        /// Same pattern as ReadParserId, for the ModelId element.
        /// </summary>
        internal bool ReadModelId(out Guid modelId, XmlDocument xmlDoc)
        {
            modelId = Guid.Empty;

            //paramtest
            if (xmlDoc.DocumentElement == null) { return false; }

            #region DocSettings Knoten
            XmlNode xmlNodeModelId = xmlDoc.SelectSingleNode("//LamaDocSettings/ModelId");
            if (xmlNodeModelId == null)
            { return false; }

            modelId = (Guid)(xmlNodeModelId.InnerText).ConvertTo(typeof(Guid), false);
            return true;
            #endregion
        }
    }
}
