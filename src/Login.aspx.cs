/*
 * Signs a user in and builds the Session the other pages read. The login and password are checked
 * against tbl_master_user. Next come the first company, the financial year holding today, and the
 * company's exchange for the chosen segment; the later steps read each one's first row. Their
 * values go into Session, some under two key names. The last segment is then recorded and the menu
 * replaces the login panel.
 */
using System;
using System.Data;
using System.Security.Cryptography;
using System.Web.UI;

// The start: checks the user in tbl_master_user, fills the Session keys the pages read for the chosen segment,
// and lists the pages the user may open.
public partial class Login : Page
{
    DBEngine oDBEngine = new DBEngine(string.Empty);

    protected void Page_Load(object sender, EventArgs e)
    {
        if (!IsPostBack)
        {
            // A signoff query string ends the old session before the segment list is filled for a
            // new sign-in.
            if (Request.QueryString["signoff"] != null) Session.Abandon();
            ddlSegment.DataSource = oDBEngine.GetDataTable("tbl_master_segment", "seg_id,seg_name", null, "seg_id");
            ddlSegment.DataBind();
        }
    }

    protected void btnLogin_Click(object sender, EventArgs e)
    {
        DataTable user = oDBEngine.GetDataTable("tbl_master_user", "user_id,user_name,user_branchid,user_entryprofiletype,user_password",
            "user_loginId='" + txtUser.Text.Replace("'", "''") + "'");
        // A missing user and a wrong password give the same message.
        if (user.Rows.Count == 0 || !PasswordMatches(txtPassword.Text, user.Rows[0]["user_password"].ToString()))
        {
            lblMessage.Text = "Invalid User Name or Password!";
            return;
        }
        DataRow u = user.Rows[0];
        string userid = u["user_id"].ToString(), segment = ddlSegment.SelectedValue;
        // The company with the lowest cmp_id is the one every session gets.
        DataRow cmp = oDBEngine.GetDataTable("tbl_master_company", "top 1 cmp_internalid,cmp_currencyid,cmp_expirydate", null, "cmp_id").Rows[0];
        string company = cmp["cmp_internalid"].ToString();
        DataRow fy = oDBEngine.GetDataTable("tbl_master_finyear", "finyear_code,finyear_startdate,finyear_enddate",
            "getdate() between finyear_startdate and finyear_enddate").Rows[0];
        // Each exchange of the company is labelled with its exchange's short name, a dash and its
        // segment id. When no exchange matches, that concatenation is null and the membership type
        // is the label instead. Only labels equal to the chosen segment's name are kept.
        DataTable segs = oDBEngine.GetDataTable("(select exch_internalid, exch_membershiptype, exch_tmcode, isnull((select exh_shortName from tbl_master_Exchange where exh_cntId=exch_exchId)+'-'+exch_segmentId,exch_membershiptype) as Segment from tbl_master_companyExchange where exch_compId='" + company + "') as D",
            "*", "Segment in (select seg_name from tbl_master_segment where seg_id=" + Convert.ToInt32(segment) + ")");
        if (segs.Rows.Count == 0)
        {
            lblMessage.Text = "The company has no exchange for this segment!";
            return;
        }
        DataRow seg = segs.Rows[0];
        string membership = seg["exch_membershiptype"].ToString();
        Session["userid"] = Session["UserID"] = userid;
        Session["LastCompany"] = company;
        Session["userlastsegment"] = Session["ExchangeSegmentID"] = segment;
        // For an NSDL or CDSL membership this is exch_tmcode, which the NSDL slip page matches
        // against nsdlclients_dpid; other memberships use exch_internalid.
        Session["usersegid"] = Session["UserSegID"] = (membership == "NSDL" || membership == "CDSL") ? seg["exch_tmcode"].ToString() : seg["exch_internalid"].ToString();
        Session["LastFinYear"] = fy["finyear_code"].ToString();
        Session["FinYearStart"] = Convert.ToDateTime(fy["finyear_startdate"]).ToShortDateString();
        Session["FinYearEnd"] = Convert.ToDateTime(fy["finyear_enddate"]).ToShortDateString();
        Session["ActiveCurrency"] = cmp["cmp_currencyid"].ToString();
        Session["ExpireDate"] = cmp["cmp_expirydate"];
        Session["EntryProfileType"] = u["user_entryprofiletype"].ToString();
        string branches = "";
        // Only the user's own branch and its direct children are taken, joined as in 3,7,9.
        foreach (DataRow b in oDBEngine.GetDataTable("tbl_master_branch", "branch_id", "branch_id=" + u["user_branchid"] + " or branch_parentid=" + u["user_branchid"]).Rows)
            branches += (branches == "" ? "" : ",") + b["branch_id"];
        Session["userbranchHierarchy"] = branches;
        // Each lock type becomes its own key, so type X gives LCKX holding that lock's date.
        foreach (DataRow l in oDBEngine.GetDataTable("tbl_master_lock", "lck_type,lck_date", "lck_compid='" + company + "' and lck_segmentid=" + Convert.ToInt32(segment)).Rows)
            Session["LCK" + l["lck_type"].ToString().Trim()] = l["lck_date"];
        // Deleting first keeps one tbl_trans_lastsegment row per user and segment.
        oDBEngine.DeleteValue("tbl_trans_lastsegment", "ls_userid=" + userid + " and ls_lastsegment=" + segment);
        oDBEngine.InsurtFieldValue("tbl_trans_lastsegment", "ls_userid,ls_lastsegment,ls_lastcompany,ls_lastfinyear", userid + "," + segment + ",'" + company + "','" + Session["LastFinYear"] + "'");
        lblUser.Text = u["user_name"].ToString() + " [" + ddlSegment.SelectedItem.Text + "]";
        // Only menu entries the user has access to, for this segment or for none, in mnu_id order.
        rptMenu.DataSource = oDBEngine.GetDataTable("tbl_trans_menu", "mnu_menuName,mnu_menuLink", "mnu_id in (select acc_menuid from tbl_trans_access where acc_userid=" + userid + ") and (mnu_segmentid=" + segment + " or mnu_segmentid is null)", "mnu_id");
        rptMenu.DataBind();
        pnlLogin.Visible = false;
        pnlMenu.Visible = true;
    }

    // user_password holds "<salt>:<hash>" in Base64: the PBKDF2 (HMAC-SHA1, 10000 rounds, 20 bytes) of the password with the salt.
    static bool PasswordMatches(string password, string stored)
    {
        string[] parts = stored.Split(':');
        if (parts.Length != 2) return false;
        // The password is derived again with the stored salt and compared as Base64 text; a stored
        // value without exactly one colon never matches.
        return Convert.ToBase64String(new Rfc2898DeriveBytes(password, Convert.FromBase64String(parts[0]), 10000).GetBytes(20)) == parts[1];
    }
}
