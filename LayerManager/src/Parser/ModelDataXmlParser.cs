/*
 * Saves the model part of a LamaData and reads it back: its categories, the column definitions of
 * the element table and the other tables, and its views with their column views and filters. These
 * go into a ModelData node under the LamaModel element whose Id matches the model. WriteModelData
 * first deletes any earlier ModelData, then appends the sections in a fixed order. The Write
 * helpers only build nodes and attach them to the parent they are given. ReadModel selects the
 * same sections with XPath paths built from the model Id and adds the rebuilt objects to the
 * collections of the passed LamaData. Every path puts the Guid in a quoted literal; its default
 * text holds only hex digits and hyphens, so the literal stays valid XPath.
 */
using LayerManager.Data;
using LayerManager.Helpers;
using Rhino;
using System;
using System.IO;
using System.Linq;
using System.Xml;

namespace LayerManager.Parser
{
    class ModelDataXmlParser
    {

        internal ModelDataXmlParser() { }





        //write







        internal bool WriteModelData(LamaData lmData, XmlDocument xmlDoc)
        {
            // A null model returns false before anything in the document changes. The delete that
            // follows removes the old ModelData, so a second write replaces the sections instead
            // of duplicating them.
            if (lmData == null) return false;

            //remove existing model data if existing
            DeleteModelData(lmData.ModelId, xmlDoc);

            //get xmldoment root Lama-Element
            XmlHelpers.GetOrCreateNode(xmlDoc, "Lama");
            
            //set model data version
            XmlHelpers.SetLamaFileVersion(xmlDoc, "1.0");
            
            //get Model-Node
            XmlNode modelNode = xmlDoc.SelectSingleNode("//LamaModel[@Id='" + lmData.ModelId.ToString() + "']");
            // The LamaModel element is only looked up here, never created, so it must exist before
            // the call. If it is missing, the method returns false after the old ModelData has
            // already been deleted and the version set.
            if (modelNode == null) return false;

            //get or create ModelData XML-Node
            XmlNode modelDataNode = XmlHelpers.GetOrCreateNode(xmlDoc, "ModelData", modelNode);
            // The four sections below are all appended to the node returned here, in the order
            // categories, elements, tables, views.
            if (modelDataNode == null) return false;






            //write categories
            XmlNode categoriesNode = xmlDoc.CreateElement("LamaCategories");
            modelDataNode.AppendChild(categoriesNode);

            // Each category becomes one LamaCategory element. An empty category list still leaves
            // an empty LamaCategories element, which the reader accepts because it only loops over
            // what it finds.
            foreach (var item in lmData.LamaCategories)
                WriteCategoryNode(xmlDoc, categoriesNode, item);






            // write Elements Table Columns Data
            XmlNode elementsNode = xmlDoc.CreateElement("LamaElements");
            modelDataNode.AppendChild(elementsNode);

            // The element table is written apart, under LamaElements, so the reader can select it
            // with a single-node query and rebuild it as an ElementTable. A null element table is
            // skipped inside WriteTableColumnsNode and leaves LamaElements empty.
            WriteTableColumnsNode(xmlDoc, elementsNode, lmData.LamaTables.Elementtable);




            // Write Tables (columns)
            XmlNode tablesNode = xmlDoc.CreateElement("LamaTables");
            modelDataNode.AppendChild(tablesNode);

            // Each table of the collection gets a LamaTable element holding its type, Id, Name,
            // IsActive and columns. On reading, only the type names in ReadModel's list become
            // tables again.
            foreach (LamaTable table in lmData.LamaTables)
            {
                WriteTableColumnsNode(xmlDoc, tablesNode, table);
            }



            // Write Views
            XmlNode viewsNode = xmlDoc.CreateElement("LamaViews");
            modelDataNode.AppendChild(viewsNode);

            foreach (LamaView view in lmData.LamaViews)
            {
                WriteViewNode(xmlDoc, viewsNode, view);
            }




            return true;
        }






