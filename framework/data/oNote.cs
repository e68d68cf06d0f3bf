using System;

/// <summary>A row of pal_oNote: a note on an item or a field (moduleId + entityId, fieldName).</summary>
[Serializable]
public class oNote
{
    public int recId { get; set; }
    public int moduleId { get; set; }
    public int entityId { get; set; }
    public string fieldName { get; set; }
    public int typeId { get; set; }
    public string title { get; set; }
    public string caption { get; set; }
    public string customValue { get; set; }
    public bool isActive { get; set; }
    public int userIdSaved { get; set; }
    public int userIdUpdated { get; set; }
    public DateTime dateSaved { get; set; }
    public DateTime dateUpdated { get; set; }
}
