namespace framework_business
{
    /// <summary>The enumerations of the business layer. Values that are compared with numbers stored in the data keep their order.</summary>
    public static partial class pNums
    {
        /// <summary>pal_oUser.userType: higher values are higher access levels.</summary>
        public enum UserType { User = 1, ClientUser = 2, Staff = 3, Administrator = 4, superAdmin = 5, sys = 6, Evolution = 7 }
    }
}
