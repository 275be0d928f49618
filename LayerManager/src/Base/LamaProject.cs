/*
 * Holds one project of a model: its name, metadata values keyed by schema item id, a training
 * flag, and project data tied to the model and project ids. Copy yields a project with training
 * switched off and data copied under the copy's ids. NewLamaData builds data for this project from
 * the owning model.
 */
using LayerManager.Data;
using System;
using System.Collections.Generic;

namespace LayerManager.Base
{
    public class LamaProject {
        public readonly Guid Id;

        public string Name { get; set; }

        internal string DateOfCreation {
            get;
            set;
        }

        public Dictionary<Guid, string> MetaDataValues { get; set; } = [];

        public LamaModel LmModel { get; internal set; }

        internal LamaData ProjectData { get; set; }

        internal bool TrainingIsActive {
            get;
            set;
        }

        internal LamaProject(string name) {
            Name = name;
            Id = Guid.NewGuid();
            TrainingIsActive = true;
            DateOfCreation = DateTime.Now.ToString();
        }

        internal LamaProject(string name, Guid projectId, bool trainingIsActive) {
            Name = name;
            Id = projectId;
            TrainingIsActive = trainingIsActive;
            DateOfCreation = DateTime.Now.ToString();
        }

        public LamaProject Copy(bool fullCopy) {
            Guid copyId = fullCopy ? Id : Guid.NewGuid();
            // Copies start with training inactive, while the one-argument constructor sets it
            // active.
            var cpy = new LamaProject(Name, copyId, false) { LmModel = LmModel };
            foreach (var metaDataValue in this.MetaDataValues)
                cpy.MetaDataValues.Add(metaDataValue.Key, metaDataValue.Value);


            // Without an owning model no data is copied, and ProjectData stays null.
            if (cpy.LmModel != null)
                cpy.ProjectData = ProjectData?.CopyAs(cpy.LmModel.Id, cpy.Id);
            return cpy;
        }

        /// <summary>
        /// Investigates, if the model of the project holds data.
        /// If so, it copies the modeldata otherwise it creates a new data structure
        /// </summary>
        /// <returns></returns>
        public LamaData NewLamaData() {

            // copy model data if exists
            if (this.LmModel.ModelData != null) {
                // Requires LmModel to be set. Either branch keys the data to the model id and this
                // project's id.
                return this.LmModel.ModelData.CopyAs(this.LmModel.Id, Id);
            }
            return new LamaData(this.LmModel.Id, Id);
        }
    }
}
