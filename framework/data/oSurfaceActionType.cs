using System;

/// <summary>A row of pal_oSurfaceActionType: the action types (recId = pNums.ActionType).</summary>
[Serializable]
public class oSurfaceActionType
{
    public int recId { get; set; }
    public string actionType { get; set; }
    public bool isActive { get; set; }
}
