namespace framework_business
{
    /// <summary>A user control that shows one field of a surface item (the notes control): loaded from the field's data, and saving into it.</summary>
    public interface ISurfaceControlBase
    {
        void ReloadControl(oSurfaceFieldData controlFieldData, bool alternateView = false, bool readOnly = false);

        void SaveControlData(ref oSurfaceFieldData surfaceFieldData);
    }
}
