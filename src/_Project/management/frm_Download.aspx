<%@ Page Language="C#" %>
<%-- Sends the exported file of a demat batch (the batch summary's Print): b = batch number, ACID = the DP account. --%>
<script runat="server">
    protected void Page_Load(object sender, EventArgs e)
    {
        int batch, acid;
        int.TryParse(Request["b"], out batch);
        int.TryParse(Request["ACID"], out acid);
        System.Data.DataTable t = new DBEngine(string.Empty).GetDataTable("select top 1 ef_filepath from trans_exportfiles_demat where ef_batchnumber=" + batch
            + " and ef_dpid=(select dpaccounts_dpid from master_dpaccounts where dpaccounts_id=" + acid + ") order by ef_id desc");
        System.IO.FileInfo f = t.Rows.Count == 0 ? null : new System.IO.FileInfo(Server.MapPath("../" + t.Rows[0][0]));
        if (Session["userid"] == null || f == null || !f.Exists)
        {
            Response.Write("File not found.");
            return;
        }
        Response.ContentType = "application/unknown";
        Response.AddHeader("Content-Disposition", "attachment;filename=" + f.Name);
        Response.WriteFile(f.FullName);
        Response.End();
    }
</script>