        /// <summary>
        /// Writes the view's identity and state as attributes, then one LamaColumnView child per
        /// column view. ReadViewNode treats every child of a LamaView as a column view, so only
        /// column view nodes belong under it.
        /// </summary>
        private void WriteViewNode(XmlDocument xmlDoc, XmlNode viewsNode, LamaView view)
        {
            XmlNode viewNode = xmlDoc.CreateElement("LamaView");
            viewsNode.AppendChild(viewNode);

            XmlAttribute viewIdAtt = xmlDoc.CreateAttribute("Id");
            viewIdAtt.Value = view.Id.ToString();
            viewNode.Attributes.Append(viewIdAtt);

            XmlAttribute viewNameAtt = xmlDoc.CreateAttribute("Name");
            viewNameAtt.Value = view.Name.ToString();
            viewNode.Attributes.Append(viewNameAtt);

            XmlAttribute viewTypeAtt = xmlDoc.CreateAttribute("ViewType");
            viewTypeAtt.Value = view.ViewTableType.ToString();
            viewNode.Attributes.Append(viewTypeAtt);

            XmlAttribute viewIsActiveAtt = xmlDoc.CreateAttribute("IsActive");
            viewIsActiveAtt.Value = view.IsActive.ToString();
            viewNode.Attributes.Append(viewIsActiveAtt);



            // adding ColumnViews - for each Column
            foreach (var columnView in view.LamaColumnViews)
            {
                XmlNode columnViewNode = xmlDoc.CreateElement("LamaColumnView");
                viewNode.AppendChild(columnViewNode);

                XmlAttribute idAtt = xmlDoc.CreateAttribute("Id");
                idAtt.Value = columnView.Id.ToString();
                columnViewNode.Attributes.Append(idAtt);

                XmlAttribute columnNameAtt = xmlDoc.CreateAttribute("ColumnName");
                // The column view refers to its table column by name, not by Id. On reading, that
                // name is also handed to every filter rebuilt for the column view.
                columnNameAtt.Value = columnView.RelatedLamaColumnName.ToString();
                columnViewNode.Attributes.Append(columnNameAtt);

                XmlAttribute reducedbyAtt = xmlDoc.CreateAttribute("ReducedBy");
                reducedbyAtt.Value = columnView.ReducedBy.ToString();
                columnViewNode.Attributes.Append(reducedbyAtt);

                XmlAttribute numberFunctionsAtt = xmlDoc.CreateAttribute("NumberFunctions");
                // Read back through SetNumberFunction, which gets an empty string when the
                // attribute is absent.
                numberFunctionsAtt.Value = columnView.NumberFunction.ToString();
                columnViewNode.Attributes.Append(numberFunctionsAtt);

                XmlAttribute isVisibleAtt = xmlDoc.CreateAttribute("IsVisible");
                isVisibleAtt.Value = columnView.IsVisible.ToString();
                columnViewNode.Attributes.Append(isVisibleAtt);


                //creating filters for first filter row

                XmlNode filterRow1Node = xmlDoc.CreateElement("Filter1");
                // Filter1 and Filter2 are created even when the filter lists are empty, so every
                // column view has both containers. The reader finds filters by the column view Id
                // under these two element names.
                columnViewNode.AppendChild(filterRow1Node);
                foreach (var filter in columnView.Filters1)
                    WriteFilterNode(xmlDoc, filterRow1Node, filter);


                //creating filters for second filter row

                XmlNode filterRow2Node = xmlDoc.CreateElement("Filter2");
                columnViewNode.AppendChild(filterRow2Node);
                foreach (var filter in columnView.Filters2)
                    WriteFilterNode(xmlDoc, filterRow2Node, filter);
            }



        }

        /// <summary>
        /// A filter's Id is an attribute, while operand, function and value are child elements.
        /// ReadFilterAttributes matches these children by element name, so their order does not
        /// matter.
        /// </summary>
        private static void WriteFilterNode(XmlDocument xmlDoc, XmlNode filterRowNode, ColumnViewFilter filter)
        {
            XmlNode filterNode = xmlDoc.CreateElement("Filter");
            filterRowNode.AppendChild(filterNode);


            XmlAttribute idAtt = xmlDoc.CreateAttribute("Id");
            idAtt.Value = filter.Id.ToString();
            filterNode.Attributes.Append(idAtt);




            XmlNode operandNode = xmlDoc.CreateElement("Operand");
            operandNode.InnerText = filter.OperandValue.ToString();
            filterNode.AppendChild(operandNode);


            XmlNode functionNode = xmlDoc.CreateElement("Function");
            functionNode.InnerText = filter.FunctionValue.ToString(); ;
            filterNode.AppendChild(functionNode);


            XmlNode valueNode = xmlDoc.CreateElement("Value");
            valueNode.InnerText = filter.Value.ToString(); ;
            filterNode.AppendChild(valueNode);
        }

