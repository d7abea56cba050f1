<%@ Page Language="C#" AutoEventWireup="true" CodeFile="frmSebi.aspx.cs" Inherits="management_frmSebi" %>
<%@ Register Assembly="EO.Web" Namespace="EO.Web" TagPrefix="eo" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>SEBI Banned Entities</title>
    <script type="text/javascript" src="../../js/common.js"></script>
    <script type="text/javascript">
        // With a workbook chosen: clears the last status, tells the panel "start" and runs the import task (one post-back).
        function ShowProgress() {
            if (document.getElementById('flpImport').value == '') return false;
            document.getElementById('hdnStatus').value = '';
            eo_Callback('CallbackPanel1', 'start');
            eo_GetObject('ProgressBar1').startTask();
            return false;
        }
        function Import() {
            if (document.getElementById('flpImport').value == '') { alert('Please choose the SEBI workbook.'); return false; }
            return ShowProgress();
        }
        // When the task has brought the bar to its maximum, tells the panel "done".
        function OnProgress(bar) {
            if (bar.getValue() >= bar.getMaximum()) eo_Callback('CallbackPanel1', 'done');
        }
    </script>
</head>
<body>
    <form id="form1" runat="server" enctype="multipart/form-data">
        <h3>SEBI Banned Entities</h3>
        SEBI workbook (.xlsx): <asp:FileUpload ID="flpImport" runat="server" />
        <asp:Button ID="btnFire" runat="server" Text="Import" OnClick="btnFire_Click" OnClientClick="return Import();" />
        <asp:Button ID="BtnSave" runat="server" Text="Save" OnClick="BtnSave_Click" Visible="false" />
        <asp:Button ID="btnDownload" runat="server" Text="Download" OnClick="btnDownload_Click" Visible="false" />
        <asp:HiddenField ID="hdnfilepath" runat="server" />
        <asp:HiddenField ID="hdnPath" runat="server" />
        <asp:HiddenField ID="hdnLink" runat="server" />
        <asp:HiddenField ID="hdnStatus" runat="server" />
        <eo:ProgressBar ID="ProgressBar1" runat="server" OnRunTask="ProgressBar1_RunTask" ClientSideOnValueChanged="OnProgress" />
        <eo:CallbackPanel ID="CallbackPanel1" runat="server" OnExecute="CallbackPanel1_Execute">
            <p><asp:Label ID="Label2" runat="server" EnableViewState="false" /></p>
            <p><asp:Label ID="Label1" runat="server" EnableViewState="false" /></p>
            <asp:GridView ID="GridView1" runat="server" AutoGenerateColumns="false" AllowPaging="true" PageSize="20"
                OnPageIndexChanging="GridView1_PageIndexChanging" OnPageIndexChanged="GridView1_PageIndexChanged">
                <Columns>
                    <asp:BoundField DataField="CNAME" HeaderText="Client" />
                    <asp:BoundField DataField="UCC" HeaderText="UCC" />
                    <asp:BoundField DataField="BannedOrderDate" HeaderText="Order Date" />
                    <asp:BoundField DataField="BanPeriod" HeaderText="Ban Period" />
                </Columns>
            </asp:GridView>
        </eo:CallbackPanel>
    </form>
</body>
</html>
