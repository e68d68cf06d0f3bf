using System;

/// <summary>A row of pal_oNoteType.</summary>
[Serializable]
public class oNoteType
{
    public int recId { get; set; }
    public string customItem { get; set; }
    public bool isActive { get; set; }
}
