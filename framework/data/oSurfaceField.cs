/*
 * Describes one field of a surface form; xSurfaceCustomMethod.ItemValues reads a surface's active
 * fields sorted by sequence and uses each one's name as the column of the item's query row. It
 * labels the report row with the display text and passes the type id to xData.ValueColumn, which
 * decides whether the value is shown as a lookup entry, as Yes/No, or as a date.
 */
using System;

/// <summary>A row of pal_oSurfaceField: a field of a surface (surfaceFieldTypeId: pNums.FieldType).</summary>
[Serializable]
public class oSurfaceField
{
    public int recId { get; set; }
    public int surfaceId { get; set; }
    public int parentId { get; set; }
    public int surfaceFieldTypeId { get; set; }
    /// <summary>
    /// Must match a column of the surface's query table; ItemValues skips the field when the column
    /// is missing or its value is null.
    /// </summary>
    public string surfaceFieldName { get; set; }
    public string surfaceFieldDisplay { get; set; }
    /// <summary>
    /// ItemValues sorts by this, so it sets the order of the report rows.
    /// </summary>
    public int sequence { get; set; }
    /// <summary>
    /// ItemValues asks only for fields where this is 1.
    /// </summary>
    public bool isActive { get; set; }
    public int accessLevel { get; set; }
    public int action { get; set; }
    public int actionSource { get; set; }
    public int actionType { get; set; }
    public string actionValue { get; set; }
    public bool alternateView { get; set; }
    public int contentId { get; set; }
    public string controlledValue { get; set; }
    public string controlText { get; set; }
    public bool defaultToCurrent { get; set; }
    public string defaultValue { get; set; }
    public bool isAutoPostback { get; set; }
    public bool isComparable { get; set; }
    public bool isControlled { get; set; }
    public bool isCurrency { get; set; }
    public bool isFilter { get; set; }
    public bool isGrid { get; set; }
    public bool isHidden { get; set; }
    public bool isHiddenFromForm { get; set; }
    public bool isHiddenFromView { get; set; }
    public bool isHiddenFromWizzard { get; set; }
    public bool isReadOnly { get; set; }
    public bool isUnique { get; set; }
    public int length { get; set; }
    public int lookupCategory { get; set; }
    public string placeholder { get; set; }
    public string relationalFields { get; set; }
    public string relationalObject { get; set; } = ""; // a new field has none (the form reads it as a string)
    public string relationalSurface { get; set; }
    public string relationalValues { get; set; }
    public bool required { get; set; }
    public int surfaceDateTypeId { get; set; }
}
