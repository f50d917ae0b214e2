// Stand-in for the DotNetNuke host: users, read from the Users table. There is no sign-in: the
// current user is the one whose id the site's appSettings name ("UserId"), else an anonymous user.
namespace DotNetNuke.Entities.Users
{
    using System;
    using System.Configuration;
    using System.Data;
    using DotNetNuke.Data;

    [Serializable]
    public class UserInfo
    {
        public int UserID { get; set; }
        public string Username { get; set; }
        public string DisplayName { get; set; }
        public bool IsSuperUser { get; set; }
    }

    public class UserController
    {
        public static UserInfo GetCurrentUserInfo()
        {
            int userId;
            if (int.TryParse(ConfigurationManager.AppSettings["UserId"], out userId))
            {
                using (IDataReader reader = DataProvider.Instance().ExecuteSql("SELECT * FROM Users WHERE UserID = @UserID", "@UserID", userId))
                {
                    if (reader.Read())
                    {
                        UserInfo user = new UserInfo();
                        user.UserID = Convert.ToInt32(reader["UserID"]);
                        user.Username = Convert.ToString(reader["Username"]);
                        user.DisplayName = Convert.ToString(reader["DisplayName"]);
                        user.IsSuperUser = Convert.ToBoolean(reader["IsSuperUser"]);
                        return user;
                    }
                }
            }
            return new UserInfo { UserID = -1, Username = "", DisplayName = "" };
        }
    }
}
