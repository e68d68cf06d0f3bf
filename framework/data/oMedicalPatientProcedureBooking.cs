using System;

/// <summary>A row of pal_oMedicalPatientProcedureBooking: a procedure booked for a surface item.</summary>
[Serializable]
public class oMedicalPatientProcedureBooking
{
    public int recId { get; set; }
    public int surfaceItemId { get; set; }
    public bool isActive { get; set; }
}
