using System;

/// <summary>A row of pal_oMedicalPatientVisitLog: one visit of the patient of a surface item.</summary>
[Serializable]
public class oMedicalPatientVisitLog
{
    public int recId { get; set; }
    public int surfaceItemId { get; set; }
    public DateTime signInDate { get; set; }
    public DateTime signOutDate { get; set; }
}
