/*
 * Plain public properties, so utils.ConvertDataRow can fill a product from columns of the same
 * names.
 */
using System;

/// <summary>A product of the catalogue.</summary>
[Serializable]
public class oProduct
{
    public int recId { get; set; }
    public string name { get; set; }
    public string description { get; set; }
    public int sequence { get; set; }
    public bool isActive { get; set; }
}
