using System;

/// <summary>The row of pal_oSetup: the settings of this installation.</summary>
[Serializable]
public class oSetup
{
    public int recId { get; set; }
    public string code { get; set; }
    public string licenceKey { get; set; }
    public decimal vatRate { get; set; }
    public bool vatRegistered { get; set; }
    public bool isActive { get; set; }
}
