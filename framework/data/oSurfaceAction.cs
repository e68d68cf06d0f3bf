using System;

/// <summary>A row of pal_oSurfaceAction: an action a field can run (actionType: pNums.ActionType).</summary>
[Serializable]
public class oSurfaceAction
{
    public int recId { get; set; }
    public int actionType { get; set; }
    public string action { get; set; }
    public bool isActive { get; set; }
}
