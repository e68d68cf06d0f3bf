using System;

/// <summary>A row of the view pal_ovNoteDetail: a note with the name of the user who saved it.</summary>
[Serializable]
public class ovNoteDetail
{
    public int recId { get; set; }
    public int moduleId { get; set; }
    public int entityId { get; set; }
    public string fieldName { get; set; }
    public int typeId { get; set; }
    public string title { get; set; }
    public string caption { get; set; }
    public bool isActive { get; set; }
    public int userIdSaved { get; set; }
    public DateTime dateSaved { get; set; }
    public string name { get; set; }
}
