/*
 * Holds a learning setup's id and the project and table ids it draws on. Prepare readies a
 * CombinedTable for training by dropping its object id column. For LamaElementLearning, it also
 * drops every column that directly follows an ElementNameColumn.
 */
using LayerManager.Base;
using LayerManager.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace LayerManager.Learning
{
    internal class LamaLearning
    {
        internal Guid ID { get; set; }
        internal List<Guid> ProjectIds = new List<Guid>();
        internal List<Guid> TableIds = new List<Guid>();
        internal LamaLearning(Guid id)
        {
            ID = id;
        }

        internal void GetLearningObjects()
        {
        }
        internal void Train(LamaBase lamaBase, string labelName, PredictionType predictionType)
        {
        }
        private DataTable GetTrainingTable(LamaBase lmBase)
        {
            return null;
        }
        private void Prepare(ref CombinedTable combinedTable)
        {
            //remove defaul objectId column
            DataColumn currentIdColumn = combinedTable.GetObjectIDColumn();
            combinedTable.Columns.Remove(currentIdColumn);

            //remove the column following the elementname column in Element learning
            if(this is LamaElementLearning)
            {
                bool removeNext = false;
                // Iterates over a copy of the columns, since removing from the collection while
                // enumerating it directly would throw.
                foreach(DataColumn column in combinedTable.Columns.Cast<DataColumn>().ToList())
                {
                    // removeNext comes from the previous column. A removed column that is itself
                    // an ElementNameColumn still flags its follower, and [A, Name, B, C] loses
                    // only B.
                    if (removeNext)
                        combinedTable.Columns.Remove(column);

                    if (column is ElementNameColumn)
                        removeNext = true;
                    else
                        removeNext = false;
                }
            }
        }
        
        internal string Predict(Guid rootRowId, LamaBase lamaBase)
        {
            return null;
        }
        
        internal bool IsTrained()
        {
            return false;
        }
    }
}
