/*
 * Element learning with a fixed pair of table ids. The base class's Prepare also removes the
 * column after each element name column for this type.
 */
using System;
using System.Collections.Generic;

namespace LayerManager.Learning
{
    internal class LamaElementLearning : LamaLearning
    {
        internal LamaElementLearning(Guid id) : base(id)
        {
            ID = id;
            TableIds = new List<Guid> { new Guid("6df1954d-a270-49f0-9eaa-96275a8e8207"), new Guid("b0cd5bb1-0fec-4fc0-b438-084f82f88f58") };
        }
       
    }
}
