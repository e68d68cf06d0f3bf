using System;

/// <summary>A row of pal_oAttachment: a file kept for an item, a field or a note (moduleId + entityId).</summary>
[Serializable]
public class oAttachment
{
    public int recId { get; set; }
    public int moduleId { get; set; }
    public int entityId { get; set; }
    public string fieldName { get; set; }
    public int typeId { get; set; }
    public string display { get; set; }
    public string fileName { get; set; }
    public string folderName { get; set; }
    public string sourcePath { get; set; }
    public bool isActive { get; set; }
    public int userIdSaved { get; set; }
    public int userIdUpdated { get; set; }
    public DateTime dateSaved { get; set; }
    public DateTime dateUpdated { get; set; }
}
