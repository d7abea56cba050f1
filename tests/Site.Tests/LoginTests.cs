/*
 * Checks sign-in for each segment, a wrong password, sign-off and two sessions at once through the
 * Web client. Links collects every relative .aspx link on the page, HTML-decoded so it can be
 * fetched as given.
 */
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

public class LoginTests
{
    const string Ncdex = "TrainingGround/Managementmodule/management/frmImportContractsNCDEX.aspx";

    static List<string> Links(Web web) =>
        Regex.Matches(web.Html, "<a href=\"/([^\"]+\\.aspx[^\"]*)\"").Select(m => WebUtility.HtmlDecode(m.Groups[1].Value)).ToList();

    [Fact]
    public void SignInListsThePagesOfTheSegmentEachOpening()
    {
        var web = Web.SignIn("NSE-CM");
        Assert.Contains(">Admin User [NSE-CM]<", web.Html);
        // NSE-CM lists six pages. The pledge release page is missing for NSE-CM but listed for
        // NSDL.
        Assert.Equal(6, Links(web).Count);
        Assert.DoesNotContain("POA/management/PledgeRelease.aspx", Links(web));
        Assert.Contains("POA/management/PledgeRelease.aspx", Links(Web.SignIn("NSDL")));
        // Every listed page of every segment is opened, so a page failing in any segment fails the
        // test.
        foreach (var segment in new[] { "NSE-CM", "BSE-FO", "MCX-COMM", "NCDEX-COMM", "ACCOUNTS", "ICEX-COMM", "NSDL", "CDSL" })
        {
            web = Web.SignIn(segment);
            foreach (var link in Links(web)) web.Get(link); // a server error throws
        }
    }

    [Fact]
    public void WrongPasswordIsRefused()
    {
        var web = Web.SignIn("NSE-CM", "wrong");
        Assert.Contains("Invalid User Name or Password!", web.Html);
        Assert.DoesNotContain("Welcome", web.Html);
        Assert.NotEqual("admin", Db.Scalar("select user_password from tbl_master_user where user_loginid = 'admin'")); // not kept in plain text
        Db.Exec("insert into tbl_master_segment values (99, 'NO-EXCH')"); // a segment the company has no exchange row for
        // The finally block removes segment 99 even if the sign-in or the assertion fails.
        try { Assert.Contains("The company has no exchange for this segment!", Web.SignIn("NO-EXCH").Html); }
        finally { Db.Exec("delete from tbl_master_segment where seg_id = 99"); }
    }

    [Fact]
    public void SignOffEndsTheSessionAndSigningInAgainThereStartsOne()
    {
        var web = Web.SignIn("NCDEX-COMM");
        web.Get("Login.aspx?signoff=1");
        Assert.Contains("<script>SignOff();</script>", web.Get(Ncdex)); // sent back to Sign In
        // Signing in again on the same client from the sign-off page starts a new session, so the
        // NCDEX page no longer answers with SignOff.
        Web.SignIn("NCDEX-COMM", web: web, page: "Login.aspx?signoff=1");
        Assert.Contains(">Admin User [NCDEX-COMM]<", web.Html);
        Assert.DoesNotContain("<script>SignOff();</script>", web.Get(Ncdex));
    }

    [Fact]
    public void SigningInToASecondSegmentKeepsTheFirstWindowWorking()
    {
        var first = Web.SignIn("NSE-CM");
        // The second sign-in uses a new client. The first client's session must still load the
        // transfer page and show its own segment.
        Web.SignIn("ACCOUNTS");
        first.Get("POS/management/InterAccountTransfer/OtherAccount.aspx"); // a server error throws
        Assert.Contains("NSE - CM", first.Html);
    }
}
