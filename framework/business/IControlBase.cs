namespace framework_business
{
    /// <summary>A user control that its host reloads with no arguments, from what the session holds (the files control).</summary>
    public interface IControlBase
    {
        void ReloadControl();
    }
}
