/*
 * Keeps per-document settings, namely a file path and the active model and project Ids, in an
 * ArchivableDictionary. Ids are stored as strings, and each setter raises its own change event.
 * WriteDocument writes a version chunk and then the dictionary, and ReadDocument reads them in the
 * same order, replacing the dictionary only when the stored version is 1.0.
 */
using LayerManager.Data;
using LayerManager.Helpers;
using Rhino;
using Rhino.Collections;
using Rhino.DocObjects;
using System;

namespace LayerManager.Doc
{
  class LamaDocSettings
  {
    private const int MAJOR = 1;
    private const int MINOR = 0;

    private ArchivableDictionary dict { get; set; }

    internal string LamaFilePath
    {
      get 
      {
        // A missing key reads as an empty path; the Id getters return Guid.Empty in the same case.
        if (!dict.ContainsKey("LamaFilePath")) return "";
        return (string)dict["LamaFilePath"]; 
      }
      set 
      { 
        // A null or empty value is stored as an empty string.
        dict["LamaFilePath"] = string.IsNullOrEmpty(value) ? "" : value;
        OnChangeLamaFilePathEvent?.Invoke();
      }
    }
    internal Guid ActiveModelId
    {
      get
      {
        if (!dict.ContainsKey("ActiveModelId")) return Guid.Empty;
        string idText = (string)dict["ActiveModelId"];
        return (Guid)DataHelpers.ConvertTo(idText, typeof(Guid));
      }
      set
      {
        dict["ActiveModelId"] = value.ToString();
        OnChangeActiveModelIdEvent?.Invoke();
      }
    }
    internal Guid ActiveProjectId
    {
      get
      {
        if (!dict.ContainsKey("ActiveProjectId")) return Guid.Empty;
        string idText = (string)dict["ActiveProjectId"];
        return (Guid)DataHelpers.ConvertTo(idText, typeof(Guid));
      }
      set
      {
        dict["ActiveProjectId"] = value.ToString();
        OnChangeActiveProjectIdEvent?.Invoke();
      }
    }

    public delegate void OnChangeLamaFilePath();
    public event OnChangeLamaFilePath OnChangeLamaFilePathEvent;

    public delegate void OnChangeActiveModelId();
    public event OnChangeActiveModelId OnChangeActiveModelIdEvent;

    public delegate void OnChangeActiveProjectId();
    public event OnChangeActiveProjectId OnChangeActiveProjectIdEvent;

    internal LamaDocSettings()
    {
      dict = new ArchivableDictionary(1, "dict");

      dict.Set("LamaFilePath", "");
      dict.Set("ActiveModelId", Guid.Empty.ToString());
      dict.Set("ActiveProjectId", Guid.Empty.ToString());
    }

    /// <summary>
    /// Goes through the setters, so all three change events fire.
    /// </summary>
    internal void Clear()
    {
      LamaFilePath = "";
      ActiveModelId = Guid.Empty;
      ActiveProjectId = Guid.Empty;
    }

    internal LamaDocSettings Copy()
    {
      LamaDocSettings copy = new LamaDocSettings();

      // Values pass through the copy's setters, so its events fire, but handlers attached to this
      // instance are not carried over to the copy.
      copy.LamaFilePath = LamaFilePath;
      copy.ActiveModelId = ActiveModelId;
      copy.ActiveProjectId = ActiveProjectId;

      return copy;
    }

    // READ & WRITE
    #region Reading and Writing
    internal void WriteDocument(Rhino.FileIO.BinaryArchiveWriter archive)
    {
      archive.Write3dmChunkVersion(MAJOR, MINOR);

      archive.WriteDictionary(dict);
    }

    internal void ReadDocument(Rhino.FileIO.BinaryArchiveReader archive)
    {
      archive.Read3dmChunkVersion(out int major, out int minor);

      // Any other version leaves the current dictionary in place.
      if (major == MAJOR && minor == MINOR)
      {
        dict = archive.ReadDictionary();
      }
    }
    #endregion

  }
}
