/*
 * Saves the project part of a LamaData and reads it back: the layer colours of Rhino element
 * tables and the row data of the tables. These go into a ProjectData node under the LamaProject
 * element whose Id matches the project. Each table's rows are stored as repeated elements named
 * after the table, each holding one child per column in column order. Reading creates no tables;
 * it fills tables that data already holds, found by name, so the table definitions must be loaded
 * first.
 */
using LayerManager.Data;
using LayerManager.Helpers;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;

namespace LayerManager.Parser
{
    class ProjectDataXmlParser
    {

        internal ProjectDataXmlParser() { }





        //write







        internal bool WriteProjectData(LamaData lmData, XmlDocument xmlDoc)
        {
            // A null LamaData returns false. Otherwise the old ProjectData is removed before
            // writing, so rows are not appended twice.
            if (lmData == null) return false;

            //remove existing project data if existing
            DeleteProjectData(lmData.ProjectId, xmlDoc);

            //get xmldoment root Lama-Element
            XmlHelpers.GetOrCreateNode(xmlDoc, "Lama");
            
            //set file version
            XmlHelpers.SetLamaFileVersion(xmlDoc, "1.0");
            
            //get Project-Node
            XmlNode projectNode = xmlDoc.SelectSingleNode("//LamaProject[@Id='" + lmData.ProjectId.ToString() + "']");
            // The LamaProject element is looked up here, not created. If it is missing, the method
            // returns false after the old data has already been deleted.
            if (projectNode == null) return false;

            //get or create ProjectData XML-Node
            XmlNode projectDataNode = XmlHelpers.GetOrCreateNode(xmlDoc, "ProjectData", projectNode);
            if (projectDataNode == null) return false;






            //write rhinoelementtable colors
            WriteRhinoTableColors(xmlDoc, projectDataNode, lmData.LamaTables.RhinoElementTables());
            
            
            //write element table data
            WriteTableDataNode(xmlDoc, projectDataNode, lmData.LamaTables.Elementtable);

            
            //write table data
            foreach (var item in lmData.LamaTables)
                WriteTableDataNode(xmlDoc, projectDataNode, item);











            return true;
        }


        /// <summary>
        /// Each colour is stored in an element named after its table, the name encoded as an XML
        /// name.
        /// </summary>
        private void WriteRhinoTableColors(XmlDocument xmlDoc, XmlNode projectDataNode, List<RhinoElementTable> rhinoElementTables)
        {
            if (rhinoElementTables == null) return;

            XmlNode colorsNode = xmlDoc.CreateElement("RhinoElementTableColors");
            projectDataNode.AppendChild(colorsNode);



            foreach (RhinoElementTable rhinoTable in rhinoElementTables)
            {
                // XmlConvert.EncodeLocalName makes the table name a legal element name, for
                // example "Wall Type" becomes "Wall_x0020_Type". ReadRhinoElementColors decodes it
                // with XmlConvert.DecodeName to find the table again.
                XmlNode colorNode = xmlDoc.CreateElement(XmlConvert.EncodeLocalName(rhinoTable.Name));


                colorNode.InnerText = DataHelpers.ConvertToString(rhinoTable.LayerColor);

                colorsNode.AppendChild(colorNode);
            }
        }


        private void WriteTableDataNode(XmlDocument xmlDoc, XmlNode projectDataNode, LamaTable lmTable)
        {
            if (lmTable == null) return;


            foreach (System.Data.DataRow dataRow in lmTable.Rows)
            {
                // One element per row is appended directly under ProjectData, named after the
                // table and carrying the table's Id. All rows of one table therefore share the
                // same element name and Id, and a table without rows writes nothing.
                XmlNode dataRowNode = xmlDoc.CreateElement(XmlConvert.EncodeLocalName(lmTable.Name));

                XmlAttribute idAtt = xmlDoc.CreateAttribute("Id");
                idAtt.Value = lmTable.Id.ToString();
                dataRowNode.Attributes.Append(idAtt);

                projectDataNode.AppendChild(dataRowNode);


                if (lmTable.Columns == null || lmTable.Columns.Count < 1) continue;


                // Cells are written in column order. The reader maps them back by position, not by
                // element name, so the table's column order when reading must match the order in
                // the file.
                foreach (System.Data.DataColumn dataCol in lmTable.Columns)
                {
                    XmlNode cellNode = xmlDoc.CreateElement(XmlConvert.EncodeLocalName(dataCol.ColumnName));

                    cellNode.InnerText = DataHelpers.ConvertToString(dataRow[dataCol]);
                    dataRowNode.AppendChild(cellNode);
                }

            }

        }









        //read









        internal bool ReadTables(LamaData data, XmlDocument xmlDoc)
        {
            return ReadTables(data, xmlDoc, false);
        }
        /// <summary>
        /// Reads colours, the element table and the layer tables in that order, stopping at the
        /// first step that returns false. A missing ProjectData returns false before any table is
        /// touched.
        /// </summary>
        internal bool ReadTables(LamaData data, XmlDocument xmlDoc , bool readRhinoGeoTable)
        {

            // check if xml file may be valid
            XmlNode projectDataNode = xmlDoc.SelectSingleNode("//LamaProject[@Id='" + data.ProjectId.ToString() + "']/ProjectData");
            if (projectDataNode == null) 
                return false;




            // read colors
            if (ReadRhinoElementColors(data, xmlDoc) == false)
                return false;


            // read elementTable
            if (ReadElementTable(data, xmlDoc) == false)
                return false;




            // read other tables
            if (ReadLayerTables(data, xmlDoc) == false)
                return false;

            return true;
        }






