<%@ WebHandler Language="C#" Class="Lookup" %>
// The shared lookup of the pages' search boxes: Lookup.ashx?kind=K&q=TEXT[&p=EXTRA] answers one "id|text" line
// for each record of that kind matching the typed text (js/common.js CallList shows them).
using System;
using System.Data;
using System.Web;
using System.Web.SessionState;

public class Lookup : IHttpHandler, IRequiresSessionState
{
    public bool IsReusable { get { return false; } }

    public void ProcessRequest(HttpContext context)
    {
        string q = (context.Request["q"] ?? "").Replace("'", "''");
        string p = (context.Request["p"] ?? "").Replace("'", "''");
        HttpSessionState s = context.Session;
        string sql;
        switch (context.Request["kind"])
        {
            case "ContactName":
                sql = "select top 10 cnt_internalid as id, isnull(cnt_firstName,'')+' '+isnull(cnt_lastName,'')+' ['+isnull(cnt_ucc,'')+']' as text from tbl_master_contact where cnt_contacttype='CL' and (cnt_firstName like '" + q + "%' or cnt_ucc like '" + q + "%')";
                break;
            case "SearchBroker":
                sql = "select top 10 cnt_internalid as id, isnull(cnt_firstName,'')+' '+isnull(cnt_lastName,'') as text from tbl_master_contact where cnt_contacttype='BO' and cnt_firstName like '" + q + "%'";
                break;
            case "Searchslip": // NSDL slip: ISINs on the client's latest holding statement
            {
                string ben = Convert.ToString(s["BenAccountNumber"]).Replace("'", "''"), dp = Convert.ToString(s["usersegid"]).Replace("'", "''");
                sql = "select top 10 nsdlholding_isin as id, nsdlholding_isin+'['+isnull(nsdlholding_isinname,'')+']' as text from trans_nsdlholding where nsdlholding_dpid='" + dp + "' and nsdlholding_benaccountnumber='" + ben + "' and nsdlholding_isin like '" + q + "%' and nsdlholding_statementdatetime=(select max(nsdlholding_statementdatetime) from trans_nsdlholding where nsdlholding_dpid='" + dp + "' and nsdlholding_benaccountnumber='" + ben + "') group by nsdlholding_isin, nsdlholding_isinname";
                break;
            }
            case "Searchsettlementfrom": // NSDL slip: settlements the client holds in; Searchsettlementto: any settlement held
            case "Searchsettlementto":
                sql = "select top 10 nsdlholding_settlementnumber as id, nsdlholding_settlementnumber as text from trans_nsdlholding where nsdlholding_settlementnumber<>'' and nsdlholding_settlementnumber like '" + q + "%'"
                    + (context.Request["kind"] == "Searchsettlementfrom" ? " and nsdlholding_benaccountnumber='" + Convert.ToString(s["BenAccountNumber"]).Replace("'", "''") + "'" : "") + " group by nsdlholding_settlementnumber";
                break;
            case "Searchdpid": // NSDL depository participants
                sql = "select top 10 nsdlbplist_bpid as id, nsdlbplist_bpid+' ['+nsdlbplist_bpname+']' as text from master_nsdlbplist where nsdlbplist_bprole=3 and (nsdlbplist_bpid like '" + q + "%' or nsdlbplist_bpname like '" + q + "%')";
                break;
            case "Searchclientid": // NSDL clients of the signed-in DP
                sql = "select top 10 nsdlclients_benaccountid as id, nsdlclients_benaccountid+' ['+nsdlclients_benfirstholdername+']' as text from master_nsdlclients where nsdlclients_dpid='" + Convert.ToString(s["usersegid"]).Replace("'", "''") + "' and (nsdlclients_benaccountid like '" + q + "%' or nsdlclients_benfirstholdername like '" + q + "%')";
                break;
            case "Searchcmbpid": // NSDL clearing members: id "clearing corporation~DP id"
                sql = "select top 10 nsdlbplist_associatedccid+'~'+isnull(nsdlbplist_dpid,'') as id, nsdlbplist_bpid+' ['+nsdlbplist_bpname+']' as text from master_nsdlbplist where nsdlbplist_bprole=2 and (nsdlbplist_bpid like '" + q + "%' or nsdlbplist_bpname like '" + q + "%')";
                break;
            case "Searchcmbpidcdsl": // CDSL clearing member accounts: id the exchange
                sql = "select top 10 cdslclients_exchangeid as id, cdslclients_boid+' ['+cdslclients_firstholdername+']' as text from master_cdslclients where cdslclients_boid like '" + q + "%' or cdslclients_firstholdername like '" + q + "%'";
                break;
            case "MarginDpAccount": // the company's margin pledge DP accounts of the segment: id "account id~DP id~client id~CM BP id"
                sql = "select top 10 cast(dpaccounts_id as varchar(10))+'~'+dpaccounts_dpid+'~'+dpaccounts_clientid+'~'+isnull(dpaccounts_cmbpid,'') as id, dpaccounts_shortname+' ['+dpaccounts_dpid+dpaccounts_clientid+']' as text from master_dpaccounts where dpaccounts_accounttype='[MRGINP]' and dpaccounts_companyid='" + s["LastCompany"] + "' and dpaccounts_exchangesegmentid=" + Convert.ToInt32(s["ExchangeSegmentID"]) + " and dpaccounts_shortname like '" + q + "%'";
                break;
            case "MainAccount": // inter-account transfer: main accounts, id "reference id~account code~sub-ledger type"
                sql = "select top 10 cast(mainaccount_referenceid as varchar(10))+'~'+mainaccount_accountcode+'~'+mainaccount_subledgertype as id, mainaccount_name+' ['+mainaccount_accountcode+']' as text from master_mainaccount where mainaccount_name like '" + q + "%' or mainaccount_accountcode like '" + q + "%'";
                break;
            case "SubAccount": // sub-accounts of the main account code p: id "code~main account code~reference id~name"
                sql = "select top 10 subaccount_code+'~'+subaccount_mainacreferenceid+'~'+cast(subaccount_referenceid as varchar(10))+'~'+subaccount_name as id, subaccount_name+' ['+subaccount_code+']' as text from master_subaccount where subaccount_mainacreferenceid='" + p + "' and (subaccount_name like '" + q + "%' or subaccount_code like '" + q + "%')";
                break;
            case "PledgeScrip": // pledge release: scrips held in margin pledge accounts, id the product id
                sql = "select top 10 products_id as id, products_name+' ['+ph_isin+']' as text from master_products join trans_pledgeholding on ph_productid=products_id where products_name like '" + q + "%' or ph_isin like '" + q + "%' group by products_id, products_name, ph_isin";
                break;
            case "Branch": // branches of the user's branch hierarchy
                sql = "select top 10 branch_id as id, branch_description+' ['+branch_code+']' as text from tbl_master_branch where branch_id in (" + Convert.ToString(s["userbranchHierarchy"]).Replace("'", "''") + ") and (branch_description like '" + q + "%' or branch_code like '" + q + "%')";
                break;
            case "Group": // client groups of the group type p
                sql = "select top 10 gpm_id as id, gpm_description as text from tbl_master_groupmaster where gpm_type='" + p + "' and gpm_description like '" + q + "%'";
                break;
            default:
                return;
        }
        context.Response.ContentType = "text/plain";
        foreach (DataRow r in new DBEngine(string.Empty).GetDataTable(sql).Rows)
            context.Response.Write(r["id"] + "|" + r["text"] + "\n");
    }
}