        private void WriteTableColumnsNode(XmlDocument xmlDoc, XmlNode tablesNode, LamaTable lmTable)
        {
            // A null table writes nothing, not even an empty LamaTable element.
            if (lmTable == null) return;


            XmlNode tableNode = xmlDoc.CreateElement("LamaTable");
            tablesNode.AppendChild(tableNode);

            string typStr = null;
            // The checks run one after another and do not stop at the first match, so a table
            // matching several of these types gets the name of the last one. A table matching none
            // leaves typStr null. The name "Elementtable" is not among the types ReadModel
            // rebuilds from LamaTables, so such entries are skipped there.
            if (lmTable is RhinoElementTable) typStr = "RhinoElementTable";
            if (lmTable is DropdownTable) typStr = "DropdownTable";
            if (lmTable is BoolTable) typStr = "BoolTable";
            if (lmTable is TextTable) typStr = "TextTable";
            if (lmTable is NumberTable) typStr = "NumberTable";
            if (lmTable is ElementTable) typStr = "Elementtable";



            XmlAttribute typAtt = xmlDoc.CreateAttribute("Typ");
            typAtt.Value = typStr;
            tableNode.Attributes.Append(typAtt);


            XmlAttribute idAtt = xmlDoc.CreateAttribute("Id");
            idAtt.Value = lmTable.Id.ToString();
            tableNode.Attributes.Append(idAtt);


            XmlAttribute nameAtt = xmlDoc.CreateAttribute("Name");
            nameAtt.Value = lmTable.Name;
            tableNode.Attributes.Append(nameAtt);

            //tableNode should have isActive


            XmlAttribute isActiveAtt = xmlDoc.CreateAttribute("IsActive");
            // IsActive is written through DataHelpers.ConvertToString and read back with
            // DataHelpers.ConvertTo to bool.
            isActiveAtt.Value = DataHelpers.ConvertToString(lmTable.IsActive);
            tableNode.Attributes.Append(isActiveAtt);

            // A number table keeps whether its bounds are inclusive.
            if (lmTable is NumberTable numberTable)
            {
                // On reading, an absent MinIsEqual defaults to true and an absent MaxIsEqual to
                // false.
                XmlAttribute minIsEqual = xmlDoc.CreateAttribute("MinIsEqual");
                minIsEqual.Value = DataHelpers.ConvertToString(numberTable.GetMinColumn().IsEqual);
                tableNode.Attributes.Append(minIsEqual);
                XmlAttribute maxIsEqual = xmlDoc.CreateAttribute("MaxIsEqual");
                maxIsEqual.Value = DataHelpers.ConvertToString(numberTable.GetMaxColumn().IsEqual);
                tableNode.Attributes.Append(maxIsEqual);
            }

            // Columns are appended last as children of the table node.
            // ReadLayerManagerTableColumnsNode treats every child as a column node, so nothing
            // else may be added there.
            WriteColumnsToXML(xmlDoc, tableNode, lmTable);
        }



        /// <summary>
        /// Only Id and Name are stored, which are exactly the two values ReadCategoryNode needs to
        /// rebuild a category.
        /// </summary>
        private void WriteCategoryNode(XmlDocument xmlDoc, XmlNode categoriesNode, LamaCategory category)
        {
            XmlNode categoryNode = xmlDoc.CreateElement("LamaCategory");
            categoriesNode.AppendChild(categoryNode);

            XmlAttribute idAtt = xmlDoc.CreateAttribute("Id");
            idAtt.Value = category.Id.ToString();
            categoryNode.Attributes.Append(idAtt);


            XmlAttribute nameAtt = xmlDoc.CreateAttribute("Name");
            nameAtt.Value = category.Name.ToString();
            categoryNode.Attributes.Append(nameAtt);
        }