        private bool ReadRhinoElementColors(LamaData data, XmlDocument xmlDoc)
        {
            if (xmlDoc.DocumentElement == null) return false;





            XmlNode colorsNode = xmlDoc.SelectSingleNode("//LamaProject[@Id='" + data.ProjectId.ToString() + "']/ProjectData/RhinoElementTableColors");
            // A file without a RhinoElementTableColors element makes the whole ReadTables call
            // return false, so the element and layer tables are then not read.
            if (colorsNode == null) return false;




            var colorNodes = colorsNode.ChildNodes;
            if (colorNodes != null && colorNodes.Count > 0)
            {
                foreach (XmlNode node in colorNodes)
                {
                    // A colour element is skipped when its decoded name matches no table or the
                    // matched table is not a RhinoElementTable.
                    var table = data.LamaTables.GetTable(XmlConvert.DecodeName(node.Name));
                    if (table == null) continue;

                    var rTable = table as RhinoElementTable;

                    if (rTable != null)
                    {
                        rTable.LayerColor = (Color)DataHelpers.ConvertTo(node.InnerText, typeof(Color));
                    }
                }
            }


            return true;
        }




        private bool ReadElementTable(LamaData data, XmlDocument xmlDoc)
        {
            if (xmlDoc.DocumentElement == null) return false;


            // The element table must already be in data; without it reading stops here with false.
            if (data.LamaTables.Elementtable == null) return false;



            var rowNodes = xmlDoc.SelectNodes("//LamaProject[@Id='" + data.ProjectId.ToString() + "']/ProjectData/" + XmlConvert.EncodeLocalName(data.LamaTables.Elementtable.Name));
            if (rowNodes != null && rowNodes.Count > 0)
                ReadLayerManagerTableDataNodes(rowNodes, data.LamaTables.Elementtable);
            return true;
        }




        private bool ReadLayerTables(LamaData data, XmlDocument xmlDoc)
        {
            if (xmlDoc.DocumentElement == null) return false;

            // layer tables only


            foreach (LamaTable table in data.LamaTables)
            {
                // Only tables implementing ILayerTable are filled. Each one's rows are the
                // ProjectData children named by its encoded name.
                if (table as ILayerTable == null) continue;

                var rowNodes = xmlDoc.SelectNodes("//LamaProject[@Id='" + data.ProjectId.ToString() + "']/ProjectData/" + XmlConvert.EncodeLocalName(table.Name));
                if (rowNodes != null && rowNodes.Count > 0) 
                    ReadLayerManagerTableDataNodes(rowNodes, table);
            }

            return true;
        }





        private bool ReadRhinoGeoTable(LamaData data, XmlDocument xmlDoc)
        {
            if (xmlDoc.DocumentElement == null) return false;

            var geometryTable = data.LamaTables.RhinoGeometryTable();
            var rowNodes = xmlDoc.SelectNodes("//LamaProject[@Id='" + data.ProjectId.ToString() + "']/ProjectData/" + geometryTable.Name);
            if (rowNodes != null && rowNodes.Count > 0)
                ReadLayerManagerTableDataNodes(rowNodes, geometryTable);

            return true;
        }


        private void ReadLayerManagerTableDataNodes(XmlNodeList rowNodes, LamaTable lmTable)
        {//Each Row
            // Bool tables are emptied first, so the file's rows replace their existing rows. Other
            // tables keep their rows, and the read rows are added after them.
            BoolTable boolTable = lmTable as BoolTable;
            if (boolTable != null)
                boolTable.Rows.Clear();


            foreach (XmlNode rowNode in rowNodes)
            {
                // erzeugt neue LamaTabelle Row
                System.Data.DataRow newRow = null;
                if (lmTable as RhinoElementTable != null) newRow = (lmTable as RhinoElementTable).NewRhinoElementRow();
                // For a table of both kinds, the ILayerTable row wins because it is assigned last.
                // A table of neither kind ends the loop at its first row, so none of its rows are
                // read.
                if (lmTable as ILayerTable != null) newRow = (lmTable as ILayerTable).NewLayerRow();


                if (newRow == null) break;




                //each Single DataValue
                for (int i = 0; i < rowNode.ChildNodes.Count; i++)
                {
                    string innerVal = rowNode.ChildNodes[i].InnerText;
                    Type type = lmTable.Columns[i].DataType;
                    // Child i fills column i, converted to that column's DataType. For example,
                    // the third cell element goes into the third column whatever its element name.
                    newRow[i] = DataHelpers.ConvertTo(innerVal, type, true);
                }



                var rhinoTable = lmTable as RhinoElementTable;
                if (rhinoTable != null)
                    rhinoTable.Rows.Add(newRow);


                var layerTable = lmTable as ILayerTable;
                if (layerTable != null)
                    layerTable.AddLayerRow(newRow as LayerRow);
            }
        }




        internal void DeleteProjectData(Guid projectId, XmlDocument xmlDoc)
        {
            // Removes the ProjectData node of this project. WriteProjectData calls it first, so
            // each write starts without the old rows.
            XmlHelpers.DeleteSingleNode(xmlDoc, "//LamaProject[@Id='" + projectId.ToString() + "']/ProjectData");
        }
    }

}
