/*
 * Holds one model: its name, id, metadata values keyed by schema item id, export settings, model
 * data and its list of projects. Copy duplicates all of these. NewLamaProject builds a project
 * from the model data with its tables cleared. That project is not in Projects until a caller adds
 * it.
 */
using LayerManager.Data;
using System;
using System.Collections.Generic;


namespace LayerManager.Base
{
    public class LamaModel {
        /// <summary>
        /// Set only in the constructors, so a non-full Copy gets a fresh id.
        /// </summary>
        public readonly Guid Id;

        public string Name { get; set; }

        public LamaBase LmBase { get; internal set; }

        internal string DateOfCreation {
            get;
            set;
        }

        public Dictionary<Guid, string> MetaDataValues { get; set; } = new Dictionary<Guid, string>();

        internal LamaData ModelData { get; set; }
        public ModelSettings Settings { get; set; } = new ModelSettings();
        public LamaProjectList Projects { get; }

        internal LamaModel(string name) {
            Name = name;
            Id = Guid.NewGuid();
            Projects = new LamaProjectList(this);
            DateOfCreation = DateTime.Now.ToString();
        }

        internal LamaModel(string name, Guid id) {
            Name = name;
            Id = id;
            Projects = new LamaProjectList(this);
            DateOfCreation = DateTime.Now.ToString();
        }

        public LamaModel Copy(bool fullCopy) {
            // With fullCopy false the copy gets a new id, and that new id is the one passed to
            // CopyAs for the model data.
            Guid copyId = fullCopy ? Id : Guid.NewGuid();
            // LmBase is shared by reference while Settings is duplicated, so editing the copy's
            // export settings leaves the source untouched.
            var cpy = new LamaModel(Name, copyId) { LmBase = LmBase, Settings = Settings.Copy() };
            foreach (var metaDataValue in this.MetaDataValues)
                cpy.MetaDataValues.Add(metaDataValue.Key, metaDataValue.Value);
            cpy.ModelData = ModelData?.CopyAs(cpy.Id, Guid.Empty);
            // The project fields keep their ids, which key the copied projects' values.
            cpy.Projects.MetaDataItems = Projects.MetaDataItems.Copy(true);

            foreach (var proj in this.Projects) {
                cpy.Projects.Add(proj.Copy(fullCopy));
            }
            return cpy;
        }

        public LamaProject NewLamaProject() {
            var p = new LamaProject("Project") {
                LmModel = this
            };
            p.ProjectData = ModelData?.CopyAs(Id, p.Id);
            p.ProjectData?.LamaTables.Clear();
            return p;
        }
    }
}
