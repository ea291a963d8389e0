namespace AC30Scope.ViewModels
{
    /// <summary>
    /// Marks the view models that show scope charts: the viewer of saved data and the collection
    /// of live drive scopes.
    /// </summary>
    public interface IDriveScopeVM
    {
    }
}
