namespace Dravavik.Configuration.ViewModels.UserManagement.UserManager.User
{
    /// <summary>
    /// This enum specifies the different types of User Operation.
    /// </summary>
    public enum UserOperationType
    {
        /// <summary>
        /// None is 0, so a new user item starts with no pending operation.
        /// </summary>
        None,
        Add,
        Update,
        Delete
    }
}
