using System;

/// <summary>A row of pal_oTemplate: a message template (templateTypeId: pNums.templateType).</summary>
[Serializable]
public class oTemplate
{
    public int recId { get; set; }
    public int templateTypeId { get; set; }
    public string templateName { get; set; }
    public string templateContent { get; set; }
    public bool isActive { get; set; }
}
