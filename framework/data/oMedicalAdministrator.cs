using System;

/// <summary>A medical scheme: its name, its destination code at the medical-aid switch and whether member checks (MSV) go to it.</summary>
[Serializable]
public class oMedicalAdministrator
{
    public int recId { get; set; }
    public string medSchemeName { get; set; }
    public string msDestinationCode { get; set; }
    public bool msMSVAllowed { get; set; }
    public bool isActive { get; set; }
}
