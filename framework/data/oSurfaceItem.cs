using System;

/// <summary>A row of pal_oSurfaceItem: one record of a surface; its values are pal_oSurfaceFieldData rows.</summary>
[Serializable]
public class oSurfaceItem
{
    public int recId { get; set; }
    public int surfaceId { get; set; }
    public int createdBy { get; set; }
    public DateTime dateCreated { get; set; }
    public int updatedBy { get; set; }
    public DateTime dateUpdated { get; set; }
    public bool isActive { get; set; }
    public bool isDeleted { get; set; }
    public bool isWizardCompleted { get; set; }
    public int lastTabCompleted { get; set; }
    public int userLink { get; set; }
}
