using System;

/// <summary>A row of pal_oMedicalPatientComplaints: a complaint recorded for a surface item.</summary>
[Serializable]
public class oMedicalPatientComplaints
{
    public int recId { get; set; }
    public int surfaceItemId { get; set; }
    public bool isActive { get; set; }
}
