/*
 * Holds the two string values bound from the admin login form.
 */
namespace ValsaLia.Web.Areas.Admin.Views.Login
{
    public class LoginViewModel
    {
        public string AuthenticationCode { get; set; }

        public string LoginBase64Encrypt { get; set; }
    }
}
