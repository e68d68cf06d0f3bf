using System;

/// <summary>A parameter of a stored procedure called through xData.GetTypedTableByProc (no table).</summary>
public class oDynamicParam
{
    public string paramDisplayName { get; set; }
    public object paramObject { get; set; }
}
