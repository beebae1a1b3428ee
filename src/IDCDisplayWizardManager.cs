namespace DirectConnect
{
    /// <summary>
    /// The display wizard manager, registered as a service; nothing is called through it.
    /// </summary>
    public interface IDCDisplayWizardManager
    {
    }
}
