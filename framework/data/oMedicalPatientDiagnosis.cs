using System;

/// <summary>A row of pal_oMedicalPatientDiagnosis: a diagnosis recorded for a surface item.</summary>
[Serializable]
public class oMedicalPatientDiagnosis
{
    public int recId { get; set; }
    public int surfaceItemId { get; set; }
    public bool isActive { get; set; }
}