        /// <summary>
        /// adds an XmlNode representation of each extension column of the table to an XmlNode, each named "ClassColumn" or "LeafColumn" and holding the column's attributes
        /// </summary>
        /// <param name="xmlDoc">The Lama Data-file-representation</param>
        /// <param name="tableNode">the XML node to which the column nodes will be appended</param>
        /// <param name="lmTable">The datatable to be serialized</param>
        private void WriteColumnsToXML(XmlDocument xmlDoc, XmlNode tableNode, LamaTable lmTable)
        {
            // Only columns that are ExtensionColumn instances are written; plain DataColumns are
            // left out of the file.
            foreach (System.Data.DataColumn dtCol in lmTable.Columns)
            {
                ExtensionColumn eCol = dtCol as ExtensionColumn;

                if (eCol != null)
                {
                    // Any extension column that is not a ClassColumn is written as LeafColumn. The
                    // reader uses this element name to choose which column class to build.
                    string kindOfNode = dtCol is ClassColumn ? nameof(ClassColumn) : nameof(LeafColumn);
                    XmlNode columnNode = xmlDoc.CreateElement(kindOfNode);

                    XmlAttribute columnNameAtt = xmlDoc.CreateAttribute("Name");
                    columnNameAtt.Value = dtCol.ColumnName;
                    columnNode.Attributes.Append(columnNameAtt);                    
                    
                    XmlAttribute columnIdAtt = xmlDoc.CreateAttribute("Id");
                    columnIdAtt.Value = eCol.Id.ToString();
                    columnNode.Attributes.Append(columnIdAtt);

                    //if column is indeed a Class Column, its tableId must be kept
                    ClassColumn cCol = dtCol as ClassColumn;
                    if (cCol != null)
                    {
                        // Written as TableId, apart from the column's own Id.
                        XmlAttribute idAtt = xmlDoc.CreateAttribute("TableId");
                        // The reader takes TableId when present and falls back to Id when it is
                        // absent.
                        idAtt.Value = cCol.TableId.ToString();
                        columnNode.Attributes.Append(idAtt);
                    }

                    XmlAttribute dataTypeAtt = xmlDoc.CreateAttribute("DataType");
                    dataTypeAtt.Value = eCol.LamaDataType.ToString();
                    columnNode.Attributes.Append(dataTypeAtt);

                    XmlAttribute isMultipleAtt = xmlDoc.CreateAttribute("IsMultiple");
                    isMultipleAtt.Value = eCol.IsMultiple.ToString();
                    columnNode.Attributes.Append(isMultipleAtt);

                    XmlAttribute categoryIdAtt = xmlDoc.CreateAttribute("CategoryID");
                    categoryIdAtt.Value = eCol.CategoryID.ToString();
                    columnNode.Attributes.Append(categoryIdAtt);

                    XmlAttribute predictionTypeAtt = xmlDoc.CreateAttribute("PredictionType");
                    // PredType is stored as text. On reading it is compared against three named
                    // PredictionType values, and any other text reads back as Default.
                    predictionTypeAtt.Value = eCol.PredType.ToString();
                    columnNode.Attributes.Append(predictionTypeAtt);








                    tableNode.AppendChild(columnNode);
                }
            }
        }








        //read




