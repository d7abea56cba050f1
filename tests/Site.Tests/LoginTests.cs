using Xunit;

public class LoginTests
{
    [Fact]
    public void SignInListsTheUsersPages()
    {
        var web = Web.SignIn("NSE-CM");
        Assert.Contains(">Admin User [NSE-CM]<", web.Html);
        Assert.Contains("href=\"/POA/management/PledgeRelease.aspx\"", web.Html);
        Assert.Equal(15, System.Text.RegularExpressions.Regex.Matches(web.Html, "<a href=\"/[^\"]+\\.aspx").Count);
    }

    [Fact]
    public void WrongPasswordIsRefused()
    {
        var web = Web.SignIn("NSE-CM", "wrong");
        Assert.Contains("Invalid User Name or Password!", web.Html);
        Assert.DoesNotContain("Welcome", web.Html);
    }
}
