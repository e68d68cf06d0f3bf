using System;

/// <summary>A row of pal_oSurfaceFieldData: the value of one field for one surface item, in the column of its type.</summary>
[Serializable]
public class oSurfaceFieldData
{
    public int recId { get; set; }
    public int surfaceId { get; set; }
    public int surfaceItemId { get; set; }
    public int surfaceFieldID { get; set; }
    public int surfaceFieldLookupID { get; set; }
    public string surfaceFieldValueChar { get; set; }
    public int surfaceFieldValueNum { get; set; }
    public decimal surfaceFieldValueDecimal { get; set; }
    public DateTime surfaceFieldValueDate { get; set; }
    public DateTime surfaceFieldValueTime { get; set; }
    public bool surfaceFieldValueBool { get; set; }
    public bool isActive { get; set; }
}