        internal bool ReadModel(LamaData data, System.IO.Compression.ZipArchiveEntry entry)
        {
            // A null entry returns false. The stream opened from the zip entry is disposed by the
            // using block once the document has been read.
            if (entry == null) return false;

            using (Stream stream = entry.Open())
            {
                XmlDocument xmlDoc = new XmlDocument();
                try
                {
                    // Any exception while loading, such as malformed XML, is caught and reported
                    // on the Rhino command line, and the method returns false.
                    xmlDoc.Load(stream);
                }
                catch
                {

                    RhinoApp.WriteLine("Error reading the XML file: " + entry.FullName);

                    RhinoApp.WriteLine("Possible sources of error:");
                    RhinoApp.WriteLine("Is the path incorrect? Is the file open? Is the structure of the file incorrect?");
                    return false;
                }

                // Once the XML has loaded, this overload returns true whatever the document
                // overload returns.
                ReadModel(data, xmlDoc);
            }

            return true;
        }
        internal bool ReadModel(LamaData data, XmlDocument xmlDoc)
        {
            // A document without a root element returns false. The sections are read in the order
            // categories, element table, tables, views, and each one is optional: a missing
            // section is skipped.
            if (xmlDoc.DocumentElement == null) return false;



            // Load All Categories

            var categoryNodes = xmlDoc.SelectNodes("//LamaModel[@Id='" + data.ModelId.ToString() + "']/ModelData/LamaCategories/LamaCategory");
            if (categoryNodes != null && categoryNodes.Count > 0)
            {
                foreach (XmlNode itemNode in categoryNodes)
                {
                    ReadCategoryNode(data, itemNode);
                }
            }


            XmlNode elementsNode = xmlDoc.SelectSingleNode("//LamaModel[@Id='" + data.ModelId.ToString() + "']/ModelData/LamaElements/LamaTable");
            if (elementsNode != null)
            {
                // A new ElementTable replaces the one data held, and its columns come only from
                // the LamaElements node.
                data.LamaTables.Elementtable = new ElementTable();
                ReadLayerManagerTableColumnsNode(elementsNode, data.LamaTables.Elementtable);
            }
           



            // load all tables
            var tableNodes = xmlDoc.SelectNodes("//LamaModel[@Id='" + data.ModelId.ToString() + "']/ModelData/LamaTables/LamaTable");
            if (tableNodes != null && tableNodes.Count > 0)
            {
                foreach (XmlNode tableNode in tableNodes)
                {
                    if (tableNode == null) continue;

                    // A LamaTable element must carry Typ, Id, Name and IsActive. An element whose
                    // Typ is not one of the five names below is skipped without being added; this
                    // includes the Elementtable name written for element tables.
                    string table_typ = tableNode.Attributes["Typ"].Value;
                    string table_id = tableNode.Attributes["Id"].Value;
                    Guid table_guid = (Guid)DataHelpers.ConvertTo(table_id, typeof(Guid), false);
                    string name = tableNode.Attributes["Name"].Value;

                    LamaTable lmTable = null;
                    // These names come from nameof, so they equal the literals
                    // WriteTableColumnsNode writes for the same five types.
                    if (table_typ == nameof(RhinoElementTable)) lmTable = new RhinoElementTable(table_guid, name); 
                    if (table_typ == nameof(DropdownTable)) lmTable = new DropdownTable(table_guid, name); 
                    if (table_typ == nameof(NumberTable)) lmTable = new NumberTable(table_guid, name); 
                    if (table_typ == nameof(BoolTable)) lmTable = new BoolTable(table_guid, name); 
                    if (table_typ == nameof(TextTable)) lmTable = new TextTable(table_guid, name); 
                    if (lmTable == null) { continue; }

                    string active = tableNode.Attributes["IsActive"].Value;
                    lmTable.IsActive = (bool)DataHelpers.ConvertTo(active, typeof(bool), false);
                    // Missing bounds, as in older files, read as the constructor sets them.
                    if (lmTable is NumberTable numberTable)
                    {
                        // For example, with both attributes absent the min column's IsEqual
                        // becomes true and the max column's false. A stored "False" for MinIsEqual
                        // overrides that default.
                        numberTable.GetMinColumn().IsEqual = (bool)DataHelpers.ConvertTo(tableNode.Attributes["MinIsEqual"]?.Value ?? bool.TrueString, typeof(bool), false);
                        numberTable.GetMaxColumn().IsEqual = (bool)DataHelpers.ConvertTo(tableNode.Attributes["MaxIsEqual"]?.Value ?? bool.FalseString, typeof(bool), false);
                    }

                    // The columns are filled before the table is added to data.LamaTables.
                    ReadLayerManagerTableColumnsNode(tableNode, lmTable);

                    data.LamaTables.Add(lmTable);
                }
            }





            // load all Views
            var viewNodes = xmlDoc.SelectNodes("//LamaModel[@Id='" + data.ModelId.ToString() + "']/ModelData/LamaViews/LamaView");
            if (viewNodes != null && viewNodes.Count > 0)
            {
                foreach (XmlNode viewNode in viewNodes)
                {
                    // Each LamaView element becomes a new LamaView, filled by ReadViewNode and
                    // appended. Views already in data are kept, and the read ones are added after
                    // them.
                    LamaView view = new LamaView();
                    ReadViewNode(xmlDoc, viewNode, view);
                    data.LamaViews.Add(view);
                }

            }

            return true;
        }




