/*
 * Reports reading machine-learning models as failed and writing them as succeeded, without
 * touching the data or the zip entry.
 */
using System.IO.Compression;

using LayerManager.Data;


namespace LayerManager.Parser
{
    internal class LearningParser
    {
        internal LearningParser() { }

        internal bool ReadMLModels(LamaData data, ZipArchiveEntry folderEntry)
        {
            return false;
        }

        internal bool WriteMLModels(LamaData data, ZipArchiveEntry folderEntry)
        {
            return true;
        }
    }
}
