using System;

/// <summary>
/// The view pal_ovNoteDetail: a note with the name of the user who saved it. The notes control reads it only as a
/// DataTable (GetTypedByCriteriaSpecificTableTop), so the class names the view and holds no members.
/// </summary>
[Serializable]
public class ovNoteDetail
{
}