        /// <summary>
        /// Reads the four view attributes, handing the type text to SetViewTableType. Then it turns
        /// each child of the view node into a LamaColumnView with its two filter rows.
        /// </summary>
        private void ReadViewNode(XmlDocument xmlDoc, XmlNode viewNode, LamaView view)
        {
            // <LamaView Id="" Name=""  ViewType="" IsActive="">


            #region attributes

            string attr_Id = viewNode.Attributes["Id"].Value;
            string attr_Name = viewNode.Attributes["Name"].Value;
            string attr_Typ = viewNode.Attributes["ViewType"].Value;
            
            string attr_IsActive = viewNode.Attributes["IsActive"].Value;
            
            view.Id = (Guid)DataHelpers.ConvertTo(attr_Id, typeof(Guid), false);
            view.Name = attr_Name;
            view.SetViewTableType(attr_Typ);
            view.IsActive = (bool)DataHelpers.ConvertTo(attr_IsActive, typeof(bool), false);

            #endregion

            // create Columns
            foreach (XmlNode columnViewNode in viewNode.ChildNodes)
            {
                // Id, ColumnName and ReducedBy are read from every child; a missing
                // NumberFunctions falls back to an empty string.
                string attr2_Id = columnViewNode.Attributes["Id"].Value;
                string attr2_ColumnName = columnViewNode.Attributes["ColumnName"].Value;
                string attr2_ReducedBy = columnViewNode.Attributes["ReducedBy"].Value;
                string attr2_NumberFkt = columnViewNode.Attributes["NumberFunctions"]?.Value??string.Empty;
                // A missing IsVisible, as in older files, reads as visible.
                string attr2_IsVisible = columnViewNode.Attributes["IsVisible"]?.Value ?? bool.TrueString;

                Guid columnViewId = (Guid)DataHelpers.ConvertTo(attr2_Id, typeof(Guid), false);
                bool reducedBy = (bool)DataHelpers.ConvertTo(attr2_ReducedBy, typeof(bool), false);
                

                var columnView = new LamaColumnView(columnViewId, attr2_ColumnName);
                columnView.ReducedBy = reducedBy;
                columnView.SetNumberFunction(attr2_NumberFkt);
                columnView.IsVisible = (bool)DataHelpers.ConvertTo(attr2_IsVisible, typeof(bool), false);

                // add  Filters Row 1
                var filterListRow1 = xmlDoc.SelectNodes("//LamaColumnView[@Id='" + columnViewId.ToString() + "']/Filter1/Filter");
                // The query searches the whole document for a LamaColumnView with this Id, not
                // only the current view. It collects the Filter children of its Filter1 element in
                // document order.
                if (filterListRow1 != null && filterListRow1.Count > 0)
                {
                    foreach (XmlNode filterNode in filterListRow1)
                    {
                        string filterIdString = filterNode.Attributes["Id"].Value;
                        Guid filterGuid = (Guid)DataHelpers.ConvertTo(filterIdString, typeof(Guid), false);
                        // Each filter is tied to the column view's column name and keeps its
                        // stored Id. Its operand, function and value come from
                        // ReadFilterAttributes.
                        var lamafilter = new ColumnViewFilter(columnView.RelatedLamaColumnName)
                        {
                            Id = filterGuid,
                        };

                        ReadFilterAttributes(filterNode, lamafilter);

                        columnView.Filters1.Add(lamafilter);
                    }
                }

                //add filters Row 2
                var filterListRow2 = xmlDoc.SelectNodes("//LamaColumnView[@Id='" + columnViewId.ToString() + "']/Filter2/Filter");
                // The second row is read the same way, from Filter2 into Filters2.
                if (filterListRow2 != null && filterListRow2.Count > 0)
                {
                    foreach (XmlNode filterNode in filterListRow2)
                    {
                        string filterIdString = filterNode.Attributes["Id"].Value;
                        Guid filterGuid = (Guid)DataHelpers.ConvertTo(filterIdString, typeof(Guid), false);
                        var lamaFilter = new ColumnViewFilter(columnView.RelatedLamaColumnName)
                        {
                            Id = filterGuid,
                        };

                        ReadFilterAttributes(filterNode, lamaFilter);

                        columnView.Filters2.Add(lamaFilter);
                    }
                }




                view.LamaColumnViews.Add(columnView);
            }
        }

