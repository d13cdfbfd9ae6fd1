namespace App3.Domain.Models
{
    /// <summary>
    /// The signed-in account as Account/GetUserInfo gives it.
    /// </summary>
    public class UserInfoViewModel
    {
        public bool Authenticated { get; set; }

        public string NickName { get; set; }
    }
}
