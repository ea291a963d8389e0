namespace AC30Scope.Models
{
    /// <summary>
    /// The actions of the drive scan screen, passed as the DriveScanCommand's parameter.
    /// </summary>
    public enum DriveScanCommandName
    {
        FIND,
        WINK,
        GOTOWEBPAGE,
        ADDSCOPE
    }
}