        /// <summary>
        /// Children other than Operand, Function and Value are ignored. A missing child leaves that
        /// part of the filter as the ColumnViewFilter constructor set it.
        /// </summary>
        private static void ReadFilterAttributes(XmlNode filterNode, ColumnViewFilter lamafilter)
        {
            foreach (XmlNode childNode in filterNode.ChildNodes)
            {
                if (childNode.Name == "Operand") lamafilter.SetFilterOperand(childNode.InnerText);
                if (childNode.Name == "Function") lamafilter.SetFilterFunction(childNode.InnerText);
                if (childNode.Name == "Value") lamafilter.Value = childNode.InnerText;
            }
        }





        /// <summary>
        /// A null node adds nothing. Otherwise the Id text is converted to a Guid and the category
        /// is appended to data.LamaCategories.
        /// </summary>
        public void ReadCategoryNode(LamaData data, XmlNode categoryNode)
        {
            if (categoryNode == null) return;

            string id = categoryNode.Attributes["Id"].Value;
            string name = categoryNode.Attributes["Name"].Value;
            Guid cat_guid = (Guid)DataHelpers.ConvertTo(id, typeof(Guid), false);

            LamaCategory category = new LamaCategory(name, cat_guid);
            data.LamaCategories.Add(category);
        }

        /// <summary>
        /// Reads six attributes from every child of the table node. The element name then decides
        /// whether a ClassColumn or a LeafColumn is built; a child with any other name adds no
        /// column.
        /// </summary>
        private void ReadLayerManagerTableColumnsNode(XmlNode tableNode, LamaTable lmTable)
        {


            foreach (XmlNode columnNode in tableNode.ChildNodes)
            {
                string name = columnNode.Attributes["Name"].Value;
                string dataType = columnNode.Attributes["DataType"].Value;
                string id = columnNode.Attributes["Id"].Value;
                string multiple = columnNode.Attributes["IsMultiple"].Value;
                string categoryId = columnNode.Attributes["CategoryID"].Value;
                string valPredType = columnNode.Attributes["PredictionType"].Value;

                // DataType holds the text written from LamaDataType, turned back into a Type by
                // DataHelpers.GetType.
                Type type = DataHelpers.GetType(dataType);
                Guid column_guid = (Guid)DataHelpers.ConvertTo(id, typeof(Guid), false);
                Guid cat_guid = (Guid)DataHelpers.ConvertTo(categoryId, typeof(Guid), false);
                bool isMultiple = (bool)DataHelpers.ConvertTo(multiple, typeof(bool), false);

                // For example, "LinearRegression" yields LinearRegression, while "Default" or any
                // unknown text leaves Default.
                Learning.PredictionType predType = Learning.PredictionType.Default;
                if (valPredType == Learning.PredictionType.MultiClassification.ToString()) predType = Learning.PredictionType.MultiClassification;
                if (valPredType == Learning.PredictionType.BinaryClassification.ToString()) predType = Learning.PredictionType.BinaryClassification;
                if (valPredType == Learning.PredictionType.LinearRegression.ToString()) predType = Learning.PredictionType.LinearRegression;

                // name,  type,  catId, (tableId, id), iseditable, ismultiple
                if (columnNode.Name == nameof(ClassColumn))
                {
                    // Older files kept only the table Id, under Id.
                    string tableIdString = columnNode.Attributes["TableId"]?.Value ?? columnNode.Attributes["Id"].Value;
                    Guid tableId = (Guid)DataHelpers.ConvertTo(tableIdString, typeof(Guid), false);
                    // The column's own Id is set through the initializer, and the table it refers
                    // to is passed in as tableId. A LeafColumn instead takes its Id as a
                    // constructor argument.
                    ClassColumn column = new ClassColumn(name, type, cat_guid, tableId, predType, isMultiple) { Id = column_guid };


                    lmTable.Columns.Add(column);
                }


                // name,  type, catId, id, iseditable, ismultiple
                if (columnNode.Name == nameof(LeafColumn))
                {
                    LeafColumn column = new LeafColumn(name, type, cat_guid, column_guid, isMultiple);

                    lmTable.Columns.Add(column);
                }
            }

        }





        internal void DeleteModelData(Guid modelId, XmlDocument xmlDoc)
        {
            // Removes the ModelData node of this model through XmlHelpers. WriteModelData calls it
            // first, so each write starts without the old section.
            XmlHelpers.DeleteSingleNode(xmlDoc, "//LamaModel[@Id='" + modelId.ToString() + "']/ModelData");
        }
    }
}
