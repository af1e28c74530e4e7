namespace LS
{
    public static class WebUser
    {
        /// <summary>
        /// The permission's readable name: "Use___Dashboard" is "Use - Dashboard".
        /// </summary>
        public static string GetPermissionDescription(Enums.Permission permission)
        {
            return permission.ToString().Replace("___", " - ").Replace('_', ' ');
        }
    }
}
